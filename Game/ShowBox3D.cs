/*
 * Loads a 3D gacha box prefab into a container and can paint a guaranteed unit's token onto it.
 * Show must run as a coroutine: it loads asynchronously, parents and scales the box, applies the
 * token, and sets isLoaded last, so callers can poll that flag before using GetBox or Rotation.
 * While enabled, SHOW_BOX_3D messages show or hide the box by scale, and disabling destroys it.
 */
using InGame.Utils;
using Lanes;
using System.Collections;
using System.Linq;
using UnityEngine;

public class ShowBox3D : MonoBehaviour {

	public GameObject containerBox3D;

	private GameObject box;
	private bool loaded;

	public bool isLoaded { get { return loaded; } set { loaded = value; } }

	public GameObject GetBox()
	{
		return box;
	}

	void OnEnable()
	{
		Messenger<bool>.AddListener (MessengerEventsEnum.SHOW_BOX_3D, ShowBox);
	}

	void OnDisable()
	{
		Messenger<bool>.RemoveListener (MessengerEventsEnum.SHOW_BOX_3D, ShowBox);
		Destroy (box);
	}

	private void ShowBox(bool b)
	{
		this.transform.localScale = new Vector3 (b ? 1 : 0, b ? 1 : 0, b ? 1 : 0.00001f);
	}

	public IEnumerator Show(string box_name, string guaranteed_token = "", float scale = 100)
	{
		ResourceRequest request = Resources.LoadAsync <GameObject>("Gatcha/Boxes/" + box_name);
		while (!request.isDone) {
			yield return null;
		}
		// The box is spawned at the origin and then reparented. Assigning transform.parent keeps
		// the world position, so localPosition is reset to center the box, and scale is set
		// afterwards so it is relative to the container.
		box = Instantiate(request.asset, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
		box.name = "box";
		box.transform.parent = containerBox3D.transform;
		box.transform.localPosition = Vector3.zero;
		box.transform.localScale = new Vector3 (scale, scale, scale);
		box.layer = LayerMask.NameToLayer ("UI_3D");

		SetGuaranteedToken( guaranteed_token );

		isLoaded = true;
	}
	
	public void SetGuaranteedToken(string guaranteed_token)
	{
		// An empty token leaves the box as loaded.
		if( string.IsNullOrEmpty(guaranteed_token) == false)
		{
			// Requires a GuaranteedGachaBoxPrefab component on the box root.
			var golden_gm_box = box.GetComponent<GuaranteedGachaBoxPrefab>();
			
			if(golden_gm_box.token_side_1)
			{
				ChangeUVtoken(golden_gm_box.token_side_1, guaranteed_token);
			}
			
			if(golden_gm_box.token_side_2)
			{
				ChangeUVtoken(golden_gm_box.token_side_2, guaranteed_token);
			}

			// All frames are hidden first so that at most one is shown afterwards.
			if(golden_gm_box.frameCommon)
			{
				golden_gm_box.frameCommon.SetActive(false);
			}
			
			if(golden_gm_box.frameRare)
			{
				golden_gm_box.frameRare.SetActive(false);
			}
			
			if(golden_gm_box.frameEpic)
			{
				golden_gm_box.frameEpic.SetActive(false);
			}
			
			if(golden_gm_box.frameLegendary)
			{
				golden_gm_box.frameLegendary.SetActive(false);
			}

			// A miss returns a default pair with a null Key, which selects the common frame below.
			var pair = Content.UnitsData.FirstOrDefault(kv => kv.Value.id == guaranteed_token);
			if (pair.Key != null)
			{
				var token = box.transform.FindChild("Box/token");
				switch (pair.Value.rarity)
				{
					// Epic and Rare get their own frames; any other rarity, Legendary included,
					// shows the common frame.
					default:
					if (golden_gm_box.frameCommon)
					{
						golden_gm_box.frameCommon.SetActive(true);
					}
					break;
					
					case Common.Rarity.Epic:
					if (golden_gm_box.frameEpic)
					{
						golden_gm_box.frameEpic.SetActive(true);
					}
					break;
					
					case Common.Rarity.Rare:
					if (golden_gm_box.frameRare)
					{
						golden_gm_box.frameRare.SetActive(true);
					}
					break;
				}

			} 
			else 
			{
				if(golden_gm_box.frameCommon)
				{
					golden_gm_box.frameCommon.SetActive(true);
				}
			}
		}
	}

	private void ChangeUVtoken(Renderer renderer, string heroName)
	{
		if ( renderer != null  && renderer.material)
		{
			var avatar = UnitExtensions.GetUnitAvatar(heroName, Lanes.Avatar.Circle);
			if (avatar && avatar.texture)
			{
				float texWidth = avatar.texture.width;
				float texHeight = avatar.texture.height;
				
				renderer.material.SetTexture ("_MainTex", avatar.texture);
				float x, y, ox, oy;
				// Maps the avatar's sprite rect to UVs. In a 1024x1024 atlas, a 128x128 sprite at
				// (256, 512) gives scale (0.125, 0.125) and offset (0.25, 0.5). Reading
				// renderer.material gives this renderer its own material instance, so other
				// renderers are unaffected.
				x = avatar.rect.width / texWidth;
				y = avatar.rect.height / texHeight;
				ox = avatar.rect.x / texWidth;
				oy = avatar.rect.y / texHeight;
				renderer.material.SetTextureScale ("_MainTex", new Vector2(x, y));
				renderer.material.SetTextureOffset ("_MainTex", new Vector2(ox, oy));
			}
		}
	}

	public void Rotation(bool b = false)
	{
		if(!b) return;

		// Adds RotateByTouch once and points it at the box. If this is called before loading
		// finishes, the target is null and nothing rotates.
		NGUITools.AddMissingComponent<RotateByTouch> (gameObject).Init(GetBox(), true, true);
	}
}
