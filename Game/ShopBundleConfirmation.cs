/*
 * Fills a bundle purchase popup: title from the SKU, store price, buy button, clan reward popup,
 * the hero item and the remaining rewards split across two grids. Update counts down to the
 * bundle's end time and, once it passes, hides the countdown and broadcasts SHOP_BUNDLE_REFRESH.
 */
using System;
using UnityEngine;
using InGame.Utils;
using System.Linq;


public class ShopBundleConfirmation : MonoBehaviour {

    public UILabel title;
    public GameObject hero_item_cointainer;
    public UITable table;
    public UIGrid gridItems;
    public UIGrid gridItems2;
    public UILabel countDown;
    public GameObject item_prefab;
    public UILabel bundle_cost;
    public GameObject gems_cost;

    /// <summary>
    /// Null means no countdown is running.
    /// </summary>
    DateTime? finished = null;

    public GameObject containerWithHero;
    public GameObject containerWithoutHero;
    public GameObject containerCommon;

    private string sku;
    

    /// <summary>
    /// Resets container visibility first: the with-hero container is shown, the without-hero one
    /// hidden and the gem cost hidden, so the price comes only from the store.
    /// </summary>
    public void Initialize(ServiceMessages.ShopBundle bundle)
    {
        this.containerCommon.SetActive(true);
        this.containerWithHero.SetActive(true);
        this.containerWithoutHero.SetActive(false);
        this.gems_cost.SetActive(false);
        bundle_cost.gameObject.SetActive(true);


        finished = bundle.finished;

        var bResolver = Lanes.Content.Parser;
        ServiceMessages.Bundle bundleData = bResolver.bundles[bundle.bundle_id];

        sku = bundle.sku;
        
        // The buy button and the clan reward popup are both keyed by the SKU.
        gameObject.GetComponent<ShopConfirmationPopupBuyButton>().Setup(sku, 0);
        GetComponentInChildren<ClanRewardPopup>().Init(sku);


        Lanes.SKU sData = Lanes.Content.SKUs[sku];
        title.text = LocUtils.Localize(sData.name_TID);

        UnityEngine.Purchasing.ProductMetadata meta = IAPManager.instance.GetProductMetadata(sku);
        // Price text is the localized price, a space and the ISO currency code; it is empty when
        // the store has no metadata for the SKU.
        bundle_cost.text = meta == null ? string.Empty : (meta.localizedPriceString + " " + meta.isoCurrencyCode);

        ShowOtherBundleRewards(bundleData);
        ShowSpecialItem(bundle);
    }

    /// <summary>
    /// A hero at level 0 counts as not yet owned and is shown as an avatar; otherwise the bundle's
    /// token count for that hero is shown.
    /// </summary>
    void ShowSpecialItem(ServiceMessages.ShopBundle delivery)
    {
        var hero_unlocked = delivery.unlock_hero;
        
        bool unlock = Model.Unit.FindUnit(hero_unlocked, PlayerProfile.Instance.data).level == 0;

        NGUITools.DestroyChildren(hero_item_cointainer.transform);
        var item = NGUITools.AddChild(hero_item_cointainer, item_prefab);

        if (unlock){
            item.GetComponent<ShopDeliveryItem>().ShowAvatar(hero_unlocked, Lanes.Avatar.Hud);
        }
        else{
            int tokens = delivery.tokens;
            item.GetComponent<ShopDeliveryItem>().ShowToken(hero_unlocked, tokens);
        }
        
    }

    /// <summary>
    /// Adds one item per distinct gacha type with its count, then gems if nonzero, then only the
    /// first material. The first two items go to gridItems and the rest to gridItems2; for example
    /// three gacha types plus gems put two types in the first grid and the third type and gems in
    /// the second.
    /// </summary>
    void ShowOtherBundleRewards(ServiceMessages.Bundle delivery)
    {
        NGUITools.DestroyChildren(gridItems.transform);
        NGUITools.DestroyChildren(gridItems2.transform);

        int childrenCount = 0;
        if (delivery.gachas.Count > 0)
        {
            var rewards = delivery.gachas.Select(x => x.type).Distinct();
            foreach (var oneType in rewards)
            {
                int count = delivery.gachas.Where(x => x.type == oneType).Count();

                var item = NGUITools.AddChild(childrenCount >= 2 ? gridItems2.gameObject : gridItems.gameObject, item_prefab);
                item.GetComponent<ShopDeliveryItem>().ShowBox(oneType, count);
                childrenCount++;
            }
        }

        if (delivery.gems != 0)
        {
            var itemGems = NGUITools.AddChild(childrenCount >= 2 ? gridItems2.gameObject : gridItems.gameObject, item_prefab);
            itemGems.GetComponent<ShopDeliveryItem>().ShowGems(delivery.gems);
            childrenCount++;
        }

        if (delivery.materials.Count > 0)
        {
            var mat = delivery.materials[0];

            var item = NGUITools.AddChild(childrenCount >= 2 ? gridItems2.gameObject : gridItems.gameObject, item_prefab);
            item.GetComponent<ShopDeliveryItem>().ShowMaterial(mat);
            childrenCount++;
        }

        // Both grids and the table are flagged to lay out again after the items change.
        gridItems.repositionNow = true;
        gridItems2.repositionNow = true;
        table.repositionNow = true;
    }

    private void Update()
    {
        if (finished != null)
        {
            DateTime time = CurrentServerTime.Instance.now();

            // On expiry the else branch broadcasts a single refresh and clears finished.
            if (finished != null && finished.Value > time)
            {
                // While the end time is in the future, the countdown label shows the remaining
                // time each frame.
                var delta = finished.Value - time;
                string timeLeft = DateTimeTools.countDownDHMS(delta);
                if (countDown)
                    countDown.text = timeLeft;
            }
            else
            {
                countDown.gameObject.SetActive(false);
                finished = null;
                Messenger.Broadcast(MessengerEventsEnum.SHOP_BUNDLE_REFRESH);
            }
        }
    }
}
