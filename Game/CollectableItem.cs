/*
 * Animates a collected item, such as gems, a box, a token or a clan coin, flying from its spawn
 * point toward a HUD target, then announces the collection. Call init, and SetDestination for
 * custom targets, before the object is enabled, because OnEnable uses the camera and target that
 * init stores. onFinish broadcasts a message chosen by the destination and deactivates the object.
 */
using UnityEngine;
using System.Collections;
using ServiceMessages;

public class CollectableItem : MonoBehaviour {

    public enum Type {None, Gems, Box, Token, ClanCoin}

    public  GameObject tween;
    public  UISprite   item_sprite;
    public  UISprite   guaranteed_token_sprite;
	public UIAtlas gemAtlas;
	public UIAtlas Atlas;
    public GameObject substituted_item;

    private GetWorldPosition.Objects destination;
    private  Vector3 destination_pos;
    private MessengerEventsEnum customMsg;
    private Camera cameraUI;

    /// <summary>
    /// Resets the tweens and recomputes the flight each time the object is reused.
    /// </summary>
    void OnEnable()
    {
        tween.SetActive(true);
        if (substituted_item)   
            substituted_item.SetActive(false);
        PlayTweens.ResetTweens(gameObject);
        play();
    }

    /// <summary>
    /// Resolves the UI camera and the target position. A Custom destination starts at the origin
    /// and is set later by SetDestination. The sprite and token overlay are then applied.
    /// </summary>
    public void init(GetWorldPosition.Objects destination, Type type = Type.None, string spriteName = "", string guaranteedToken = "")
    {
        this.cameraUI = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("Ui menus"));

        this.destination = destination;
        this.destination_pos = (destination != GetWorldPosition.Objects.Custom)? GetWorldPosition.Instance.ofObject(destination) : new Vector3(0,0,0);

        SetSprite(spriteName, type);

        setGuaranteedToken(guaranteedToken);

        // Applies only when a substitute exists and neither a sprite name nor a type was given.
        // The item then copies the substitute's look.
        if (substituted_item)   
        if (string.IsNullOrEmpty(spriteName) && type == Type.None)
        {
            item_sprite.spriteName = substituted_item.GetComponent<UISprite>().spriteName;
            item_sprite.atlas      = substituted_item.GetComponent<UISprite>().atlas;
        }
    }
    
    /// <summary>
    /// Converts to screen space because play subtracts a screen position from this value. It has no
    /// effect on destinations other than Custom.
    /// </summary>
    public void SetDestination(GameObject go)
    {
        if(destination == GetWorldPosition.Objects.Custom)
        {
            destination_pos = cameraUI.WorldToScreenPoint(go.transform.position);
        }
    }

    /// <summary>
    /// Turns the screen-space offset to the target into world coordinates. The outer tween moves
    /// along x and the child "Sprite" tween along y, so the two together trace the path.
    /// </summary>
    private void play() { 
        Vector3 m_pos = tween.transform.position;
        Vector3 screen_pos = cameraUI.WorldToScreenPoint(m_pos);
        Vector3 local_pos  = transform.InverseTransformPoint(this.destination_pos - screen_pos);
        Vector3 world_pos  = cameraUI.ScreenToWorldPoint(local_pos);

        tween.GetComponent<TweenPosition>().to.x = world_pos.x;
		tween.GetChildByName("Sprite").GetComponent<TweenPosition>().to.y = world_pos.y;

        StartCoroutine(playTween());
    }

    private IEnumerator playTween()
    {
        // Waits until the end of the frame so the new tween endpoints are set before the tweens
        // restart.
        yield return new WaitForEndOfFrame();
        PlayTweens.ResetAndPlay(gameObject);
    }

    public void onFinish()
    {
        switch (destination)
        {
            // A custom message replaces the default one whenever it is not UNDEFINED. Team
            // destinations broadcast nothing.
            case GetWorldPosition.Objects.Altar: Messenger.Broadcast((customMsg == MessengerEventsEnum.UNDEFINED)? MessengerEventsEnum.GATCHA_BOX_COLLECTED : customMsg); break;
            case GetWorldPosition.Objects.Team: break;
            case GetWorldPosition.Objects.Gems: Messenger.Broadcast((customMsg == MessengerEventsEnum.UNDEFINED)? MessengerEventsEnum.GEMS_COLLECTED : customMsg); break;
            case GetWorldPosition.Objects.Custom: Messenger.Broadcast(customMsg); break;
        }

        gameObject.SetActive(false);
    }

    public void SetCustomMsg(MessengerEventsEnum msg)
    {
        customMsg = msg;
    }

    /// <summary>
    /// A non-empty hero name shows the child "token" overlay with the sprite
    /// "&lt;hero&gt;_token2d". An empty name hides it.
    /// </summary>
    public void setGuaranteedToken(string hero)
    {
        if (!string.IsNullOrEmpty(hero))
        {
            item_sprite.gameObject.GetChildByName("token").SetActive(true);
            item_sprite.gameObject.GetChildByName("token").GetComponent<UISprite>().spriteName = hero+"_token2d";

        }
        else
        {
            item_sprite.gameObject.GetChildByName("token").SetActive(false);
        }
    }

    /// <summary>
    /// The sprite name changes only when one is given. Gems use the gem atlas, and Box, Token and
    /// ClanCoin use the shared atlas. None leaves the atlas unchanged.
    /// </summary>
    private void SetSprite(string spriteName, Type type)
    {
        if (!string.IsNullOrEmpty(spriteName))
        {
            item_sprite.spriteName = spriteName;
        }
        switch (type)
        {
            case Type.Gems:
				item_sprite.atlas = gemAtlas;
                break;
            case Type.Box:
            case Type.Token:
            case Type.ClanCoin:
				item_sprite.atlas = Atlas;
                break;
        }
    }
}
