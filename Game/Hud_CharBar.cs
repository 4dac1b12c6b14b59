/*
 * Drives an Animator from the deploy unit currently selected in Hud_HeroDeploy. While that unit's
 * HUD is active, each frame copies its frozen, stunned and shoved flags into animator bools, and
 * fires a trigger when the selection moves from one unit to another. Update uses the parameter
 * hashes computed in Start.
 */
using UnityEngine;
using Lanes;

public class Hud_CharBar : MonoBehaviour
{
	Animator animator;
	public UISprite baseColor;

	int paramIsHeroSelected;
	int paramNewSelected;
	int paramIsFrozen;
	int paramIsStunned;
	int paramIsShoved;

	/// <summary>
	/// Last selected unit seen by Update. It is reset to None whenever no active unit is selected,
	/// so the first selection after a gap does not fire the switch trigger.
	/// </summary>
	Common.UnitType oldSelectedUnitType = Common.UnitType.None;

	/// <summary>
	/// Filled by LoadIcons with one entry per configured unit, in config order.
	/// </summary>
	Sprite[] icons = new Sprite[4];

	void Awake()
	{
		animator = GetComponent<Animator>();

		if(!baseColor)
		{
			baseColor = GetComponentInChildren<UISprite>();
		}
	}

	void Start()
	{
		LoadIcons();
		paramIsHeroSelected =Animator.StringToHash("isHeroSelected");
		paramNewSelected = Animator.StringToHash("newSelected");
		paramIsFrozen = Animator.StringToHash("isFrozen");
		paramIsStunned = Animator.StringToHash("isStunned");
		paramIsShoved = Animator.StringToHash("isShoved");
	}

	void LoadIcons()
	{
		int i = 0;
		foreach(Messages.UnitDescription unit in GameManager.Instance.GetPlayerConfig().units)
		{
			icons[i] = unit.GetAvatarS(Lanes.Avatar.Hud);
			i++;
		}
	}

	void Update ()
	{
		Common.UnitType selected = Hud_HeroDeploy.UnitSelected;
		if( selected != Common.UnitType.None && Hud_HeroDeploy.Get(selected).IsActive() )
		{
			animator.SetBool(paramIsHeroSelected, true);

			Hud_HeroDeploy hud = Hud_HeroDeploy.Get(selected);
			animator.SetBool(paramIsFrozen, hud.IsFrozen);
			animator.SetBool(paramIsStunned, hud.IsStunned);
			animator.SetBool(paramIsShoved, hud.IsShoved);

			// Fires only on a change between two real units. For example, None to A sets no
			// trigger, while A to B fires newSelected.
			if (oldSelectedUnitType != Common.UnitType.None && oldSelectedUnitType != selected)
			{
				animator.SetTrigger(paramNewSelected);
			}
			oldSelectedUnitType = selected;

		}
		else
		{
			oldSelectedUnitType = Common.UnitType.None;
			animator.SetBool(paramIsHeroSelected, false);
		}


	}
}
