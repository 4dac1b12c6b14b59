/*
 * Shows the popup that follows a shop purchase. On enable, a coroutine hides the content and waits
 * until content is downloaded and the player profile and its data exist. It then subscribes to the
 * profile-loaded, delivery-status and hide-popup messages, and OnDisable removes those listeners
 * once they have been added. A status message switches between the waiting, fail and success
 * views. A profile load reads the pending shop_delivery bundle, fills one panel chosen by an
 * "offer_" id prefix or by SKU type, and reports the delivery. Closing hides the panels, destroys
 * spawned 3D models and may move the header selection to the war lobby button.
 */
using UnityEngine;
using InGame.Utils;
using System.Collections;
using System.Linq;

public class ShopDelivery : MonoBehaviour
{
	public enum ShopState { WAITING, SUCCESS, FAIL }

	public GameObject content, title, fail, in_progress;
	public GameObject clan_reward;

	[Header("Only for Gems and Gems Subscription")]
	public GameObject panel_gems;
	public GameObject panel_gems_subscription;
	public UILabel value_gems;
	public UILabel description;
	public GameObject clanReward;
	public ClanBanner clanBanner;

	[Header("Only for Bundles")]
	public GameObject panel_bundles;
	public UITable table;
	public UIGrid gridItems, gridItems2;
	public GameObject token3d_container, hero;
	public UILabel heroName;
	public GameObject desc, desc2;

	[Header("Only for ShopOffers")]
	public GameObject panel_shop_offer;
	public UIGrid grid_items_only;

	[Header("External Prefabs")]
	public GameObject item_prefab;
	public GameObject token3d;
    public GameObject hero3d;
	/// <summary>
	/// The most recently spawned 3D models, kept so CloseThis can destroy them; each new spawn
	/// overwrites the reference.
	/// </summary>
	private GameObject _hero3D, _token3D;

    /// <summary>
    /// Set only by ShowDelivery and read by CloseThis to choose the follow-up after the popup
    /// closes.
    /// </summary>
    private Lanes.SKU.Type skuType;

    /// <summary>
    /// Guards OnDisable so listeners are removed only after Init has added them; if the object is
    /// disabled while Init is still waiting, nothing is removed.
    /// </summary>
    private bool isInitialized = false;

    void OnEnable ()
    {
		StartCoroutine(Init());
	}

    IEnumerator Init()
    {
        content.SetActive(false);
        // Polls once per frame, because ShowDelivery reads PlayerProfile.Instance.data without
        // null checks.
        while (!Lanes.Content.Downloaded || !PlayerProfile.Instance || PlayerProfile.Instance.data == null)
            yield return null;

        // Listeners exist only after the wait, so messages broadcast earlier are not received
        // here.
        Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, ShowDelivery);
        Messenger<ShopState>.AddListener(MessengerEventsEnum.SHOW_SHOP_DELIVERY, ShowShopMsg);

        Messenger.AddListener(MessengerEventsEnum.HIDE_IAP_POPUP, CloseThis);

        isInitialized = true;
        DeactivatePanels();
    }

	void OnDisable ()
    {
        if (isInitialized)
        {
            Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ShowDelivery);
            Messenger<ShopState>.RemoveListener(MessengerEventsEnum.SHOW_SHOP_DELIVERY, ShowShopMsg);

            Messenger.RemoveListener(MessengerEventsEnum.HIDE_IAP_POPUP, CloseThis);
        }
	}
	
	public void ShowShopMsg(ShopState state)
    {
		// Any global USE_SHOP_DELIVERY_PANEL value other than 1 suppresses the popup; a missing
		// value defaults to 1, so the popup shows. For each state exactly one of in_progress, fail
		// and title ends up active.
		if (Lanes.Content.Globals.GetInt("USE_SHOP_DELIVERY_PANEL", 1) != 1) return;
        content.SetActive(true);
		in_progress.SetActive (state == ShopState.WAITING);
		fail.SetActive (state == ShopState.FAIL);
		title.SetActive (state == ShopState.SUCCESS);
	}

	void ShowDelivery()
    {
        if (Lanes.Content.Globals.GetInt("USE_SHOP_DELIVERY_PANEL", 1) != 1) return;

        DeactivatePanels();

        // With no pending delivery nothing is shown and the delivery is not reported.
        if (PlayerProfile.Instance.data.shop_delivery != null)
        {
            content.SetActive(true);
			title.SetActive(true);
			clan_reward.SetActive(true);
			panel_gems.SetActive(false);
			panel_gems_subscription.SetActive(false);
			panel_bundles.SetActive(false);
			panel_shop_offer.SetActive(false);

			ServiceMessages.Bundle delivery = PlayerProfile.Instance.data.shop_delivery;
			// Offer ids are routed by their contents: hero unlocks or tokens get the bundle panel
			// with a 3D special item, and anything else gets the plain item grid. Other ids use
			// the parsed SKU type; a type outside the three handled cases leaves every panel
			// hidden but still reports the delivery.
			if (delivery.id.StartsWith("offer_"))
			{
				skuType = Lanes.SKU.Type.special_offer;
				if (delivery.heroUnlocks.Count > 0 || delivery.tokens.Count > 0) {
					panel_bundles.SetActive (true);
					ShowBundleSpecialItem (delivery);
					ShowOtherBundleRewards (delivery);
				} else {
					panel_shop_offer.SetActive (true);
					ShowBundleRewardsOnlyItems (delivery);
				}
			}
			else
			{
				skuType = Lanes.Content.Parser.skus[delivery.id].sku_type;
				switch (skuType)
				{
					case Lanes.SKU.Type.gems:
						panel_gems.SetActive (true);
						value_gems.text = delivery.gems.ToString ();
						description.text = LocUtils.Localize ("TID_PURCHASE_SUCCES");

						// The banner appears only when the player is in a clan and this SKU's
						// clan_reward is above zero.
						if (ClanManager.Instance.clan != null && Lanes.Content.SKUs [delivery.id].clan_reward > 0)
						{
							clanReward.SetActive (true);
							clanBanner.init (ClanManager.Instance.clan.info.banner);
						}
						break;

					case Lanes.SKU.Type.targeted:
					case Lanes.SKU.Type.starter:
						panel_bundles.SetActive (true);
						ShowBundleSpecialItem (delivery);
						ShowOtherBundleRewards (delivery);
						Messenger.Broadcast (MessengerEventsEnum.SHOP_BUNDLE_REFRESH);
						break;
					case Lanes.SKU.Type.subscription:
						panel_gems_subscription.SetActive (true);
						break;
				}
			}

			// Runs after the panel is filled, for every shown delivery type.
			Lanes.ClientSession.instance.Send ("ShopDelivered");
			Model.Shop.ShopDelivered (PlayerProfile.Instance.data);
		}
    }

	/// <summary>
	/// Spawns the token model under destine and keeps it in _token3D so CloseThis can remove it.
	/// </summary>
	void ShowToken3D(string unit, GameObject destine, int amount)
	{
		_token3D = NGUITools.AddChild(destine, token3d);
        _token3D.layer = LayerMask.NameToLayer("UI_3D");
		_token3D.SetActive(true);

        _token3D.GetComponent<ShowToken3D>().Show(unit, amount);
	}

    /// <summary>
    /// Parents the hero model under destine and passes the model itself as the panel to close.
    /// </summary>
    void ShowHero3D(string unit, GameObject destine)
    {
        _hero3D = NGUITools.AddChild(destine, hero3d);
        _hero3D.layer = LayerMask.NameToLayer("UI_3D");
        _hero3D.SetActive(true);

        _hero3D.GetComponent<ShowUnlockedUnit>().Show(unit, true);
        _hero3D.GetComponent<ShowUnlockedUnit>().SetPanelToClose(_hero3D);
    }

	/// <summary>
	/// Lays out reward cells in two grids: the first two cells go to gridItems and the rest to
	/// gridItems2. The order is one cell per distinct gacha type, then gems, then the first
	/// material. For example, gachas of types A, A, B plus gems produce A×2 and B×1 in the first
	/// grid and gems in the second, so items ends at 3 and ShowClanReward shows desc2.
	/// </summary>
	void ShowOtherBundleRewards(ServiceMessages.Bundle delivery)
	{
		NGUITools.DestroyChildren (gridItems.transform);
		NGUITools.DestroyChildren (gridItems2.transform);

		int items = 0;

		GameObject obj;

		if (delivery.gachas.Count > 0)
		{
			var boxes = delivery.gachas.Select(x => x.type).Distinct();
			foreach (var oneType in boxes)
			{
				int amount = delivery.gachas.Where(x => x.type == oneType).Count();

				if(items >= 2)
					obj = NGUITools.AddChild(gridItems2.gameObject, item_prefab);
				else			
					obj = NGUITools.AddChild(gridItems.gameObject, item_prefab);

				obj.GetComponent<ShopDeliveryItem>().ShowBox(oneType, amount);
				items += 1;
			}

		}
		

		// Any non-zero gem value gets a cell, including negative ones.
		if (delivery.gems != 0)
		{
			if(items >= 2)
				obj = NGUITools.AddChild(gridItems2.gameObject, item_prefab);
			else
				obj = NGUITools.AddChild(gridItems.gameObject, item_prefab);

			obj.GetComponent<ShopDeliveryItem>().ShowGems(delivery.gems);
			items += 1;
		}

		// Only the first material is shown, whatever the list's length.
		if (delivery.materials.Count > 0)
		{
			var material = delivery.materials[0];
			if(items >= 2)
				obj = NGUITools.AddChild(gridItems2.gameObject, item_prefab);
			else
				obj = NGUITools.AddChild(gridItems.gameObject, item_prefab);

			obj.GetComponent<ShopDeliveryItem>().ShowMaterial(material);
			items += 1;
		}

		gridItems.repositionNow = true;
		gridItems2.repositionNow = true;
		table.repositionNow = true;

		ShowClanReward( delivery, items );
	}

	/// <summary>
	/// Resolves the SKU, mapping offer ids through the offer's product id and using other ids
	/// directly. An empty result returns early and leaves desc and desc2 as they were. A count of
	/// two or fewer selects desc, and more selects desc2; both banners are initialized either way.
	/// </summary>
	private void ShowClanReward (ServiceMessages.Bundle delivery, int addedItems = 0)
	{
		string sku = delivery.id.StartsWith ("offer_") ? Model.ShopOffers.GetSku (Lanes.Content.Parser, Model.ShopOffers.GetProductID (PlayerProfile.Instance.data, delivery.id)) : delivery.id;
		if (string.IsNullOrEmpty (sku))
			return;

		if (ClanManager.Instance.clan != null && Lanes.Content.SKUs [sku].clan_reward>0)
		{
			desc.SetActive (addedItems <= 2);
			desc2.SetActive (addedItems > 2);
			desc.GetComponentInChildren<ClanBanner>().init (ClanManager.Instance.clan.info.banner);
			desc2.GetComponentInChildren<ClanBanner>().init (ClanManager.Instance.clan.info.banner);
		}
		else
		{
			desc.SetActive(false);
			desc2.SetActive(false);
		}
	}

	/// <summary>
	/// Builds the same box, gems and first-material sequence in one grid, and passes 2 so the clan
	/// text always uses desc.
	/// </summary>
	void ShowBundleRewardsOnlyItems(ServiceMessages.Bundle delivery)
	{
		NGUITools.DestroyChildren(grid_items_only.transform);
				
		if (delivery.gachas.Count > 0)
		{
			var boxes = delivery.gachas.Select(x => x.type).Distinct();
			foreach (var oneType in boxes)
			{
				int amount = delivery.gachas.Where(x => x.type == oneType).Count();
				GameObject obj = NGUITools.AddChild(grid_items_only.gameObject, item_prefab);
				obj.GetComponent<ShopDeliveryItem>().ShowBox(oneType, amount);
			}
			
		}
		
		
		if (delivery.gems != 0)
		{
			GameObject obj = NGUITools.AddChild(grid_items_only.gameObject, item_prefab);
			obj.GetComponent<ShopDeliveryItem>().ShowGems(delivery.gems);
		}
		
		if (delivery.materials.Count > 0)
		{
			var material = delivery.materials[0];
			GameObject obj = NGUITools.AddChild(grid_items_only.gameObject, item_prefab);
			obj.GetComponent<ShopDeliveryItem>().ShowMaterial(material);
		}
		
		grid_items_only.repositionNow = true;

		ShowClanReward( delivery, 2);
	}

	/// <summary>
	/// A hero unlock takes precedence over tokens, and only the first entry of either list is used.
	/// A hero gets a 3D model plus a 2D avatar, while a token gets a 3D token with its quantity and
	/// the avatar hidden.
	/// </summary>
	void ShowBundleSpecialItem(ServiceMessages.Bundle delivery)
	{
        if (delivery.heroUnlocks.Count > 0)
        {
            string unit = delivery.heroUnlocks[0];
            ShowHero3D(unit, panel_bundles);
            hero.SetActive(true);
			hero.GetComponent<UI2DSprite>().sprite2D = Lanes.UnitExtensions.GetUnitAvatar(unit, Lanes.Avatar.Hud);
            heroName.text = LocUtils.Localize(Lanes.Content.UnitsData[unit].name);
        }
        else if (delivery.tokens.Count > 0)
        {
            string unit = delivery.tokens [0].id;
            ShowToken3D (unit, token3d_container, delivery.tokens[0].quantity);
			hero.SetActive(false);
			heroName.text = LocUtils.Localize(Lanes.Content.UnitsData[unit].name);
		}
		else
		{
			hero.SetActive(false);
			heroName.text = "";
		}

	}
	
	/// <summary>
	/// Leaves content, title, clan_reward and panel_shop_offer untouched; ShowDelivery sets those
	/// itself.
	/// </summary>
	void DeactivatePanels()
	{
		panel_gems.SetActive (false);
		panel_gems_subscription.SetActive (false);
		panel_bundles.SetActive (false);
		clanReward.SetActive (false);
		in_progress.SetActive (false);
		fail.SetActive (false);
	}

	public void CloseThis()
	{
		content.SetActive (false);
		DeactivatePanels ();

        if (_hero3D) Destroy(_hero3D);
        if (_token3D) Destroy(_token3D);

		// For subscriptions, the renew broadcast and lobby selection run first, and the tutorial
		// message follows after the short delay in ShowHandTutorial.
		if (skuType == Lanes.SKU.Type.subscription)
		{
			Messenger.Broadcast(MessengerEventsEnum.GEMS_SUBSCRIPTION_RENEW);
			PanelHeaderManager.instance.SetButtonSelected("Button War Lobby");
			StartCoroutine(ShowHandTutorial());
		}

		if (skuType == Lanes.SKU.Type.special_offer)
		{
			PanelHeaderManager.instance.SetButtonSelected("Button War Lobby");
		}
	}

	private IEnumerator ShowHandTutorial()
	{
		yield return new WaitForSeconds(0.1f);
		Messenger.Broadcast(MessengerEventsEnum.GEMS_SUBSCRIPTION_TUTORIAL);
	}
}
