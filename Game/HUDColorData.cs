/*
 * Serializable set of HUD colors and gradients for charge hints, mana, tiers, deploy button
 * cooldowns and the powerup bar. ViewEffectsData.ColorData returns a new instance when no
 * ViewEffectsData exists, so these initializers are the values seen then.
 */
using System;
using UnityEngine;

[Serializable]
public class HUDColorData
{
    public Gradient HintChargingColor;
    public Gradient ManaChargingColor;
	[Tooltip("Used only if useManaColor is false.")]
	public Color HintDefaultColor = Color.cyan;
    /// <summary>
    /// NGUIMath.HexToColor reads the integer as packed red, green, blue and alpha bytes, from the
    /// most significant byte down.
    /// </summary>
    public Color HintChargedColor = NGUIMath.HexToColor(0xB700ECFF);
    public Color HintCooldownColor = Color.grey;
	public Color HintNoTargetsColor = Color.cyan;
	public Color ManaFullColor = NGUIMath.HexToColor(0xB700ECFF);

	public Color Tier0Color = NGUIMath.HexToColor(0x009FECFF);
	public Color Tier1Color = NGUIMath.HexToColor(0x05B52EFF);
	public Color Tier2Color = NGUIMath.HexToColor(0xED912CFF);

    public Color DeployButtonCooldownReady = NGUIMath.HexToColor(0xAD00B7FF);
    public Color DeployButtonCooldownNotReady = NGUIMath.HexToColor(0x756476FF);
    public Color DeployButtonCooldownGradientReady = NGUIMath.HexToColor(0xF000FFFF);
    public Color DeployButtonCooldownGradientNotReady = NGUIMath.HexToColor(0x988699FF);

    public Color PowerupBarCharge = NGUIMath.HexToColor(0xFF7200FF);
    public Color PowerupBarDischarge = NGUIMath.HexToColor(0xF6F7F0FF);
}
