/*
 * Colors a button's normal, hover, pressed and disabled states from hex strings in the downloaded
 * content, looked up by the enum value's name.
 */
using UnityEngine;

public class ColorByContent : MonoBehaviour {

    public ColorName colorName;
    
    public enum ColorName
    {
        button_upgrade,
        button_speedup,
        
    }

    void OnEnable()
    {
        // The enum name is the content key, so renaming a member requires a matching entry in
        // ColorContent.
        transform.GetComponent<UIButtonColor>().defaultColor = hexToColor(Lanes.Content.ColorContent[colorName.ToString()].normal);
        transform.GetComponent<UIButtonColor>().hover = hexToColor(Lanes.Content.ColorContent[colorName.ToString()].hover);
        transform.GetComponent<UIButtonColor>().pressed = hexToColor(Lanes.Content.ColorContent[colorName.ToString()].pressed);
        transform.GetComponent<UIButtonColor>().disabledColor = hexToColor(Lanes.Content.ColorContent[colorName.ToString()].disabled);

    }

    /// <summary>
    /// Strips "0x" and "#" and reads pairs of hex digits. For example, "#FF8000" gives r=255,
    /// g=128, b=0, and alpha stays 255. An 8-digit string such as "FF800080" sets alpha to 128.
    /// </summary>
    public static Color hexToColor(string hex)
    {
        hex = hex.Replace("0x", string.Empty);
        hex = hex.Replace("#", string.Empty);
        byte a = 255;
        byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
        if (hex.Length == 8)
        {
            a = byte.Parse(hex.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
        }


        return new Color32(r, g, b, a);

    }
}
