/*
 * Makes this object's label, sprite, 2D sprite and texture mirror the same kinds of widget on a
 * target object every frame. A widget is copied only when both this object and the target have it.
 */
using UnityEngine;

public class CopyValuesFromObj : MonoBehaviour {

    public GameObject target;
    public bool omit_text_color;

    private     UILabel   label;
    private     UILabel   target_label;

    private     UISprite  sprite;
    private     UISprite  target_sprite;

    private     UI2DSprite sprite2D;
    private     UI2DSprite target_sprite2D;

    private     UITexture texture;
    private     UITexture texture_target;

	void Awake () {
        // Without a target, every widget reference stays null, so Copy and Clear do almost
        // nothing.
        if (target == null)
        {
            Debug.LogError(string.Format("CopyValuesFromObj: no target was set, in object called {0}", gameObject.name));
            return;
        }

        label        = this.GetComponent<UILabel>();
        target_label = target.GetComponent<UILabel>();

        sprite       = this.GetComponent<UISprite>();
        target_sprite= target.GetComponent<UISprite>();

        sprite2D     = this.GetComponent<UI2DSprite>();
        target_sprite2D = target.GetComponent<UI2DSprite>();

        texture       = this.GetComponent<UITexture>();
        texture_target= target.GetComponent<UITexture>(); 
	}

    void Update() {
        Copy();
    }

    /// <summary>
    /// Blanks the label and hides the other widgets. Update calls Copy each frame, which overwrites
    /// this state.
    /// </summary>
    public void Clear() {
        if(label != null) {
            label.text = string.Empty;
        }

        if(sprite != null && target_sprite != null) {
            sprite.enabled = false;
        }

        if(sprite2D != null && target_sprite2D != null) {
            sprite2D.enabled = false;
        }

        if(texture != null && texture_target != null) {
            texture.enabled = false;
        }
    }
    
    /// <summary>
    /// Each widget is enabled only while the target's matching widget is enabled and the target
    /// object itself is active.
    /// </summary>
    internal void Copy () {
        if(label != null && target_label != null) {
            label.text    = target_label.text;
            if (!omit_text_color) {
                 label.color   = target_label.color;
            }
            label.enabled = target_label.enabled && target.activeSelf;
        }

        if(sprite != null && target_sprite != null) {
            sprite.atlas  = target_sprite.atlas;
            sprite.spriteName = target_sprite.spriteName;
            sprite.enabled = target_sprite.enabled && target.activeSelf;
        }

        if(sprite2D != null && target_sprite2D != null) {
            sprite2D.sprite2D = target_sprite2D.sprite2D;
            sprite2D.enabled = target_sprite2D.enabled && target.activeSelf;
        }

        if(texture != null && texture_target != null) {
			texture.mainTexture = texture_target.mainTexture;
            texture.material = texture_target.material;
            texture.shader = texture_target.shader;
            texture.enabled = texture_target.enabled && target.activeSelf;
        }
    }
}
