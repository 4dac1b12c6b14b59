/*
 * Drives one shop entry's detail panel. When enabled, it reads the shop item for id, fills the
 * reward popup and buttons for the item's type, and prepares a box visual from a pool of either 3D
 * boxes or 2D icons. Buying goes through OnBuyOneGatchaBox, which checks gems, sends the purchase
 * to the server, applies it locally through the model and plays the box's collect animation. It
 * then prepares the next box once the old one reports ready, and a ready free box skips the popup
 * and is collected as soon as the panel is enabled. The caller ShopButtonCtrl supplies timers, the
 * free-box state and the shared box icon, and OnEnable reads it for free and guaranteed items, so
 * Initialize is expected to run before enabling.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanes;
using ServiceMessages;
using InGame.Utils;

/// <summary>
/// Controller of item on the shop panel.
/// </summary>
public class ShopItemCtrl : MonoBehaviour
{
    private const string PLUS = "plus";
    private const string AMOUNT = "amount";

    public string id;
	public GameObject gacha_box_prefab;
	public GameObject UI_box3D_prefab;
	public GameObject child_box;
	public UILabel title;
	public UILabel description;
	public UILabel cost;
	public UIWidget popup;
	public UIButton buyButton;
	public UIButton freeButton;
	public GameObject limitedOfferSticker;
	public UILabel limited_offer_timer;

	private ShopButtonCtrl caller;
	private Lanes.ShopItem shop_item;
	/// <summary>
	/// Box visuals created under child_box; entries are reused once isBoxReady reports them ready,
	/// and all of them are destroyed in OnDisable.
	/// </summary>
	private List<GameObject> boxesPool = new List<GameObject>();
	private Vector3 originalBoxTransformPosition;
	public GameObject bg;
	private UITweener[] mTweens;
	public GachaNotificationReceptor receptorBoxes;
	public UILabel label_buy_free;
	public UILabel value_time;
	public UIGrid rewardGrid_UpTo;
	public UIGrid rewardGrid_AtLeast;
	public GameObject item_shop_info;
	public GameObject not_enoght_gems_popup;
	public UI2DSprite guaranteed_avatar;
	/// <summary>
	/// Index into boxesPool of the box currently shown, and the one CollectBox and isBoxReady act
	/// on.
	/// </summary>
	private int currentBoxObject;
	/// <summary>
	/// Sprite depth for the next 2D box icon; it is reset to 99999 on enable and drops by one for
	/// each icon built.
	/// </summary>
	private int boxIcondepth;
	/// <summary>
	/// True until the first 2D icon of this enable is built; only later icons play the create
	/// tweens and sparks in prepareBoxIcon.
	/// </summary>
	private bool firstBox;
	/// <summary>
	/// Chooses the 3D pool (ShopItem3D) or the 2D icon pool (GachaBoxPrefab); it comes from the
	/// SHOP_USE_3DBOXES global, where the default of 1 means 3D.
	/// </summary>
	private bool use3D;
	/// <summary>
	/// Cost and token captured by trackingData at click time, so that tracking() can report them
	/// when the server answer arrives.
	/// </summary>
	private int temp_tracking_guaranteedCost;
	private string temp_tracking_box_name;
	/// <summary>
	/// Set by the PROFILE_LOADED listener and cleared before each paid purchase; it is one of the
	/// two exit conditions of the wait in addNextGuaranteed.
	/// </summary>
	private bool profile_loaded;
	/// <summary>
	/// False while a guaranteed purchase waits in addNextGuaranteed, which stops Update from
	/// rebuilding the popup in the middle of that purchase.
	/// </summary>
	private bool newGuaranteedReady = true;
	/// <summary>
	/// Token of the guaranteed box last shown in the popup; Update compares it with the profile's
	/// current box to detect a change, and the empty value means no guaranteed popup has been built
	/// yet.
	/// </summary>
	private string last_guaranteed = string.Empty;

	private void Awake()
	{
		boxesPool.Clear();
	}

	public void Initialize(string id, ShopButtonCtrl caller)
	{
		this.id = id;
		this.caller = caller;
	}

    void OnEnable()
    {
		Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, profileLoaded);

		use3D = Lanes.Content.Globals.GetInt("SHOP_USE_3DBOXES", 1) == 1;
		firstBox = true;
		boxIcondepth = 99999;
        shop_item = Content.Shop[id];

		bg.SetActive (true);
		guaranteed_avatar.gameObject.SetActive(false);

		// Fix for release (there was 3 offers with active sticker).
		limitedOfferSticker.SetActive (false);

		limited_offer_timer.enabled = false;

		//link animations to current object
		mTweens = transform.GetComponentsInChildren<UITweener> ();

		// Each type branch fills the popup and buttons and prepares a box; temporal offers also
		// show the sticker and the countdown label, which Update keeps in step with the caller's
		// timer.
		if (shop_item.type == ShopItem.Type.temporal_offer) {
			limitedOfferSticker.SetActive (true);
			limited_offer_timer.enabled = true;
			cost.text = shop_item.cost.ToString ();

			createPopup (shop_item);
			createPopupButtons (shop_item);
			PreparaBox ();
		}

		if (shop_item.type == ShopItem.Type.premium) {
			cost.text = shop_item.cost.ToString ();

			createPopup (shop_item);
			createPopupButtons (shop_item);
			PreparaBox ();
		}

		if (shop_item.type == ShopItem.Type.guaranteed) {
			createPopupGuaranteed ();
			createPopupButtons (shop_item);
			PreparaBox ();
		}

		if (shop_item.type == ShopItem.Type.free) {
			// A ready free box bypasses the popup. 2D icons are forced because
			// prepareFreeBoxOutsidePopup reads GachaBoxPrefab, and the early return skips
			// re-showing the popup that prepareFreeBoxOutsidePopup hides.
			if (caller.isFreeBoxReady) {
				bg.SetActive (false);
				use3D = false;
				PreparaBox ();
				prepareFreeBoxOutsidePopup ();
				collectFreeBox ();
				return;
			} else {
				label_buy_free.text = caller.timer.text;
				createPopup (shop_item);
				createPopupButtons (shop_item);
				PreparaBox ();
			}
		}

		popup.gameObject.SetActive(true);
						
    }

	/// <summary>
	/// Create panel with information about gacha box.
	/// </summary>
	/// <param name="shop_item">gatcha box.</param>
	private void createPopup(ShopItem shop_item)
	{
		// Old reward entries are removed first, so reopening the panel does not stack a second set
		// of rewards into the grids.
		NGUITools.DestroyChildren(rewardGrid_AtLeast.transform);
		NGUITools.DestroyChildren(rewardGrid_UpTo.transform);
        
		var boxInfo = Content.Boxes[shop_item.box_id.ToString()];

		title.text = LocUtils.Localize(boxInfo.box_name);
		description.gameObject.SetActive(true);
        description.text = LocUtils.Localize(boxInfo.description);
        
        ShopUtils shopUtils = new ShopUtils();
        shopUtils.init(rewardGrid_AtLeast, rewardGrid_UpTo, item_shop_info);
		shopUtils.GachaRewards(boxInfo.box_info_old);
	}

	private void createPopupGuaranteed()
	{
		NGUITools.DestroyChildren(rewardGrid_AtLeast.transform);
		NGUITools.DestroyChildren(rewardGrid_UpTo.transform);

		// Box, tier and image come from the player's profile rather than from shop_item, so the
		// panel follows whichever guaranteed box the player currently holds.
		int guaranteed_box = PlayerProfile.Instance.data.guaranteed_box.id;
		int tier = PlayerProfile.Instance.data.guaranteed_box.tier;
		int image = PlayerProfile.Instance.data.guaranteed_box.image;

		Lanes.GuaranteedBox box = Content.GuaranteedBoxes[guaranteed_box.ToString()];
		GuaranteedBox.Tier Btier = box.tiers[tier];

		guaranteed_avatar.gameObject.SetActive(true);
		cost.text = Btier.cost.ToString();
		title.text = LocUtils.Localize(Content.GuaranteedBoxes[guaranteed_box.ToString()].box_name);
        
        description.gameObject.SetActive(false);
        guaranteed_avatar.sprite2D = caller.getGuaranteedAvatar(guaranteed_box, image);
        
        // At least adds guaranteed and guaranteed_r; up to is the base amount plus slots times the
        // per-slot amount, e.g. tokens 10, tokens_slots 2, tokens_r 5 gives 10 + 2 * 5 = 20.
        int at_least = Btier.guaranteed  + Btier.guaranteed_r;
		int up_to = Btier.tokens + (Btier.tokens_slots * Btier.tokens_r);
		int up_to_2 = Btier.materials + (Btier.materials_slots * Btier.materials_r);
		
        ShopUtils shopUtils = new ShopUtils();
        shopUtils.init(rewardGrid_AtLeast, rewardGrid_UpTo, item_shop_info);
        shopUtils.AddAtLeast(at_least, box.token + "_token2d", string.Empty);
        shopUtils.AddUpTo(up_to, "icon_token", "TID_TOKENS");
        shopUtils.AddUpTo(up_to_2, "gems icon", "TID_MATERIALS");

        rewardGrid_AtLeast.repositionNow = true;
        rewardGrid_UpTo.repositionNow = true;
        // Recorded so Update can tell when the profile moves on to a different guaranteed box.
        last_guaranteed = box.token;
	}

	private UILabel setLabel(GameObject src, string child)
	{
		GameObject go = src.GetChildByName(child);
		return go.GetComponent<UILabel>();
	}

	private void createPopupButtons(ShopItem shop_item)
	{
		// Free items show the free button disabled, and Update enables it once the box is ready;
		// all other types show only an enabled buy button.
		if(shop_item.type == ShopItem.Type.free)
		{
			showButton(freeButton, true, false);
			showButton(buyButton, false, true);
		}
		else
		{
			showButton(buyButton, true, true);
			showButton(freeButton, false, false);
		}
	}
	

	/// <summary>
	/// Control buttons that are shown.
	/// </summary>
	/// <param name="source">Button UI component.</param>
	/// <param name="_b">If set to <c>true</c> shows button.</param>
	/// <param name="enable">If set to <c>true</c> makes button available.</param>
	public void showButton(UIButton source, bool _b, bool enable)
	{
		source.gameObject.SetActive(_b);
		source.isEnabled = enable;
	}

	private void prepareFreeBoxOutsidePopup () 
	{
		popup.gameObject.SetActive (false);

		// The box's resting position is saved so the tween start computed below can be measured
		// from it.
		originalBoxTransformPosition = boxesPool[currentBoxObject].gameObject.transform.localPosition;

		//set sprite
		var boxInfo = Content.Boxes[shop_item.box_id.ToString()];
		boxesPool[currentBoxObject].GetComponent<GachaBoxPrefab>().box_icon.spriteName = boxInfo.image;

		Vector3 position = caller.box_icon.transform.position;

		// Both the caller's icon and the pooled box are projected to screen space; the start of
		// the box's position tween is then set from the gap between the two, relative to the saved
		// resting position.
		Vector3 pos1 = UICamera.currentCamera.WorldToScreenPoint(position);

		Vector3 position2 = boxesPool[currentBoxObject].gameObject.transform.position;
		Vector3 pos2 = UICamera.currentCamera.WorldToScreenPoint(position2);
		Vector3 newpos = transform.InverseTransformPoint(pos2 - pos1);


		//calculate the offset of this position & the initial position
		Vector3 screenpos = UICamera.currentCamera.ScreenToWorldPoint(newpos);
		boxesPool[currentBoxObject].gameObject.GetComponent<TweenPosition>().from.x = -screenpos.x + originalBoxTransformPosition.x;
		boxesPool[currentBoxObject].gameObject.GetComponent<TweenPosition>().from.y = -screenpos.y + originalBoxTransformPosition.y;

		//Disable the normal icon
		caller.box_icon.gameObject.SetActive(false);

	}

	public void collectFreeBox()
	{
		// Runs the same server purchase as paid boxes, then plays the icon tweens, marks the
		// caller's free box as used and resets the profile's last free gacha time.
		purchaseGachaBox();
		
		boxesPool[currentBoxObject].GetComponent<GachaBoxPrefab>().PlayTweens();
		caller.freeBoxReady(false);
		caller.shopController.resetPlayerProfileLastFreeGacha ();

		// The delay comes from the caller's shop entry timer in seconds; e.g. 14400 schedules the
		// FreeBoxReady notification four hours out.
		int seconds = Content.Shop[caller.id].timer;
		NotificationClient.ScheduleNotification(NotificationClient.NotificationID.FreeBoxReady, System.TimeSpan.FromSeconds(seconds));
		
		Messenger.Broadcast (MessengerEventsEnum.FREE_GACHA_READY);
		StartCoroutine (disablePanelAfterFreeBox ());
	}

	IEnumerator disablePanelAfterFreeBox()
	{
		// After 1.2 s the panel hides itself and restores the caller's icon that
		// prepareFreeBoxOutsidePopup had hidden.
		yield return new WaitForSeconds (1.2f);
		gameObject.SetActive (false);
		caller.box_icon.gameObject.SetActive (true);
	}

	void OnDisable()
	{
		// Unsubscribes to match OnEnable and destroys every pooled box, so the next enable starts
		// from an empty pool.
		Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, profileLoaded);

		for (int i = 0; i < boxesPool.Count; i++)
		{
			Destroy(boxesPool[i]);
		}

		boxesPool.Clear();

		if (mTweens == null)
		{
			return;
		}

		// Only BuyGems-group tweens are rewound to their start and enabled again; all other tweens
		// keep their current state.
		foreach (UITweener tween in mTweens)
		{
			if (tween.tweenGroup != PlayTweens.Group.BuyGems)
				continue;
			tween.ResetToBeginning();
			tween.enabled = true;
		}

		// For free items the caller's icon is shown again, so it is not left hidden if the panel
		// closes before disablePanelAfterFreeBox runs.
		if(shop_item.type == ShopItem.Type.free)
		{
			caller.box_icon.gameObject.SetActive (true);
		}
	}


	void Update()
	{
		// Free items mirror the caller's countdown until the box is ready, then show the localized
		// free label and enable the free button.
		if (shop_item.type == ShopItem.Type.free) 
		{
			if (!caller.isFreeBoxReady) 
			{
			label_buy_free.text = caller.timer.text;
			} 
			else 
			{
				label_buy_free.text = LocUtils.Localize("TID_FREE");
				freeButton.isEnabled = true;
			}

		}

		if (shop_item.type == ShopItem.Type.temporal_offer) 
		{
			limited_offer_timer.text = caller.limited_offer_timer.text;
		}

		// Rebuilds the guaranteed popup when the profile's guaranteed token differs from the one
		// last shown, but only after a popup has been built and while no purchase is waiting.
		if (shop_item.type == ShopItem.Type.guaranteed && last_guaranteed != string.Empty && last_guaranteed != Content.GuaranteedBoxes[PlayerProfile.Instance.data.guaranteed_box.id.ToString()].token && newGuaranteedReady) 
		{
			createPopupGuaranteed();
		}
	}

	public void purchaseGachaBox()
    {
		// The request is sent and the answer handler attached, while Model.Gacha.Purchase applies
		// the purchase to the local profile straight away, without waiting for that answer.
		ClientSession.instance.Send("GachaPurchase", shop_item.id);
		ClientSession.instance.OnMessage += OnMessage;
		Model.Gacha.Purchase(shop_item.id, PlayerProfile.Instance.data, Content.Parser);
		
		Messenger.Broadcast(MessengerEventsEnum.GATCHA_BOX_BOUGHT);
		
		if (shop_item.type == ShopItem.Type.guaranteed) 
		{
			// For guaranteed boxes the caller processes the purchase, the rebuild in Update is
			// paused, and a fresh profile is requested from the server.
			caller.processGuaranteedBoxBought(true);
			newGuaranteedReady = false;
            ClientSession.instance.Send("ProfileRequest");
        }
		
    }
	
	void OnMessage(ServiceMessages.Message msg)
	{
		if(msg.Type == "GachaPurchaseAnswer")
		{
			// The handler removes one subscription per answer, matching the one added per
			// purchase, and the tracking runs at that point.
			ClientSession.instance.OnMessage -= OnMessage;
			tracking();
		}
	}
	
	public void OnBuyOneGatchaBox()
	{
		// The gem check uses getItemCost: the current tier cost for guaranteed items,
		// shop_item.cost for other types. With too few gems the panel closes and the no-gems panel
		// opens instead.
		if(PlayerProfile.Instance.data.gems < getItemCost())
		{
			gameObject.SetActive(false);
			DynamicPanelsController.Instance.showPanelNoGems();
		}
		else if(shop_item.type == ShopItem.Type.free)
		{
			collectFreeBox();
			buyButton.GetComponent<UIPlaySound>().Play();
			receptorBoxes.init();
		}
		else
		{
			// trackingData runs before purchaseGachaBox so the tracked cost and token are those of
			// the box that was clicked.
			trackingData();
			purchaseGachaBox();
			CollectBox();
		
			// Cleared before the coroutine starts, so a profile load from before this click cannot
			// end the wait early.
			profile_loaded = false;

			if (shop_item.type == ShopItem.Type.guaranteed) 
			{
				StartCoroutine(addNextGuaranteed(currentBoxObject));
			} 
			else 
			{
				StartCoroutine(addNextPremiumBox());
			}
		
			buyButton.GetComponent<UIPlaySound>().Play();
			receptorBoxes.init();
		}
	}
	
	int getItemCost()
	{
		if (shop_item.type == ShopItem.Type.guaranteed) 
		{
			var selectedBox = PlayerProfile.Instance.data.guaranteed_box;
			// Takes the guaranteed box whose id matches the profile's selection and returns the
			// cost of the profile's selected tier.
			var toReturn = Content.GuaranteedBoxes.Values.Where(u => u.id == selectedBox.id).Select(u => u.tiers[selectedBox.tier]).FirstOrDefault();
			return toReturn.cost;
		}
		
		return shop_item.cost;
	}

	void tracking()
	{
		if (shop_item.type == ShopItem.Type.guaranteed) {
			// Guaranteed purchases report the values captured at click time; other types recompute
			// the cost, which for them is shop_item.cost and does not depend on the profile.
			TrackingClient.trackSpendCurrency("gems", temp_tracking_guaranteedCost , "buy_box", shop_item.box_id, temp_tracking_box_name);
		} else {
			TrackingClient.trackSpendCurrency ("gems", getItemCost (), "buy_box", shop_item.box_id, string.Empty);
		}

		TrackingClient.trackGetCurrency (shop_item.box_id, 1, "shop", string.Empty);
	}

	void trackingData()
	{
		if (shop_item.type == ShopItem.Type.guaranteed) 
		{
			int guaranteed_box = PlayerProfile.Instance.data.guaranteed_box.id;
			temp_tracking_box_name = Lanes.Content.GuaranteedBoxes[guaranteed_box.ToString()].token;
			temp_tracking_guaranteedCost = getItemCost();
		}
	}

	IEnumerator addNextGuaranteed(int i)
	{
		buyButton.isEnabled = false;
		buyButton.state = UIButtonColor.State.Disabled;
		
		// The buy button stays disabled until the current box reports ready or the profile loads,
		// whichever comes first; then the popup is rebuilt for the new guaranteed box and a new
		// box is prepared.
		while (!isBoxReady (i) && !profile_loaded)
		{
			yield return null;
		}

		newGuaranteedReady = true;

		buyButton.isEnabled = true;
		buyButton.state = UIButtonColor.State.Normal;

		createPopupGuaranteed();
		
		PreparaBox();
	}
	
	IEnumerator addNextPremiumBox()
	{
		// Premium and temporal boxes block the buy button for only half a second before the next
		// box is prepared.
		buyButton.isEnabled = false;
		buyButton.state = UIButtonColor.State.Disabled;
		
		yield return new WaitForSeconds(0.5f);
		
		buyButton.isEnabled = true;
		buyButton.state = UIButtonColor.State.Normal;

		PreparaBox();
	}

	void profileLoaded()
	{
		profile_loaded = true;
	}
	
	private void PreparaBox()
	{
		// The same use3D switch is made in CollectBox and isBoxReady, so the pool holds one kind
		// of box for the whole enable.
		if(use3D)
		{
			PrepareBox3D();
		}
		else
		{
			prepareBoxIcon();
		}
	}
	
	private void CollectBox()
	{
		if(use3D)
		{
			boxesPool[currentBoxObject].GetComponent<ShopItem3D>().Collect();
		}
		else
		{
			boxesPool[currentBoxObject].GetComponent<GachaBoxPrefab>().PlayTweens();
		}
	}
	
	private bool isBoxReady(int box)
	{
		if(!use3D)
		{
			return boxesPool[box].GetComponent<GachaBoxPrefab>().isReady();
		}
		return boxesPool[box].GetComponent<ShopItem3D>().isReady;
	}
	
	private void PrepareBox3D()
	{
		// Reuses the first ready pooled entry that has a ShopItem3D, otherwise adds a new 3D box.
		// When the search fails, i ends equal to the old pool count, which is the new box's index,
		// so the final assignment holds either way.
		bool addNewObject = true;

		int i = 0;
		for(i = 0; i < boxesPool.Count; i++)
		{
			if(boxesPool[i].GetComponent<ShopItem3D>() == null)
				continue;
			
			if(isBoxReady(i))
			{
				currentBoxObject = i;
				addNewObject = false;
				break;
			}
		}
		
		string guaranteed_name = string.Empty;
		if(shop_item.type == ShopItem.Type.guaranteed)
		{
			int guaranteed_box = PlayerProfile.Instance.data.guaranteed_box.id;
			guaranteed_name = Lanes.Content.GuaranteedBoxes[guaranteed_box.ToString()].token;
		}
		
		if(addNewObject)
		{
			GameObject box = NGUITools.AddChild(child_box, UI_box3D_prefab);
			
			box.SetActive(true);
			// The sprite name is the box image plus "_ui"; guaranteed_name stays empty for
			// non-guaranteed items.
			box.AddMissingComponent<ShopItem3D>().Show(Content.Boxes[shop_item.box_id.ToString()].image + "_ui", guaranteed_name);
			boxesPool.Add(box);
			currentBoxObject = boxesPool.Count - 1;
		}
		else
		{
			boxesPool[currentBoxObject].GetComponent<ShopItem3D>().SetGuaranteedToken(guaranteed_name);
			// A reused box has its tweens reset in reverse and then played again.
			PlayTweens.ResetTweens(boxesPool[currentBoxObject], PlayTweens.Mode.Reverse);
			PlayTweens.ResetAndPlay(boxesPool[currentBoxObject]);
		}
		
		currentBoxObject = i;
	}
	
	private void prepareBoxIcon()
	{
		bool addNewObject = true;
		
		int i = 0;
		// The same reuse-or-add search as the 3D path but without a component filter; i ends at
		// the reused index or at the new last index.
		for(i = 0; i < boxesPool.Count; i++)
		{
			if(isBoxReady(i))
			{
				currentBoxObject = i;
				addNewObject = false;
				break;
			}
		}

		if(addNewObject)
		{
			boxesPool.Add(NGUITools.AddChild(child_box, gacha_box_prefab));
			i = boxesPool.Count - 1;
		}

		createBoxIcon(i);

		if (!firstBox) {
			boxesPool [currentBoxObject].GetComponent<GachaBoxPrefab> ().resetTweens (PlayTweens.Group.GachaBoxCreate);
			boxesPool [currentBoxObject].GetComponent<GachaBoxPrefab> ().playingTweens (PlayTweens.Group.GachaBoxCreate);
			boxesPool [currentBoxObject].GetComponent<GachaBoxPrefab> ().ShowSparks (shop_item.sparks, true);
		}
		firstBox = false;
	}

	private void createBoxIcon(int i)
	{
		currentBoxObject = i;
		boxesPool[currentBoxObject].GetComponent<GachaBoxPrefab>().initialize(new Vector3(0, 90, 0));
		// Each icon gets a depth one lower than the previous one, e.g. 99999, then 99998, so in
		// NGUI newer icons draw beneath older ones.
		boxesPool[currentBoxObject].GetComponent<GachaBoxPrefab>().box_icon.GetComponent<UISprite>().depth = boxIcondepth;
		
		boxesPool[currentBoxObject].GetComponent<GachaBoxPrefab>().box_icon.spriteName = Content.Boxes[shop_item.box_id.ToString()].image;
        boxesPool[currentBoxObject].GetComponent<GachaBoxPrefab>().ShowSparks(shop_item.sparks, true);
        
        if (shop_item.type == ShopItem.Type.guaranteed)
        {
            var box = Content.GuaranteedBoxes[PlayerProfile.Instance.data.guaranteed_box.id.ToString()];
            boxesPool[currentBoxObject].GetComponent<GachaBoxPrefab>().box_icon_guaranteed_token.spriteName = box.token + "_token2d";
            boxesPool[currentBoxObject].GetComponent<GachaBoxPrefab>().box_icon_guaranteed_token.gameObject.SetActive(true);
            
            // The token sits two above the icon and its frame one above, so the token draws over
            // the frame, which draws over the box.
            boxesPool[currentBoxObject].GetComponent<GachaBoxPrefab>().box_icon_guaranteed_token.GetComponent<UISprite>().depth = boxIcondepth + 2;
            boxesPool[currentBoxObject].GetComponent<GachaBoxPrefab>().box_icon_guaranteed_token_frame.GetComponent<UISprite>().depth = boxIcondepth + 1;
        }
        
		boxIcondepth --;
	}
}
