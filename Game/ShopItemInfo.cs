/*
 * Fills one reward entry; the label shows addtxt followed by quantity, e.g. "x" and "5" give "x5",
 * and coin icon prefixes map to fixed coin sprites.
 */
using UnityEngine;
using ServiceMessages;

public class ShopItemInfo : MonoBehaviour
{
    public UILabel amount;
    public UISprite spr;
    
    public void init(string quantity, string icon, string tooltip = "", string addtxt = "")
    {
        amount.text = addtxt + quantity;
        
        string texture_tmp = string.Empty;
        if(icon.StartsWith("coinEpic"))
        {
            texture_tmp = "icon_coin_epic";
        }
        if(icon.StartsWith("coinRare"))
        {
            texture_tmp = "icon_coin_rare";
        }
        if(icon.StartsWith("coinCommon"))
        {
            texture_tmp = "icon_coin_common";
        }
                
        // Any other icon name is used as the sprite name unchanged.
        spr.spriteName = !string.IsNullOrEmpty(texture_tmp) ? texture_tmp : icon;
        Tooltip toolTipScript = GetComponent<Tooltip>();
        // The tooltip key is set only when a Tooltip component is attached.
        if (toolTipScript != null)
        {
            toolTipScript.tidText = tooltip;
        }
    }
}
