/*
 * Drives the power-up button for the hero selected in the deploy HUD. Each frame it enables
 * colliders and button scalers only while that hero is active. It pushes alive, mana, cooldown and
 * status flags into the animator, fills the cooldown textures and swaps the icon by unit type.
 * With no active hero it clears those flags instead. A click deploys the selected hero's power-up
 * unless a tutorial message has locked the button. Animator parameters are probed once in Start,
 * and only the ones found are ever written.
 */
using System.Linq;
using CoreGame;
using Lanes;
using UnityEngine;
using Common;
using Messages;

public class Hud_Powerup : MonoBehaviour
{

    #region Local Declerations

    /// <summary>
    /// Name hashes shared by every instance; Set and all the animator writes use these hashes.
    /// </summary>
    internal static class AnimParameter
    {

        internal static readonly int IsHeroSelected = Animator.StringToHash("isHeroSelected");
        internal static readonly int IsIngame = Animator.StringToHash("isIngame");
        internal static readonly int IsInvoked = Animator.StringToHash("isInvoked");
        internal static readonly int HasMana = Animator.StringToHash("hasMana");
        internal static readonly int HasCoolDown = Animator.StringToHash("hasCoolDown");
        internal static readonly int NewSelected = Animator.StringToHash("newSelected");
	    internal static readonly int ButtonClicked = Animator.StringToHash("buttonClicked");
	    internal static readonly int IsStunned = Animator.StringToHash("isStunned");
	    internal static readonly int IsFrozen = Animator.StringToHash("isFrozen");
	    internal static readonly int IsRooted = Animator.StringToHash("isRooted");
	    internal static readonly int IsShoved = Animator.StringToHash("isShoved");
	    internal static readonly int NoTargets = Animator.StringToHash("noTargets");
	}

    /// <summary>
    /// Records which of the hashed parameters one animator has; every flag stays false until Set
    /// runs, so with no animator every write is skipped.
    /// </summary>
    internal class AnimHasParameter
    {

        #region Properties

        internal bool IsHeroSelected { get; private set; }

        internal bool IsIngame { get; private set; }

        internal bool IsInvoked { get; private set; }

        internal bool HasMana { get; private set; }

        internal bool HasCoolDown { get; private set; }

        internal bool NewSelected { get; private set; }

		internal bool IsStunned { get; private set; }

		internal bool IsFrozen { get; private set; }

		internal bool IsRooted { get; private set; }

		internal bool IsShoved { get; private set; }

		internal bool ButtonClicked { get; private set; }

		internal bool NoTargets { get; private set; }

		#endregion



		#region Methods

		/// <summary>
		/// Scans animator.parameters for each hash; a flag is true when any parameter with that
		/// name hash exists, whatever its type.
		/// </summary>
		internal void Set(Animator animator)
        {

            IsHeroSelected = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsHeroSelected) != null;
            IsIngame = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsIngame) != null;
            IsInvoked = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsInvoked) != null;
            HasMana = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.HasMana) != null;
            HasCoolDown = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.HasCoolDown) != null;
            NewSelected = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.NewSelected) != null;
	        IsStunned = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsStunned) != null;
	        IsFrozen = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsFrozen) != null;
	        IsRooted = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsRooted) != null;
	        IsShoved = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsShoved) != null;
	        ButtonClicked = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.ButtonClicked) != null;
	        NoTargets = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.NoTargets) != null;
        }

        #endregion
    }

    #endregion
    

	#region Fields

	public UITexture spriteCountDown;
    public UITexture stunCooldown;
    public UITexture freezeCooldown;
    public UITexture rootCooldown;
    /// <summary>
    /// This object's own collider plus child colliders, including inactive ones, with nulls
    /// removed; Update toggles them together.
    /// </summary>
    private UnityEngine.Collider[] colliders;
    private UIButtonScale[] buttonScalers;
    private Animator animator;
    private BoxCollider boxCollider;
    /// <summary>
    /// Four slots, filled in config order by LoadIcons and read in Update by the integer value of
    /// the selected UnitType.
    /// </summary>
    private Texture2D[] icons = new Texture2D[4];
    private UITexture icon;
    /// <summary>
    /// The type selected in the previous frame, or None after a frame with no active hero; used to
    /// fire NewSelected only when switching between heroes.
    /// </summary>
    private Common.UnitType oldSelectedUnitType = Common.UnitType.None;
    /// <summary>
    /// Set by the tutorial lock message; while true, collider states are left as they are and
    /// clicks are ignored.
    /// </summary>
    private bool tutorialLocked = false;

    private AnimHasParameter animHasParams = new AnimHasParameter();

	#endregion



	#region Unity Functions

	private void Awake()
	{
		animator = GetComponent<Animator>();
		icon = GetComponentInChildren<UITexture>();
        // Union removes the duplicate when the child search, which includes this object, already
        // returned the object's own collider.
        colliders = GetComponentsInChildren<UnityEngine.Collider>(true).Union(InGame.Utils.LinqEx.AsSingleElement(GetComponent<UnityEngine.Collider>())).Where(o => o != null).ToArray();
        buttonScalers = GetComponentsInChildren<UIButtonScale>(true).Union(InGame.Utils.LinqEx.AsSingleElement(GetComponent<UIButtonScale>())).Where(o => o != null).ToArray();
	}

	private void Start()
	{
        // Required for UIButton click
        NGUITools.AddWidgetCollider(gameObject);
        // Read after AddWidgetCollider so the BoxCollider it adds is found; OnClick checks whether
        // that collider is enabled.
        boxCollider = GetComponent<BoxCollider>();

	    LoadIcons();

        if (animator)
        {
            animHasParams.Set(animator);
        }

        // Starts in the not-in-game state until Update sees an active hero that is alive.
        if (animHasParams.IsIngame)
        {
            animator.SetBool(AnimParameter.IsIngame, false);
        }
    }

    private void OnEnable()
    {
        Messenger<Parameters>.AddListener(MessengerEventsEnum.TUTORIAL_LOCK_HUD_POWERUP, OnTutorialLocked);
    }
    private void OnDisable()
    {
        Messenger<Parameters>.RemoveListener(MessengerEventsEnum.TUTORIAL_LOCK_HUD_POWERUP, OnTutorialLocked);
    }

	private void LoadIcons()
	{
	    // Each path joins the unit's prefab name from Content.UnitsData, looked up by unit name,
	    // with a fixed suffix under Powerups; a missing resource leaves a null slot.
	    var units = GameManager.Instance.GetPlayerConfig().units;
        var index = 0;
	    foreach (var unit in units)
	    {
            // Icon
            var iconPath = "Powerups/" + Content.UnitsData[unit.name].prefab + "_powerup_icon";
            icons[index] = Resources.Load(iconPath) as Texture2D;
	        index++;
	    }
	}

    private void Update()
    {

        Common.UnitType currentType = Hud_HeroDeploy.UnitSelected;
        // Short-circuit means Hud_HeroDeploy.Get is never called with None.
        var isActive = currentType != Common.UnitType.None && Hud_HeroDeploy.Get(currentType).IsActive();

	    // Update collider state
        if (!tutorialLocked)
        {
            // Skipped while locked, so colliders keep the state they had when the lock arrived;
            // the button scalers below still update.
            foreach (var c in colliders)
            {
                c.enabled = isActive;
            }
        }

	    // Update button state
	    foreach (var buttonScaler in buttonScalers)
	    {
	        buttonScaler.enabled = isActive;
	    }

        // Update cooldown
        Common.GameObject unit = isActive ? GameManager.Instance.GetPlayerUnit(currentType) : null;
        // Every check must pass; otherwise the else branch clears the flags and resets the
        // previous-selection tracking.
        if (isActive && unit != null && unit.PowerupComponent != null && unit.PowerupComponent.GetActivePowerup() != null)
        {
            var mana = GameManager.Instance.GetPlayerMana();
            var cooldown = GameManager.GetPowerupCooldown(unit);
            var cost = GameManager.GetPowerupCost(unit);
            var alive = GameManager.IsUnitAlive(unit);
            if (animHasParams.IsIngame)
            {
                animator.SetBool(AnimParameter.IsIngame, alive);
            }

            if (animHasParams.IsHeroSelected)
            {
                animator.SetBool(AnimParameter.IsHeroSelected, true);
            }

            if (animHasParams.HasMana)
            {
                // Example: mana 3.5 with cost 4 sets hasMana false; mana 4 sets it true.
                animator.SetBool(AnimParameter.HasMana, mana >= cost);
            }
            if (animHasParams.HasCoolDown)
            {
                animator.SetBool(AnimParameter.HasCoolDown, cooldown > 0);
            }

	        var hero = Hud_HeroDeploy.Get(currentType);
	        if (animHasParams.IsFrozen)
	        {
		        animator.SetBool(AnimParameter.IsFrozen, hero.IsFrozen);
	        }
	        if (animHasParams.IsStunned)
	        {
		        animator.SetBool(AnimParameter.IsStunned, hero.IsStunned);
	        }
	        if (animHasParams.IsRooted)
	        {
		        animator.SetBool(AnimParameter.IsRooted, hero.IsRooted);
	        }
	        if (animHasParams.IsShoved)
	        {
		        animator.SetBool(AnimParameter.IsShoved, hero.IsShoved);
	        }
	        if (animHasParams.IsInvoked)
	        {
		        animator.SetBool(AnimParameter.IsInvoked, hero.IsInvoked);
	        }
	        
	        // noTargets is true only when the hero's scene object has a ModelConnection that
	        // forbids deploying without targets, the hero is alive, and the power-up has no
	        // targets for that connection's chain number.
	        if (unit != null && animHasParams.NoTargets)
	        {
		        // This local hides the component's own gameObject property inside this block.
		        var gameObject = CoreGame.GameUtils.FindUnityGameObject(unit.gameObjectId);
				var connection = gameObject == null ? null : gameObject.GetComponent<ModelConnection>() ;
		        animator.SetBool(AnimParameter.NoTargets, connection && !connection.allowDeployIfNoTargets && alive && (unit.PowerupComponent == null || !unit.PowerupComponent.HasTargets(connection == null ? 0 : connection.powerupChainNumber)));
            }

            if (spriteCountDown != null)
            {
                // Cooldown is measured against a fixed 24; for example, 12 gives a half-filled
                // texture.
                spriteCountDown.fillAmount = cooldown / 24.0f;
            }

            float maxStun = Hud_HeroDeploy.Get(currentType).StunMax();
            // Remaining stun as a share of its maximum, or 0 when the maximum is 0 to avoid
            // dividing by zero; the stun and freeze textures both show this ratio.
            float stunCD = maxStun != 0 ? Hud_HeroDeploy.Get(currentType).StunCooldown() / maxStun : 0f;
            if (stunCooldown != null)
            {
                stunCooldown.fillAmount = stunCD;
            }
            if (freezeCooldown != null)
            {
                freezeCooldown.fillAmount = stunCD;
            }

            // No trigger in the first frame after no selection; only a change from one active hero
            // to another fires it.
            if (oldSelectedUnitType != Common.UnitType.None)
            {
                if (oldSelectedUnitType != currentType && animHasParams.NewSelected)
                {
                    animator.SetTrigger(AnimParameter.NewSelected);
                }
            }
            oldSelectedUnitType = currentType;

			// The icon slot is chosen by the integer value of the selected type.
			icon.mainTexture = icons[(int)currentType];
        }
        else
        {
            // Because this resets, selecting a hero again after an inactive frame does not fire
            // NewSelected.
            oldSelectedUnitType = Common.UnitType.None;

            if (animHasParams.IsHeroSelected)
            {
                animator.SetBool(AnimParameter.IsHeroSelected, false);
            }
            if (animHasParams.IsIngame)
            {
                animator.SetBool(AnimParameter.IsIngame, false);
            }
            if (animHasParams.HasMana)
            {
                animator.SetBool(AnimParameter.HasMana, false);
            }
            if (animHasParams.HasCoolDown)
            {
                animator.SetBool(AnimParameter.HasCoolDown, false);
            }
            if (animHasParams.IsFrozen)
            {
                animator.SetBool(AnimParameter.IsFrozen, false);
            }
            if (animHasParams.IsStunned)
            {
                animator.SetBool(AnimParameter.IsStunned, false);
            }
            if (animHasParams.IsRooted)
            {
                animator.SetBool(AnimParameter.IsRooted, false);
            }
            if (animHasParams.IsShoved)
            {
                animator.SetBool(AnimParameter.IsShoved, false);
            }
        }
    }

    private void OnClick()
    {

        // In NGUI, touch ID -2 is the right mouse button, so right clicks do nothing; the box
        // collider must also be enabled, as Update sets it.
        if (!tutorialLocked && enabled && boxCollider.enabled && UICamera.currentTouchID != -2)
        {
            if (animHasParams.ButtonClicked)
            {
                animator.SetTrigger("buttonClicked");
            }
            
            GameManager.Instance.DeployPowerup(Hud_HeroDeploy.UnitSelected);
        }
    }
    
    void OnTutorialLocked(Parameters parameters)
    {
        // The message's lock value, parsed as a bool, can both lock and unlock the button.
        tutorialLocked = parameters.ParseBool("lock");
    }

	#endregion
}
