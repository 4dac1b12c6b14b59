/*
 * Shows a shop bundle tile: SKU icon and title, store price, an optional offer sticker, the reward
 * grid and a hero slot. Update counts down to the end time and, once it passes, hides the timer
 * and broadcasts SHOP_BUNDLE_REFRESH. The static helpers fill any ShopBundleGroup, and the
 * instance Initialize uses them. Serialized references are null-checked before use, so a prefab
 * can leave out labels, panels or the grid.
 */
using System;
using UnityEngine;
using InGame.Utils;
using ServiceMessages;
using Lanes;
using System.Linq;


/// <summary>
/// Scene references for a reward area: root is toggled, grid receives items, prefab is used for
/// gacha and hero items, prefabGems for gems, and hero is an optional fixed hero slot.
/// </summary>
[Serializable]
public class ShopBundleGroup
{
    public GameObject root;
    public GameObject grid;
    public GameObject prefab;
    public GameObject prefabGems;
    public ShopBundleItem hero;
}

public class ShopBundleData : MonoBehaviour
{

    public UISprite spriteIcon;
    public UILabel labelTitle;
    public UILabel labelCost;
    public UILabel labelTimer;
    public UILabel labelTimerDisabled;
    public ShopBundleGroup itemGroup;

    public GameObject panelInfo;
    public GameObject panelActive;
    public GameObject panelDisabled;

    public GameObject limitedOfferSticker;
    public UILabel labelOffer;

    DateTime? finished = null;

    /// <summary>
    /// Both timer labels get the same countdown text.
    /// </summary>
    private void Update()
    {
        if (finished != null)
        {
            DateTime time = CurrentServerTime.Instance.now();

            if (finished != null && finished.Value > time)
            {
                var delta = finished.Value - time;
                string timeLeft = DateTimeTools.countDownDHMS(delta);
                if (labelTimer)
                    labelTimer.text = timeLeft;
                if (labelTimerDisabled)
                    labelTimerDisabled.text = timeLeft;
            }
            else
            {
                // Runs once on expiry and broadcasts SHOP_BUNDLE_REFRESH.
                finished = null;
                if (labelTimer)
                    labelTimer.gameObject.SetActive(false);
                Messenger.Broadcast(MessengerEventsEnum.SHOP_BUNDLE_REFRESH);
            }
        }
    }

    /// <summary>
    /// The hero's token count is passed only when the hero is already unlocked; otherwise 0 is
    /// passed.
    /// </summary>
    public void Initialize(ServiceMessages.ShopBundle bundle)
    {

        Initialize(bundle.sku, bundle.bundle_id, bundle.finished);

    	// Must come after the Initialize call above, which activates itemGroup.root; an
    	// unavailable bundle then hides it again.
    	ShowAvailable(bundle.is_available);
	    int tokens = 0;
        if (!string.IsNullOrEmpty(bundle.unlock_hero))
        {
            bool unlock = Model.Unit.IsUnitUnlocked(bundle.unlock_hero, PlayerProfile.Instance.data);
            if (unlock)
            {
                tokens = bundle.tokens;
            }
        }

        LoadBundleHero(itemGroup, bundle.unlock_hero, tokens);
    }

    /// <summary>
    /// Fills icon, title, price, offer sticker and reward grid from the SKU and bundle definitions,
    /// and starts the countdown to finished.
    /// </summary>
    public void Initialize(string sku, string bundle_id, DateTime finished)
    {
        this.finished = finished;

        var sData = Content.SKUs[sku];

        if (spriteIcon)
        {
            spriteIcon.spriteName = sData.icon;
        }

        if (labelTitle)
        {
            labelTitle.text = LocUtils.Localize(sData.name_TID);
        }


        UnityEngine.Purchasing.ProductMetadata meta = IAPManager.instance.GetProductMetadata(sku);

        if (labelCost)
        {
            labelCost.text = meta == null ? string.Empty : (meta.localizedPriceString + " " + meta.isoCurrencyCode);
        }

        if (string.IsNullOrEmpty(sData.offer_text))
        {
            if (limitedOfferSticker)
            {
                limitedOfferSticker.SetActive(false);
            }
            if (labelOffer)
            {
                labelOffer.gameObject.SetActive(false);
            }
        }
        else
        {
            if (limitedOfferSticker)
            {
                limitedOfferSticker.SetActive(true);
            }
            if (labelOffer)
            {
                labelOffer.gameObject.SetActive(true);

                // The offer text is parsed into a localization key and its parameters; a missing
                // key gives an empty string.
                var offerData = Common.Parameter.Split(sData.offer_text);


                var text = Common.Parameter.ParseString(offerData, "text", string.Empty);
                var text_params = Common.Parameter.ParseString(offerData, "text_params", string.Empty);

                labelOffer.text = LocUtils.Localize(text, text_params);

            }
        }

        var bundleData = Lanes.Content.Parser.bundles[bundle_id];

        // Without a root, the reward grid is not filled.
        if (itemGroup.root != null)
        {
            itemGroup.root.SetActive(true);

            LoadBundleGroup(itemGroup, bundleData);
        }


    }

    /// <summary>
    /// Info and active panels follow value, the disabled panel shows the opposite, and the reward
    /// root is hidden when unavailable.
    /// </summary>
    public void ShowAvailable(bool value)
    {
        if (panelInfo)
        {
            panelInfo.SetActive(value);
        }
        if (panelActive)
        {
            panelActive.SetActive(value);
        }
        if (panelDisabled)
        {
            panelDisabled.SetActive(!value);
        }
        if (!value && itemGroup.root)
            itemGroup.root.SetActive(false);
    }

    public static void LoadBundleGroup(ShopBundleGroup bGroup, string bundle_id){
        var bundleData = Lanes.Content.Parser.bundles[bundle_id];
        LoadBundleGroup(bGroup, bundleData);
    }

    /// <summary>
    /// Clears the grid, then adds one item per distinct gacha type with its count, for example
    /// types a, a, b give a×2 and b×1. A gems item is added only when gems is positive, then the
    /// grid is re-enabled and laid out.
    /// </summary>
    public static void LoadBundleGroup(ShopBundleGroup bGroup, ServiceMessages.Bundle bundleData)
    {
        if (bGroup.grid)
            NGUITools.DestroyChildren(bGroup.grid.transform);

        var rewards = bundleData.gachas.Select(gacha => gacha.type).Distinct();
        
        foreach (var oneType in rewards)
        {
            int count = bundleData.gachas.Count(gacha => gacha.type == oneType);

            if (bGroup.grid)
            {
                var item = NGUITools.AddChild(bGroup.grid, bGroup.prefab);
                var itemData = item.GetComponent<ShopBundleItem>();
                itemData.SetGacha(oneType, count);
            }
        }

        if (bundleData.gems > 0 && bGroup.grid)
        {
            var item = NGUITools.AddChild(bGroup.grid, bGroup.prefabGems);
            var itemData = item.GetComponent<ShopBundleItem>();
            itemData.SetGems(bundleData.gems);
        }

        if (bGroup.grid)
        {
            bGroup.grid.GetComponent<UIGrid>().enabled = true;
            bGroup.grid.GetComponent<UIGrid>().Reposition();
        }
    }

    /// <summary>
    /// Uses the fixed hero slot when present. Otherwise, with a grid and a hero id, it appends a
    /// hero item to the grid and switches the grid to custom sorting by ShopBundleItem.onSortByType
    /// before laying it out.
    /// </summary>
    public static void LoadBundleHero(ShopBundleGroup bGroup, string hero_unlocked, int tokens)
    {
        if (bGroup != null)
        {
            if (bGroup.hero)
            {
                bGroup.hero.SetHero(hero_unlocked, tokens, false);
            }
            else if (bGroup.grid && !string.IsNullOrEmpty(hero_unlocked))
            {

                var item = NGUITools.AddChild(bGroup.grid, bGroup.prefab);
                var itemdata = item.GetComponent<ShopBundleItem>();
                itemdata.SetHero(hero_unlocked, tokens, true);

                UIGrid grid = bGroup.grid.GetComponent<UIGrid>();

                grid.sorting = UIGrid.Sorting.Custom;
                grid.onCustomSort = ShopBundleItem.onSortByType;
                grid.enabled = true;
                grid.Reposition();
            }
        }
    }
}
