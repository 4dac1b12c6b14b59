/*
 * Fills one shop bundle entry as a hero, a gacha box or a gem pack, and decides which icon, labels
 * and reward columns stay visible for that kind. A caller picks one of SetHero, SetGacha or
 * SetGems. Each one records the Type that onSortByType later uses to order entries, then fills
 * only the UI references that are assigned, so a prefab may leave any of them out. SetGacha looks
 * the box up in the parsed content and, when a reward grid exists, passes it to SetGachaRewards.
 * That method asks ShopUtils for the maximum tokens, materials and gems, then sets the "up to"
 * labels, the separators and which columns show.
 */
using System;
using UnityEngine;
using Lanes;
using Utils = InGame.Utils;
using System.Linq;
using ServiceMessages;
using Model;

public class ShopBundleItem : MonoBehaviour
{
    private const string PLUS = "plus";
    private const string AMOUNT = "amount";

    public UI2DSprite sprite2DIcon;
    public UISprite spriteIcon;

    public UILabel labelName;
    public UILabel labelAmount;
    public UILabel labelTitle;

    public UIGrid rewardGrid;
    public GameObject rewardGridGuaranteedTokens;
    public GameObject rewardGridTokens;
    public GameObject rewardGridMaterials;
    public GameObject rewardGridGems;

    /// <summary>
    /// Declaration order sets the sort order used by onSortByType: Hero first, then Gacha, then
    /// Gems.
    /// </summary>
    public enum ItemType
    {
        Hero,
        Gacha,
        Gems
    }

    public ItemType Type { get; private set; }

    /// <summary>
    /// Comparison for sorting sibling transforms by item kind; both transforms must carry a
    /// ShopBundleItem, because each component's Type is read directly.
    /// </summary>
    public static int onSortByType(Transform t1, Transform t2)
    {
        ShopBundleItem b1 = t1.GetComponent<ShopBundleItem>();
        ShopBundleItem b2 = t2.GetComponent<ShopBundleItem>();
        return b1.Type.CompareTo(b2.Type);
    }

    public void SetGacha(string type, int amount)
    {
        Type = ItemType.Gacha;

        // The type string is used as the key into the parsed box table.
        Box box = Content.Parser.boxes[type];

        if (spriteIcon)
        {
            spriteIcon.spriteName = box.image;
        }

        if (labelName)
        {
            labelName.text = Utils.LocUtils.Localize(box.box_name);
        }

        if (labelAmount)
        {
            labelAmount.text = "×" + amount.ToString();
        }

        if (sprite2DIcon)
        {
            sprite2DIcon.gameObject.SetActive(false);
        }

        if (rewardGrid)
        {
            SetGachaRewards(box);
        }
    }

    private void SetGachaRewards(Box box)
    {
        ShopUtils su = new ShopUtils();
        // GachaRewards fills the max_ fields that are read right after it, so it must run first.
        su.GachaRewards(box.id);
        int maxTokens = su.max_tokens;
        int maxMaterials = su.max_materials;
        int maxGems = su.max_gems;

        // A one-slot box shows tokens and gems as alternatives: maxTokens 20 and maxGems 50 put
        // the localized OR text between them, while a zero in either leaves the separator empty.
        if (box.slots.Count == 1)
        {

            ChildLabel(rewardGridTokens, PLUS).enabled = true;
            ChildLabel(rewardGridTokens, PLUS).fontSize = 16;
            ChildLabel(rewardGridTokens, PLUS).text = maxTokens == 0 || maxGems == 0 ? string.Empty : Utils.LocUtils.Localize("TID_OR");

            ChildLabel(rewardGridTokens, AMOUNT).text = Utils.LocUtils.Localize("TID_SHOP_UPTO", maxTokens.ToString());

            ChildLabel(rewardGridGems, AMOUNT).GetComponent<UILabel>().text = Utils.LocUtils.Localize("TID_SHOP_UPTO", maxGems.ToString());

        }

        else
        {
            // With several slots the rewards add up, so the tokens separator is emptied and given
            // a larger font size.
            ChildLabel(rewardGridTokens, PLUS).fontSize = 96;
            ChildLabel(rewardGridTokens, PLUS).text = string.Empty;

            ChildLabel(rewardGridTokens, AMOUNT).text = Utils.LocUtils.Localize("TID_SHOP_UPTO", maxTokens.ToString());

            ChildLabel(rewardGridMaterials, AMOUNT).text = Utils.LocUtils.Localize("TID_SHOP_UPTO", maxMaterials.ToString());

            ChildLabel(rewardGridGems, AMOUNT).text = Utils.LocUtils.Localize("TID_SHOP_UPTO", maxGems.ToString());
        }

        //Indicators
        rewardGridGuaranteedTokens.SetActive(false);
        // A column whose maximum is zero is hidden, so it never shows "up to 0".
        rewardGridTokens.SetActive(maxTokens != 0);
        rewardGridMaterials.SetActive(maxMaterials != 0);
        rewardGridGems.SetActive(maxGems != 0);

        // These run after the branch above and decide the final state of both separators: the
        // tokens one is disabled only when tokens are the sole reward, and the materials one when
        // gems are zero. For example, tokens 10, materials 0, gems 5 keeps the tokens separator
        // on.
        ChildLabel(rewardGridTokens, PLUS).enabled = (maxTokens != 0 && maxMaterials == 0 && maxGems == 0) ? false : true;

        ChildLabel(rewardGridMaterials, PLUS).enabled = (maxMaterials != 0 && maxGems == 0) ? false : true;

        // Makes the NGUI grid lay out again now that columns were shown or hidden.
        rewardGrid.repositionNow = true;
    }

    /// <summary>
    /// Finds the named child of a reward column and returns its label component.
    /// </summary>
    private UILabel ChildLabel(GameObject src, string child)
    {
        return src.GetChildByName(child).GetComponent<UILabel>();
    }

    public void SetGems(int gems)
    {
        Type = ItemType.Gems;

        // Takes the first sku, in the dictionary's enumeration order, whose gem count covers the
        // amount. If none does, FirstOrDefault yields a default pair whose Key is null, and the
        // check below turns that into the fallback sku.
        string sku = Content.Parser.skus.Where( x => x.Value.gems >= gems ).FirstOrDefault().Key;
        if (string.IsNullOrEmpty(sku))
        {
            sku = "sku_6";
        }

        if (spriteIcon)
        {
            // An sku without an icon falls back to a generic gem pile sprite.
            spriteIcon.spriteName = !string.IsNullOrEmpty(Content.Parser.skus[sku].icon) ? Content.Parser.skus[sku].icon : "gems_pile_small";
            spriteIcon.transform.localScale = new Vector3(1.25f, 1.25f);
        }

        if (labelName)
        {
            labelName.text = Utils.LocUtils.Localize("TID_GEMS");
        }

        if (labelAmount)
        {
            labelAmount.text = "×" + gems.ToString();
        }

        if (rewardGrid)
        {
            rewardGrid.gameObject.SetActive(false);
        }

        if (sprite2DIcon)
        {
            sprite2DIcon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// An empty unitName hides the whole entry and returns, though Type has already been set to
    /// Hero.
    /// </summary>
    public void SetHero(string unitName, int amount, bool isPopupConfirmation = true)
    {
        Type = ItemType.Hero;

        if (string.IsNullOrEmpty(unitName))
        {
            gameObject.SetActive(false);
            return;
        }
        else
        {
            gameObject.SetActive(true);
        }

        if (sprite2DIcon)
        {
            sprite2DIcon.sprite2D = GetAvatar(unitName);
            // The avatar and the token sprite can both show: amount 3 with isPopupConfirmation
            // false shows both, amount 3 with true shows only the token, and amount 0 shows only
            // the avatar.
            sprite2DIcon.gameObject.SetActive(amount == 0 || !isPopupConfirmation);
        }

        if (spriteIcon)
        {
            spriteIcon.spriteName = unitName + "_token2d";
            spriteIcon.gameObject.SetActive(amount > 0);
        }

        if (labelName)
        {
            labelName.text = Utils.LocUtils.Localize( Content.UnitsData[unitName].name);
        }

        if (labelAmount)
        {
            // A zero or negative amount leaves the count blank rather than showing "×0".
            labelAmount.text = amount <= 0 ? string.Empty : "×" + amount.ToString();
        }

        if (rewardGrid)
        {
            rewardGrid.gameObject.SetActive(false);
        }

        if (labelTitle)
        {
            ServiceMessages.Unit u = Model.Unit.FindUnit(unitName, PlayerProfile.Instance.data, false);
            // The unit's level in the player profile picks the title: level 0 gets the unlock text
            // and any other level the tokens text.
            labelTitle.text = u.level != 0 ? Utils.LocUtils.Localize("TID_TOKENS") : Utils.LocUtils.Localize("TID_UNLOCK_ALTAR_TITLE");
        }
    }


    /// <summary>
    /// Loads every sprite at the hero's avatar path and returns the one with the _avatar_hud
    /// suffix, or null when the path has no sprites or none has that name.
    /// </summary>
    private Sprite GetAvatar(string image)
    {
        Sprite[] avatars = Resources.LoadAll<Sprite>("Avatars/avatar/" + image + "_avatar");
        if (avatars.Count() != 0)
            return avatars.FirstOrDefault(o => o.name == image + "_avatar_hud");

        return null;
    }
}
