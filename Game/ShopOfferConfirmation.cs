/*
 * Fills and shows a confirmation popup for one shop offer. Init stores the offer, shows either the
 * hero layout or the item-only layout, and sets the price from the content entry looked up by the
 * offer's product id. It then builds reward items from that entry's bundle and activates the popup
 * last. While the popup is active, Update counts down to the offer's end in server time and hides
 * the popup once that time is reached.
 */
using System;
using System.Linq;
using ServiceMessages;
using UnityEngine;

public class ShopOfferConfirmation : MonoBehaviour
{
    public UILabel title;
    public GameObject hero_item_cointainer;

    public UITable table;
    public UIGrid gridItems;
    public UIGrid gridItems2;

    public UILabel countDown;
    public GameObject item_prefab;

    public UILabel bundle_cost;
    public UILabel gems_cost;

    /// <summary>
    /// Set from the offer's end date in Init; Update only does anything while this has a value.
    /// </summary>
    DateTime? finished;

    private ShopOffer offer;

    public GameObject containerWithHero;
    public GameObject containerWithoutHero;
    public GameObject containerCommon;

    public UIGrid grid_items_only;

    public void Init(ShopOffer offer)
    {
        this.offer = offer;
        finished = offer.end_date;
        title.text = offer.title;

        containerCommon.SetActive(true);

        // The two containers are set from the same test, so exactly one of the hero and no-hero
        // layouts is visible.
        containerWithHero.SetActive(!String.IsNullOrEmpty(offer.hero));
        containerWithoutHero.SetActive(String.IsNullOrEmpty(offer.hero));
        SetPrice();

        // GetValidOffers in the downloader drops offers whose product id is missing from this
        // table or whose bundle is null.
        var bundle = Lanes.Content.Parser.shopOffers[offer.product_id].bundle;
        if (!String.IsNullOrEmpty(offer.hero)) WithHero(bundle);
        else WithoutHero(bundle);

        // Activation comes after every child is built, so the popup first appears already filled,
        // and Update starts running from here.
        gameObject.SetActive(true);
    }

    private void WithoutHero(Bundle bundle)
    {
        ShowBundleRewardsOnlyItems(bundle);
    }

    private void WithHero(Bundle bundle)
    {
        ShowHeroItem(bundle, offer.hero);
        ShowBundleRewardsWithHero(bundle);
    }

    /// <summary>
    /// A hero at level 0 gets its avatar, because the downloader requires such bundles to unlock
    /// the hero. At any other level it gets a token count instead.
    /// </summary>
    void ShowHeroItem(Bundle bundle, string unit)
    {
        var hero = Model.Unit.FindUnit(unit, PlayerProfile.Instance.data, false);
        bool unlocked = hero.level == 0;

        // Old children are cleared first so that reopening the popup for another offer does not
        // stack hero items.
        NGUITools.DestroyChildren(hero_item_cointainer.transform);
        GameObject go = NGUITools.AddChild(hero_item_cointainer, item_prefab);
        if (unlocked)
        {
            var avatar = go.GetComponent<ShopDeliveryItem>();
            avatar.ShowAvatar(unit, Lanes.Avatar.Hud);
        }
        else
        {
            // Hero tokens have the id "hero"; a bundle without one shows 0 tokens (the downloader
            // only checks that tokens is non-empty for owned heroes).
            var tokens = bundle.tokens.Find(u => u.id == "hero");
            var token = go.GetComponent<ShopDeliveryItem>();
            token.ShowToken(unit, tokens == null ? 0 : tokens.quantity);
        }
    }

    /// <summary>
    /// Chooses between two price modes. With no SKU and a positive gem price, the gems label is
    /// shown and the buy button gets the gem amount. With a SKU, the store price is shown and the
    /// button gets 0 gems. If neither holds, the labels and the button keep whatever they showed
    /// before.
    /// </summary>
    private void SetPrice()
    {
        if (String.IsNullOrEmpty(Lanes.Content.Parser.shopOffers[offer.product_id].price_sku) &&
            Lanes.Content.Parser.shopOffers[offer.product_id].price_gems > 0)
        {
            gems_cost.text = Lanes.Content.Parser.shopOffers[offer.product_id].price_gems.ToString();
            gems_cost.gameObject.SetActive(true);
            bundle_cost.gameObject.SetActive(false);
            gameObject.GetComponent<ShopConfirmationPopupBuyButton>()
                .Setup(offer.offer_id, Lanes.Content.Parser.shopOffers[offer.product_id].price_gems);

            // The gem branch passes an empty SKU; the store branch passes the real SKU.
            gameObject.GetComponentInChildren<ClanRewardPopup>().Init(string.Empty);
        }
        else if (!String.IsNullOrEmpty(Lanes.Content.Parser.shopOffers[offer.product_id].price_sku))
        {
            var sku = Lanes.Content.Parser.shopOffers[offer.product_id].price_sku;
            var meta = IAPManager.instance.GetProductMetadata(sku);
            // Missing store metadata leaves the label empty. Otherwise the localized price and the
            // currency code are joined, e.g. "$4.99" and "USD" give "$4.99 USD".
            bundle_cost.text = meta == null ? System.String.Empty : meta.localizedPriceString + " " + meta.isoCurrencyCode;
            bundle_cost.gameObject.SetActive(true);
            gems_cost.gameObject.SetActive(false);
            gameObject.GetComponent<ShopConfirmationPopupBuyButton>()
                .Setup(offer.offer_id, 0);

            gameObject.GetComponentInChildren<ClanRewardPopup>().Init(
                Lanes.Content.Parser.shopOffers[offer.product_id].price_sku);
        }
    }

    void Update()
    {
        if (finished.HasValue)
        {
            DateTime now = CurrentServerTime.Instance.now();
            if (finished.HasValue && finished.Value > now)
            {
                var diff = finished.Value - now;
                string text = DateTimeTools.countDownDHMS(diff);
                countDown.text = text;
            }
            else
            {
                // When the end is reached, both the countdown label and the whole popup are
                // deactivated, which also stops Update until Init activates the popup again.
                countDown.gameObject.SetActive(false);
                gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Items go into two rows: the first two go to gridItems and every later one to gridItems2. For
    /// example, gachas of types A, A and B, plus gems and one material, give boxes A×2 and B×1 on
    /// row one, then gems and the material on row two.
    /// </summary>
    void ShowBundleRewardsWithHero(Bundle delivery)
    {
        NGUITools.DestroyChildren(gridItems.transform);
        NGUITools.DestroyChildren(gridItems2.transform);

        int count = 0;

        if (delivery.gachas.Count != 0)
        {
            var distinct = delivery.gachas.Select(x => x.type).Distinct();
            foreach (var oneType in distinct)
            {
                // The quantity is how many gacha entries share this type, not a field of the
                // entry.
                var quantity = delivery.gachas.Where(x => x.type == oneType).Count();

                var row = count >= 2 ? this.gridItems2.gameObject : this.gridItems.gameObject;
                var go = NGUITools.AddChild(row, item_prefab);
                var box = go.GetComponent<ShopDeliveryItem>();
                box.ShowBox(oneType, quantity);

                ++count;
            }
        }

        if (delivery.gems != 0)
        {
            var go = NGUITools.AddChild(count >= 2 ? this.gridItems2.gameObject : this.gridItems.gameObject, item_prefab);
            var script = go.GetComponent<ShopDeliveryItem>();
            script.ShowGems(delivery.gems);
            ++count;
        }

        if (delivery.materials.Count != 0)
        {
            // Only the first material is shown, even when the bundle lists several.
            var material = delivery.materials[0];

            var go = NGUITools.AddChild(count >= 2 ? this.gridItems2.gameObject : this.gridItems.gameObject,
                item_prefab);
            var script = go.GetComponent<ShopDeliveryItem>();
            script.ShowMaterial(material);

            ++count;
        }

        this.gridItems.repositionNow = true;
        this.gridItems2.repositionNow = true;
        // The table is repositioned after both grids so the rows are stacked using their new
        // sizes.
        this.table.repositionNow = true;
    }

    /// <summary>
    /// Uses the same order as the hero layout (gacha boxes grouped by type, then nonzero gems, then
    /// the first material) but puts everything into the single grid.
    /// </summary>
    void ShowBundleRewardsOnlyItems(Bundle delivery)
    {
        NGUITools.DestroyChildren(grid_items_only.transform);

        if (delivery.gachas.Count != 0)
        {
            var distinct = delivery.gachas.Select(x => x.type).Distinct();
            foreach (var oneType in distinct)
            {
                var quantity = delivery.gachas.Where(x => x.type == oneType).Count();

                var row = grid_items_only.gameObject;
                var go = NGUITools.AddChild(row, item_prefab);
                var box = go.GetComponent<ShopDeliveryItem>();
                box.ShowBox(oneType, quantity);
            }
        }

        if (delivery.gems != 0)
        {
            var go = NGUITools.AddChild(grid_items_only.gameObject, item_prefab);
            var script = go.GetComponent<ShopDeliveryItem>();
            script.ShowGems(delivery.gems);
        }

        if (delivery.materials.Count != 0)
        {
            var material = delivery.materials[0];

            var go = NGUITools.AddChild(grid_items_only.gameObject, item_prefab);
            var script = go.GetComponent<ShopDeliveryItem>();
            script.ShowMaterial(material);
        }

        grid_items_only.repositionNow = true;
    }
}
