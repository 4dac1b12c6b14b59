/*
 * Tints an NGUI widget by blending a tier color toward a chosen color by newColorPercent on every
 * LateUpdate, so animating the percent fades the tint in and out.
 */
using System;

using UnityEngine;

using InGame;
using InGame.Utils;

[ExecuteInEditMode]
public class UtilsAnimateTierColor : MonoBehaviour
{
    public Color color = Color.white;

    public Common.UnitType unitType = Common.UnitType.None;

    [Range(0, 1)]
    public float newColorPercent = 0;

    private Color baseColor;
    private UIWidget mWidget;

    void Start()
    {
        // Unit1 and Unit2 share the tier 0 color. Any other type leaves baseColor at the default
        // all-zero color.
        if (unitType == Common.UnitType.Unit1 || unitType == Common.UnitType.Unit2)
        {
            baseColor = ViewEffectsData.ColorData.Tier0Color;
        }
        else if (unitType == Common.UnitType.Unit3)
        {
            baseColor = ViewEffectsData.ColorData.Tier1Color;
        }
        else if (unitType == Common.UnitType.Unit4)
        {
            baseColor = ViewEffectsData.ColorData.Tier2Color;
        }
        if (!mWidget) mWidget = GetComponent<UIWidget>();
    }

    void LateUpdate()
    {
        // For example, a percent of 0.5 gives the color halfway between the tier color and the
        // chosen color.
        mWidget.color = Color.Lerp(baseColor, color, newColorPercent);
    }

}
