/*
 * Drives one HUD deploy button for a single unit type, player or enemy. Every physics tick,
 * FixedUpdate pulls the unit's live data from GameManager into a UnitState snapshot. It then
 * pushes that snapshot into Animator bools, the health and shield bars, the cooldown and tier
 * labels, the fill sprites and the button collider. Clicks, lane-click messages and tutorial
 * messages change the static `selected` field, which all instances share and which holds at most
 * one button. Messenger listeners are added in Awake and removed in OnDestroy. Instances join the
 * static `all` list in Start and leave it in OnDestroy.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Lanes;
using Messages;
using I2.Loc;

public class Hud_HeroDeploy : MonoBehaviour 
{
	/// <summary>
	/// Instances register here in Start and are removed in OnDestroy. Get, RestoreAll and the
	/// reselection in OnDestroy read this list.
	/// </summary>
	private static List<Hud_HeroDeploy> all = new List<Hud_HeroDeploy>();

	/// <summary>
	/// Records which bool parameters the attached controller defines, so every read and write of an
	/// optional parameter can be skipped when the controller lacks it.
	/// </summary>
	internal class AnimHasParameter
	{
		internal bool IsPreselected { get; private set; }
		internal bool IsLocked { get; private set; }
		internal bool IsInvoked { get; private set; }
		internal bool IsSelected { get; private set; }
		internal bool HasCooldown { get; private set; }
		internal bool HasPwCooldown { get; private set; }
		internal bool HasMana { get; private set; }
		internal bool IsStunned { get; private set; }
		internal bool IsFrozen { get; private set; }
		internal bool IsRooted { get; private set; }
		internal bool IsShoved { get; private set; }
		internal bool IsBurning { get; private set; }
		internal bool IsHealing { get; private set; }
		internal bool DpsUp { get; private set; }
		internal bool Dragged { get; private set; }
		
		/// <summary>
		/// Each flag is true when some controller parameter has the matching hash. Until Start
		/// calls this, every flag is false, so the Is* properties read false and every guarded
		/// SetBool is skipped.
		/// </summary>
		internal void Set(Animator animator)
		{
			IsPreselected = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.IsPreselected) != null;
			IsLocked = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.IsLocked) != null;
			IsInvoked = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.IsInvoked) != null;
			IsSelected = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.IsSelected) != null;
			HasCooldown = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.HasCooldown) != null;
			HasPwCooldown = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.HasPwCooldown) != null;
			HasMana = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.HasMana) != null;
			IsStunned = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.IsStunned) != null;
			IsFrozen = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.IsFrozen) != null;
			IsRooted = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.IsRooted) != null;
			IsShoved = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.IsShoved) != null;
			IsBurning = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.IsBurning) != null;
			IsHealing = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.IsHealing) != null;
			DpsUp = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.DpsUp) != null;
			Dragged = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.Dragged) != null;
		}
	}
	internal AnimHasParameter animHasParams = new AnimHasParameter();
	
	/// <summary>
	/// The first fifteen hashes name bool parameters. The last four name states that Restore passes
	/// to Animator.Play.
	/// </summary>
	internal static class AnimHash
	{
		public static int IsLocked = Animator.StringToHash("isLocked");
		public static int IsPreselected = Animator.StringToHash("isPreselected");
		public static int IsInvoked = Animator.StringToHash("isInvoked");
		public static int IsSelected = Animator.StringToHash("isSelected");
		public static int HasCooldown = Animator.StringToHash("hasCooldown");
		public static int HasPwCooldown = Animator.StringToHash("hasPwCooldown");
		public static int HasMana = Animator.StringToHash("hasMana");
		public static int IsFrozen = Animator.StringToHash("isFrozen");
		public static int IsStunned = Animator.StringToHash("isStunned");
		public static int IsShoved = Animator.StringToHash("isShoved");
		public static int IsRooted = Animator.StringToHash("isRooted");
		public static int IsBurning = Animator.StringToHash("isBurning");
		public static int IsHealing = Animator.StringToHash("isHealing");
		public static int DpsUp = Animator.StringToHash("DpsUp");
		public static int Dragged = Animator.StringToHash("isDragged");
		public static int Locked = Animator.StringToHash("Locked");
		public static int Ready = Animator.StringToHash("ready");
		public static int Invoked = Animator.StringToHash("invoked");
		public static int Countdown = Animator.StringToHash("countdown");
	}

	/// <summary>
	/// Seconds that state.invoked is set to on deployment. Reset counts the value down each tick,
	/// and while it is above zero the invoked animation stays on and the unit-vanished check in
	/// FixedUpdate is suppressed.
	/// </summary>
	private const float IS_INVOKED_TIME = 3.0f;
	
	public Common.UnitType UnitType;
	public UI2DSprite icon;
	public UISprite tierUnlockGrayOut;
	private BoxCollider grayCollider;
	public UILabel countdown;
	public UILabel tierTimer;
	public Localize[] readyTexts;
	public UISprite damage;
	/// <summary>
	/// Tier index passed to TierComponent.GetTierTimeLeft for the unlock timer. IsTierActive uses
	/// UnitType instead.
	/// </summary>
	public int tier;
	public bool isEnemy;
	public bool createsCollider;
	/// <summary>
	/// Unless tutorialLocked is set, the collider is enabled only when both the tier time left and
	/// the cooldown are at most this many seconds. With 5, a cooldown of 7.2 disables the button
	/// and 4.9 enables it.
	/// </summary>
	public float preSelectTime = 5;
	public UISprite powerupCooldown;
	public UISprite powerupCooldownBg;
	public UISprite powerupCooldownBgGradient;
	private HealthBar healthBar;
	private ShieldBar shieldBar;
	internal Animator animator;
	[HideInInspector]
	public DragDropUnit dragDrop;
	private BoxCollider boxCollider;
	/// <summary>
	/// Mirrors the collider state. It starts true, so the gray-out collider is touched only after
	/// the first change.
	/// </summary>
	private bool colliderEnabled = true;
	/// <summary>
	/// Set when the button is clicked while its tier is locked or on cooldown. FixedUpdate opens
	/// lane selection once both clear, and drops the flag if another button becomes selected.
	/// </summary>
	private bool preselected;

	private static Hud_HeroDeploy selected;
	/// <summary>
	/// Snapshot that UpdateUnitState refreshes each tick. Reset zeroes only some fields, so rooted,
	/// dpsUp, hp_regen, maxShield and the powerup fields keep their last values while no unit
	/// exists. stunMax is written only by setStunEffect.
	/// </summary>
	private class UnitState
	{
		public bool active;
		public float invoked;

		public bool rooted;
		public float health;
		public float maxHealth;
		public float maxShield;
		public float shield;
		public float stunCooldown;
		public float stunMax;
		public float hp_regen;
		public bool dpsUp;

		public float totalPowerupCooldown;
		public float powerupCooldown;

		/// <summary>
		/// Counts invoked down by the frame time unless the static pause flag is set. The value may
		/// go negative, and callers only test it against zero.
		/// </summary>
		public void Reset(bool gamePaused)
		{
			this.active = false;
			this.invoked -= gamePaused == false ? Time.deltaTime : 0;
			this.health = 0;
			this.maxHealth = 0;
			this.shield = 0;
			this.stunCooldown = 0;
		}
		/// <summary>
		/// Also zeroes invoked, which ends any window left over from a deployment.
		/// </summary>
		internal void HardReset()
		{
			Reset(true);
			this.invoked = 0;
		}
	}

	private UnitState state;
	/// <summary>
	/// Health seen on the previous tick. It is used for the damage flash and to detect that the
	/// unit has vanished.
	/// </summary>
	private float lastHealth;

	/// <summary>
	/// These read false when the controller lacks the parameter or when Start has not yet filled
	/// animHasParams.
	/// </summary>
	public bool IsFrozen { get { return this.animHasParams.IsFrozen && this.animator.GetBool(AnimHash.IsFrozen); } }	
	public bool IsStunned { get { return this.animHasParams.IsStunned && this.animator.GetBool(AnimHash.IsStunned); } }
	public bool IsShoved { get { return this.animHasParams.IsShoved && this.animator.GetBool(AnimHash.IsShoved); } }
	public bool IsInvoked { get { return this.animHasParams.IsInvoked && this.animator.GetBool(AnimHash.IsInvoked); } }
	public bool IsRooted { get { return this.animHasParams.IsRooted && this.animator.GetBool(AnimHash.IsRooted); } }
	
	public bool IsActive()
	{
		return state.active;
	}
	public float StunMax()
	{
		return state.stunMax;
	}
	public float StunCooldown()
	{
		return state.stunCooldown;
	}
	
	/// <summary>
	/// None when no button is selected.
	/// </summary>
	public static Common.UnitType UnitSelected { get { return selected != null ? selected.UnitType : Common.UnitType.None; } }

	private void Awake()
	{
		animator = GetComponent<Animator>();

		if(createsCollider)
		{
			// NGUI adds a BoxCollider sized to the widget. Without createsCollider, boxCollider
			// stays null and ColliderEnabled toggles only the gray-out collider.
			NGUITools.AddWidgetCollider(gameObject);
			boxCollider = GetComponent<BoxCollider>();
		}

		// The true argument includes inactive children, so disabled effects also get the unit
		// type.
		var effects = gameObject.GetComponentsInChildren<UtilsAnimateTierColor>(true);
		foreach(var effect in effects)
		{
			effect.unitType = UnitType;
		}

		// The hierarchy must contain a child named HealthBar that has a ShieldBar child. Otherwise
		// GetComponent is called on null and Awake throws.
		healthBar = transform.FindChild("HealthBar").GetComponent<HealthBar>();
		shieldBar = healthBar.transform.FindChild("ShieldBar").GetComponent<ShieldBar>();

		Common.PlayerTeam playerTeam = GameManager.Instance.GetPlayerTeam();
		healthBar.Initialize(playerTeam, 1.0f);
		shieldBar.Initialize(playerTeam, 1.0f);

		// FixedUpdate returns early while state is null. OnEnable calls FixedUpdate after Awake,
		// so state exists by then.
		state = new UnitState();

		// Every listener added here has a matching removal in OnDestroy. Add new ones to both
		// places.
		Messenger<int>.AddListener(MessengerEventsEnum.LANE_CLICK, OnLaneClick);

		Messenger<Common.Parameters>.AddListener(MessengerEventsEnum.UNSELECT_HERO, UnselectHero);

		Messenger<Common.Parameters>.AddListener(MessengerEventsEnum.TUTORIAL_LOCK_HUD_DEPLOY, LockFromTutorial);

		Messenger<Common.Parameters>.AddListener(MessengerEventsEnum.TUTORIAL_FORCE_UNIT_SELECT, TutorialForceSelect);
		
		Messenger<Common.Parameters>.AddListener(MessengerEventsEnum.PAUSE_GAME, OnPauseGame);
		Messenger<Common.Parameters>.AddListener(MessengerEventsEnum.RESUME_GAME,OnResumeGame);
		
		Messenger.AddListener(MessengerEventsEnum.TUTORIAL_TIME_PAUSED, OnTimeStop);
		Messenger.AddListener(MessengerEventsEnum.TUTORIAL_TIME_RESUMED, OnTimeResume);
	}
	/// <summary>
	/// Shared by all instances. It only stops the invoked countdown in UnitState.Reset.
	/// </summary>
	private static bool gamePaused;

	/// <summary>
	/// Unity stops calling FixedUpdate while the time scale is zero. This coroutine runs once per
	/// rendered frame instead, so the button keeps updating during tutorial time stops.
	/// </summary>
	IEnumerator FakeFixedUpdate()
	{
		while(true)
		{
			this.FixedUpdate();
			yield return null;
		}
	}

	private Coroutine fakeFixedUpdate;
	/// <summary>
	/// Stops the per-frame loop once real fixed updates resume, so FixedUpdate is not driven twice
	/// per step.
	/// </summary>
	private void OnTimeResume()
	{
		if(fakeFixedUpdate != null)
		{
			StopCoroutine(fakeFixedUpdate);
			fakeFixedUpdate = null;
		}
	}	
	/// <summary>
	/// StartCoroutine needs an active and enabled behaviour, so inactive buttons skip the loop.
	/// </summary>
	private void OnTimeStop()
	{
		if(isActiveAndEnabled)
		{
			fakeFixedUpdate = StartCoroutine(FakeFixedUpdate());
		}
	}

	/// <summary>
	/// While true, FixedUpdate stops recomputing ColliderEnabled, so the collider state set by the
	/// tutorial stays in place.
	/// </summary>
	bool tutorialLocked;

	/// <summary>
	/// Acts only on the button whose UnitType matches the "unitType" parameter; a missing key
	/// parses as -1. Select changes nothing when the unit is not on the field. The lock changes
	/// only when the "lock" key is present.
	/// </summary>
	private void TutorialForceSelect(Parameters parameters)
	{
		if(UnitType == (UnitType)parameters.ParseInt ("unitType", -1))
		{
			Select ();

			if(parameters.Contains("lock"))
			{
				tutorialLocked = parameters.ParseBool("lock", true);
				if(tutorialLocked)
				{
					ColliderEnabled = true;
				}
			}
		}
	}

	/// <summary>
	/// A missing "lock" key counts as true. Unlocking leaves the collider as it is until the next
	/// FixedUpdate recomputes it.
	/// </summary>
	private void LockFromTutorial(Parameters parameters)
	{
		if(UnitType == (UnitType)parameters.ParseInt ("unitType", -1))
		{
			tutorialLocked = parameters.ParseBool("lock", true);
			if(tutorialLocked)
			{
				ColliderEnabled = true;
			}
		}
	}

	/// <summary>
	/// If this button held the selection, the selection passes to another registered instance of
	/// the same UnitType, or to null if there is none.
	/// </summary>
	void OnDestroy()
	{
		Messenger<int>.RemoveListener(MessengerEventsEnum.LANE_CLICK, OnLaneClick);
		Messenger<Common.Parameters>.RemoveListener(MessengerEventsEnum.UNSELECT_HERO, UnselectHero);
		Messenger<Common.Parameters>.RemoveListener(MessengerEventsEnum.TUTORIAL_LOCK_HUD_DEPLOY, LockFromTutorial);
		Messenger<Common.Parameters>.RemoveListener(MessengerEventsEnum.TUTORIAL_FORCE_UNIT_SELECT, TutorialForceSelect);
		
		Messenger<Common.Parameters>.RemoveListener(MessengerEventsEnum.PAUSE_GAME, OnPauseGame);
		Messenger<Common.Parameters>.RemoveListener(MessengerEventsEnum.RESUME_GAME, OnResumeGame);
		
		Messenger.RemoveListener(MessengerEventsEnum.TUTORIAL_TIME_PAUSED, OnTimeStop);
		Messenger.RemoveListener(MessengerEventsEnum.TUTORIAL_TIME_RESUMED, OnTimeResume);
		
		all.Remove(this);
		if(selected == this)
		{
			selected = all.FirstOrDefault(u => u.UnitType == this.UnitType);
		}
	}

	/// <summary>
	/// Polls once per frame until the deployed unit exists. The camera then selects it only if this
	/// button is still the selected one, because the player may have picked another button in
	/// between.
	/// </summary>
	IEnumerator SelectWhenReady(bool follow)
	{
		Common.GameObject unit = FindUnit();
		while(unit == null)
		{
			yield return null;
			unit = FindUnit();
		}
		
		if(Hud_HeroDeploy.selected == this)
		{
			var unityObject = CoreGame.GameUtils.FindUnityGameObject(unit.gameObjectId);
			VisualManager.Instance.SelectUnit(unityObject, follow);
		}
	}
	
	/// <summary>
	/// Every instance receives each lane click. Only a button of the selected UnitType whose tier
	/// is active, whose cooldown has ended and whose unit is absent deploys.
	/// </summary>
	private void OnLaneClick(int laneId)
	{
		if(selected != null && selected.UnitType == this.UnitType && this.IsTierActive
		   && this.CooldownTime <= 0 && this.FindUnit() == null)
		{
			GameManager.Instance.DeployUnit(this.UnitType, laneId);

			VisualManager.Instance.laneSelectionController.SelectLane(laneId, true);

			// Opens the invoked window before the unit exists, so the unit-vanished check in
			// FixedUpdate does not deselect the button at once.
			this.UnitDeployed();

			StartCoroutine(SelectWhenReady(false));
		}
	}

	/// <summary>
	/// Enemy buttons look up the enemy's unit and player buttons look up the player's.
	/// </summary>
	private Common.GameObject FindUnit() { return isEnemy ? GameManager.Instance.FindEnemyGameObject(this.UnitType) : GameManager.Instance.FindGameObject(this.UnitType); }
	
	public void OnClick() { ActivateUnit(true); }
	/// <summary>
	/// There are three cases. If the unit is alive, the click selects it, or, when it is already
	/// selected and the global is "1", deselects it. If the unit is absent and this button is
	/// selected, the same toggle applies and preselection is dropped. Otherwise this button takes
	/// the selection and either shows lanes or preselects.
	/// </summary>
	public void ActivateUnit(bool showHighlights = false)
	{
		if(GameManager.Instance)
		{
			GameManager.Instance.ClosePopups();
		}
	
		var unit = this.FindUnit();
		if(unit != null)
		{
			if(selected == this)
			{
				if(Content.Globals.GetString("HERO_UNSELECT_ON_CLICK_SELECTED", string.Empty) == "1")
				{
					Unselect();
				}
			}
			else
			{
				Select(unit);
			}
		}
		else if(selected == this)
		{
			if(Content.Globals.GetString("HERO_UNSELECT_ON_CLICK_SELECTED", string.Empty) == "1")
			{
				Unselect();
			}
			this.preselected = false;
		}
		else
		{
			// Clears the previous selection and hides the lanes before this button takes over.
			Unselect();
			selected = this;
			
			// A ready button shows lanes at once. Otherwise the preselected flag makes FixedUpdate
			// show them when the tier and cooldown allow.
			if(this.IsTierActive && this.CooldownTime <= 0)
			{
				VisualManager.Instance.laneSelectionController.Show(showHighlights);
			}
			else
			{
				this.preselected = true;
			}
		}
	}
	
	private void Select()
	{
		this.Select(this.FindUnit());
	}

	/// <summary>
	/// A null unit leaves the selection unchanged.
	/// </summary>
	private void Select(Common.GameObject unit)
	{
		if(unit != null)
		{
			var unityObject = CoreGame.GameUtils.FindUnityGameObject(unit.gameObjectId);
			VisualManager.Instance.SelectUnit(unityObject, true);
			VisualManager.Instance.laneSelectionController.Hide();
			
			selected = this;
		}
	}

	/// <summary>
	/// Static, so it clears the global selection whichever instance calls it.
	/// </summary>
	internal static void Unselect()
	{
		selected = null;
		VisualManager.Instance.laneSelectionController.Hide();
		VisualManager.Instance.camc.EndFollow(false);
		
		if (HintViewer.Current)
		{
			HintViewer.Current.Deactivate();
		}
	}

	private void UnselectHero(Common.Parameters parameters)
	{
		if(selected == this)
		{
			Unselect();
		}
	}

	/// <summary>
	/// animHasParams must be filled before the guarded SetBool calls below and in FixedUpdate can
	/// take effect.
	/// </summary>
	private void Start()
	{
		this.animHasParams.Set(this.animator);

		this.SetIcon();

		all.Add(this);

		// Outside tutorials, a global set to "1" auto-selects the Unit1 button.
		if(!EGameModeUtils.IsTutorial(GameManager.NextGameMode))
		{
			if(Content.Globals.GetString("AUTO_SELECT_FIRST_UNIT", string.Empty) == "1")
			{
				if(this.UnitType == UnitType.Unit1)
				{
					this.OnClick ();
				}
			}
		}

		var dragDropUnit = GetComponent<DragDropUnit>();
		// Components marked isCopy skip this reset. Other buttons start with isLocked true and
		// every other optional bool false.
		if(!dragDropUnit || !dragDropUnit.isCopy)
		{	
			if(animHasParams.IsPreselected)
			{ 
				animator.SetBool(AnimHash.IsPreselected, false);
			}
			if(animHasParams.IsLocked)
			{ 
				animator.SetBool(AnimHash.IsLocked, true);
			}
			if(animHasParams.IsFrozen)
			{ 
				animator.SetBool(AnimHash.IsFrozen, false);
			}
			if(animHasParams.IsInvoked)
			{ 
				animator.SetBool(AnimHash.IsInvoked, false);
			}
			if(animHasParams.IsStunned)
			{ 
				animator.SetBool(AnimHash.IsStunned, false);
			}
			if(animHasParams.IsSelected)
			{ 
				animator.SetBool(AnimHash.IsSelected, false);
			}
			if(animHasParams.IsRooted)
			{ 
				animator.SetBool(AnimHash.IsRooted, false);
			}
			if(animHasParams.IsHealing)
			{ 
				animator.SetBool(AnimHash.IsHealing, false);
			}
			if(animHasParams.IsBurning)
			{ 
				animator.SetBool(AnimHash.IsBurning, false);
			}
			if(animHasParams.DpsUp)
			{ 
				animator.SetBool(AnimHash.DpsUp, false);
			}
			if(animHasParams.HasCooldown)
			{ 
				animator.SetBool(AnimHash.HasCooldown, false);
			}
			if(animHasParams.HasPwCooldown)
			{ 
				animator.SetBool(AnimHash.HasPwCooldown, false);
			}
			if(animHasParams.HasMana)
			{ 
				animator.SetBool(AnimHash.HasMana, false);
			}
		}

		// If time is already stopped when the button starts, no pause message will arrive for it,
		// so the per-frame loop starts here.
		if(Time.timeScale <= 0)
		{
			OnTimeStop();
		}
	}
	
	/// <summary>
	/// The integer value of UnitType indexes the config's unit list. A type beyond the list gets no
	/// icon and has its collider disabled.
	/// </summary>
	private void SetIcon()
	{
		var unitTypeAsInt = (int)this.UnitType;
		var playerConfig = isEnemy ? GameManager.Instance.GetEnemyConfig() : GameManager.Instance.GetPlayerConfig();
		
		if(unitTypeAsInt < playerConfig.units.Count)
		{
			var unit = playerConfig.units[unitTypeAsInt];
			this.icon.sprite2D = unit.GetAvatarS(Lanes.Avatar.Button);

			var data = Content.Parser.unitsData.Where(u => u.Value.id == unit.name).FirstOrDefault();
			var textTerm = data.Value.deployText;
			if(string.IsNullOrEmpty(textTerm) == false)
			{
				foreach (var text in this.readyTexts.Where(t => t != null))
				{
					text.SetTerm (textTerm, null);
				}
			}
		}
		else
		{
			ColliderEnabled = false;
		}
	}

	/// <summary>
	/// Keeps the button collider and the gray-out collider opposite, so clicks land on one of them.
	/// The gray-out collider is looked up lazily. The setter does nothing when the value does not
	/// change.
	/// </summary>
	private bool ColliderEnabled
	{
		get { return colliderEnabled; }
		set
		{
			if(value != colliderEnabled)
			{
				colliderEnabled = value;
				if(boxCollider)
				{
					boxCollider.enabled = value;
				}
				if(!grayCollider && tierUnlockGrayOut)
				{
					grayCollider = tierUnlockGrayOut.GetComponent<BoxCollider>();
				}
				if(grayCollider)
				{
					grayCollider.enabled = !value;
				}
			}
		}
	}

	private void FixedUpdate()
	{
		GameManager gameManager = GameManager.Instance;
		if(gameManager == false || state == null) 
			return;
		
		// Fills state in place for this tick.
		UpdateUnitState(this.UnitType, state);

		if(state == null)
		{
			return;
		}

		var cooldownTime = this.CooldownTime;
		// True when the unit had health last tick but is missing now and the invoked window has
		// ended. For example, lastHealth 40, health reset to 0 and invoked -1.2 mean the unit has
		// left, so the selection is dropped.
		bool dragDropMove = lastHealth > 0 && state.health == 0 && state.invoked <= 0;
		if(dragDropMove && selected == this)
		{
			Unselect();
		}
		
		if(preselected && selected != this)
		{
			preselected = false;
		}
		
		if(gameManager.GetSimulation() != null && animator != null)
		{
			bool isTierActive = this.IsTierActive;

			// A preselected button turns into open lane selection once it becomes usable.
			if(isTierActive && cooldownTime <= 0
			   && selected == this && !VisualManager.Instance.laneSelectionController.Shown
			   && preselected)
			{
				preselected = false;
				VisualManager.Instance.laneSelectionController.Show(true);
			}
			
			if(animHasParams.IsPreselected)
			{ 
				animator.SetBool(AnimHash.IsPreselected, preselected);
			}
			if(animHasParams.IsLocked)
			{ 
				animator.SetBool(AnimHash.IsLocked, !isTierActive);
			}

			if(dragDrop)
			{
				// Dragging is allowed only when no unit is alive, the cooldown has ended and the
				// tier is active.
				dragDrop.enabled = !state.active && cooldownTime <= 0f && isTierActive;
			}

			if(shieldBar)
			{
				// Shown only for a partial shield. A shield of 0 or a full shield hides the bar,
				// while 30 of 50 shows it.
				shieldBar.gameObject.SetActive(state.shield > 0 && state.shield != state.maxShield);
			}

			var tierRemainingTime = this.TierRemainingTime();
			if (tierTimer)
			{
				if (!isTierActive)
				{
					// Negative time means the tier has no timer, so the label is blank. Otherwise
					// only the last five seconds are shown, as floor plus one: 3.4s shows "4",
					// 0.2s shows "1" and 5.0s shows nothing.
					if (tierRemainingTime.Ticks < 0)
					{
						tierTimer.text = string.Empty;
					}
					else
					{
						int remainingSeconds = (int)Mathf.Floor((float) tierRemainingTime.TotalSeconds);
						tierTimer.text = remainingSeconds < 5 ? (remainingSeconds + 1).ToString() : string.Empty;
					}

					if(tierUnlockGrayOut != null)
					{
						tierUnlockGrayOut.gameObject.SetActive(true);
						// The fill is the remaining time over 60 seconds, so 30s left gives 0.5.
						tierUnlockGrayOut.fillAmount = (float)tierRemainingTime.TotalSeconds / 60;
					}
				}
				else
				{
					if(tierUnlockGrayOut != null)
					{
						tierUnlockGrayOut.gameObject.SetActive(false);
					}
					tierTimer.text = string.Empty;
				}
				
			}

			if(animHasParams.IsInvoked)
			{ 
				// Stays on while the unit is alive or within the window after deployment.
				animator.SetBool(AnimHash.IsInvoked, state.active || state.invoked > 0);
			}

			// Without a unit, frozen and stunned are cleared, so the icons do not stay on after
			// the unit is gone.
			if(!state.active)
			{
				if(animHasParams.IsFrozen)
				{ 
					animator.SetBool(AnimHash.IsFrozen, false);
				}
				if(animHasParams.IsStunned)
				{ 
					animator.SetBool(AnimHash.IsStunned, false);
				}
			}

			if(animHasParams.IsSelected)
			{ 
				animator.SetBool(AnimHash.IsSelected, selected == this);
			}
			if(animHasParams.IsRooted)
			{ 
				animator.SetBool(AnimHash.IsRooted, state.active && state.rooted);
			}
			if(animHasParams.IsHealing)
			{ 
				animator.SetBool(AnimHash.IsHealing, state.active && state.hp_regen > 0);
			}
			if(animHasParams.IsBurning)
			{ 
				animator.SetBool(AnimHash.IsBurning, state.active && state.hp_regen < 0);
			}
			if(animHasParams.DpsUp)
			{ 
				animator.SetBool(AnimHash.DpsUp, state.active && state.dpsUp);
			}

			var playerMana = gameManager.GetPlayerMana();
			var powerupMana = gameManager.GetPowerupMana(UnitType);
			if(animHasParams.HasMana)
			{ 
				// Mana readiness is shown only while the unit is alive and the player's mana
				// covers the powerup's cost.
				animator.SetBool(AnimHash.HasMana, state.active && playerMana >= powerupMana);
			}
			
			if(animHasParams.HasCooldown)
			{ 
				animator.SetBool(AnimHash.HasCooldown, cooldownTime > 0);
			}
			
			if(countdown != null)
			{
				// Uses the same five-second rule as the tier timer. Text is written, and the
				// tutorial is told, only when the text changes, so the broadcast fires once per
				// shown second.
				var currentSeconds = (int)Mathf.Floor(cooldownTime);
				var text = currentSeconds < 5 ? (currentSeconds + 1).ToString() : string.Empty;
				if(countdown.text != text)
				{
					countdown.text = text;

					if(Tutorial.Running)
					{
						var param = new Common.Parameters();
						param.Add("second", text);
						Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.TUTORIAL_UNIT_COUNTDOWN, param);
					}
				}
			}

			if(cooldownTime > 0 && tierUnlockGrayOut != null)
			{
				// The fill is the cooldown over 24 seconds (12s gives 0.5). It overwrites the tier
				// fill set earlier in the same tick.
				tierUnlockGrayOut.fillAmount = cooldownTime / 24f;
			}

			if(animHasParams.HasPwCooldown)
			{ 
				animator.SetBool(AnimHash.HasPwCooldown, state.active && state.powerupCooldown > 0);
			}
			if(powerupCooldown)
			{
				// The fill is the remaining powerup cooldown over 24 seconds, so 6s gives 0.25. It
				// does not use totalPowerupCooldown.
				powerupCooldown.fillAmount = state.powerupCooldown / 24f;

				// A powerup is ready only with no cooldown left, a living unit and enough player
				// mana.
				var isPowerupReady = state.powerupCooldown <= 0.0f && state.active && playerMana >= powerupMana;
				if(powerupCooldownBg)
				{
					powerupCooldownBg.color = !isPowerupReady
						? ViewEffectsData.Instance.hudColorData.DeployButtonCooldownNotReady  
							: ViewEffectsData.Instance.hudColorData.DeployButtonCooldownReady;
				}
				if(powerupCooldownBgGradient)
				{
					powerupCooldownBgGradient.color = !isPowerupReady
						? ViewEffectsData.Instance.hudColorData.DeployButtonCooldownGradientNotReady  
							: ViewEffectsData.Instance.hudColorData.DeployButtonCooldownGradientReady;
				}
			}

			if(!tutorialLocked)
			{
				ColliderEnabled =  tierRemainingTime.TotalSeconds <= preSelectTime && cooldownTime <= preSelectTime;
			}
			
			if (state.active)
			{
				// Skipped while a TweenAlpha on this object is running. A loss of more than 0.1
				// health since the last tick sets the overlay to the fraction of health missing,
				// then fades it to zero over one second. For example, 150 of 200 health gives
				// 0.25.
				var tweenAlpha = GetComponent<TweenAlpha>();
				if(!tweenAlpha || tweenAlpha.enabled == false)
				{
					var delta = lastHealth - state.health;
					if(damage && delta > 0.1f)
					{
						var alpha = 1.0f - state.health / state.maxHealth;
						damage.alpha = alpha;
						TweenAlpha.Begin(damage.gameObject, 1.0f, 0.0f);
					}
				}

				float shield = state.shield;
				float health = state.health;
				float hpMax = state.maxHealth;
				// A positive maxShield that is not yet reached is used as the scale. Otherwise the
				// larger of max health and the current shield is used. So 20 of 50 shows 0.4,
				// while a shield of 30 with maxShield 0 and 200 max health shows 0.15.
				float shieldMax = state.maxShield > 0 && shield < state.maxShield ? state.maxShield : Mathf.Max(hpMax, shield);
				
				float healthValue = health / hpMax;
				float shieldValue = shield / shieldMax;

				if(healthBar)
				{
					healthBar.AdjustCurrentValue(healthValue);
					healthBar.AdjustDivisionBars(hpMax);
				}
				if(shieldBar)
				{
					// When shield and shieldMax are both 0, the division gives NaN, which is
					// replaced by 0.
					shieldBar.AdjustCurrentValue(!float.IsNaN(shieldValue) ? shieldValue : 0.0f);
					shieldBar.AdjustDivisionBars(shieldMax);
				}
			}

			// Updated only when a simulation and an animator exist, so the comparison made on the
			// next tick uses the last tick that ran in full.
			lastHealth = state.health;
		}
	}

	private float CooldownTime
	{
		get
		{
			GameManager gameManager = GameManager.Instance;
			return this.isEnemy== false ? gameManager.GetPlayerCooldown(this.UnitType) : gameManager.GetEnemyCooldown(this.UnitType);
		}
	}

	/// <summary>
	/// Always tested against the player's tier, for enemy buttons too.
	/// </summary>
	private bool IsTierActive
	{
		get
		{
			return Common.SummonerComponent.TierActive (GameManager.Instance.GetPlayerTier (), UnitType);
		}
	}
	/// <summary>
	/// Reads the time left for this.tier from the player's invoker, for enemy buttons too.
	/// </summary>
	private TimeSpan TierRemainingTime()
	{
		Common.GameObject summoner = GameManager.Instance.GetPlayerInvoker();
		Common.TierComponent tierComponent = summoner != null ? summoner.TierComponent : null;
		
		return tierComponent.GetTierTimeLeft(this.tier);
	}

	/// <summary>
	/// Restores every registered button, in registration order.
	/// </summary>
	public static void RestoreAll()
	{
		foreach(var unit in all)
		{
			unit.Restore();
		}
	}
	/// <summary>
	/// Clears stun visuals and the deployment window, drops the selection if this button holds it,
	/// and jumps the animator straight to a state. Controllers that define hasCooldown jump to the
	/// countdown state whatever the cooldown is. The closing FixedUpdate refreshes every visual in
	/// the same frame.
	/// </summary>
	public void Restore()
	{
		setStunEffect(string.Empty);
		state.HardReset();
		UnselectHero(null);

		if(this.IsTierActive)
		{
			if(animHasParams.HasCooldown)
			{
				animator.Play(AnimHash.Countdown);
			}
			else if(state.active)
			{
				animator.Play(AnimHash.Invoked);
			}
			else 
			{
				animator.Play(AnimHash.Ready);
			}
		}
		else
		{
			animator.Play(AnimHash.Locked);
		}

		FixedUpdate();
	}
	
	/// <summary>
	/// An empty or null effect clears both visuals and resets stunMax to 0. "freeze" shows frozen.
	/// Any other string shows stunned. In both of those cases, time becomes stunMax, which StunMax
	/// returns.
	/// </summary>
	internal void setStunEffect(string stunHUDEffect, float time = 0)
	{
		switch(stunHUDEffect)
		{
		case null:
		case "": 
			
			if(animHasParams.IsFrozen)
			{ 
				animator.SetBool(AnimHash.IsFrozen, false);
			}
			if(animHasParams.IsStunned)
			{ 
				animator.SetBool(AnimHash.IsStunned, false);
			}
			state.stunMax = 0;
			break;
			
		case "freeze":
			
			if(animHasParams.IsFrozen)
			{ 
				animator.SetBool(AnimHash.IsFrozen, true);
			}
			if(animHasParams.IsStunned)
			{ 
				animator.SetBool(AnimHash.IsStunned, false);
			}
			state.stunMax = time;
			break;
			
		default:
			
			if(animHasParams.IsStunned)
			{ 
				animator.SetBool(AnimHash.IsStunned, true);
			}
			if(animHasParams.IsFrozen)
			{ 
				animator.SetBool(AnimHash.IsFrozen, false);
			}
			state.stunMax = time;
			break;
		}
	}
	
	/// <summary>
	/// Any non-empty effect turns the shoved visual on, and empty or null turns it off. The time is
	/// not used.
	/// </summary>
	internal void setShoveEffect(string shoveHUDEffect, float time = 0)
	{
		switch(shoveHUDEffect)
		{
		case null:
		case "": 
			if(animHasParams.IsShoved)
			{ 
				animator.SetBool(AnimHash.IsShoved, false);
			}
			break;
			
		default:
			if(animHasParams.IsShoved)
			{ 
				animator.SetBool(AnimHash.IsShoved, true);
			}
			break;
		}
	}

	/// <summary>
	/// Reset runs first, so an absent unit leaves the fields zeroed and inactive. Otherwise the
	/// fields are copied from the live unit.
	/// </summary>
	private void UpdateUnitState(Common.UnitType unitType, UnitState state)
	{
		Common.GameObject invoker = this.isEnemy == false ? GameManager.Instance.FindGameObject(unitType) : GameManager.Instance.FindEnemyGameObject(unitType);

		state.Reset(gamePaused);

		if(invoker == null)
		{
			return;
		}

		state.active = true;
		state.health = invoker.health;
		
		#region States

			Messages.UnitStats unitStats = invoker.Stats;

			state.maxHealth = unitStats.hp;
			state.powerupCooldown = GameManager.GetPowerupCooldown(invoker);
			Messages.UnitPower power = invoker.PowerupComponent != null ? invoker.PowerupComponent.GetActivePowerup() : null;
			state.totalPowerupCooldown = power != null ? power.cooldown : 0;
			state.maxShield = unitStats.shield;
			Common.ShieldComponent shieldComponent = invoker.ShieldComponent;
			state.shield = shieldComponent == null ? 0 : shieldComponent.shield;
			state.stunCooldown = invoker.stunCooldown;
			{
				var oldStat = invoker.StatsComponent.Original;
				var newStat = invoker.Stats;
				// Counts as rooted when some modifier overrides movement speed with a factor of
				// -1.
				state.rooted = invoker.StatsComponent.Modifiers.Any(mod => mod.field == "mvt_speed" && Math.Abs(mod.factor-(-1))<Single.Epsilon && mod.flags.HasFlag(Common.StatModifierFlags.Override));
				// Damage is up when the combined physical and magic dps exceeds the original
				// stats.
				state.dpsUp = (newStat.dps+newStat.magic_dps) > (oldStat.dps+oldStat.magic_dps);
				// The change in regeneration from the original. For example, original 2 and
				// current -3 give -5, which FixedUpdate shows as burning; a positive value shows
				// as healing.
				state.hp_regen = newStat.hp_regen-oldStat.hp_regen;
			}

		#endregion
	}
	
	private void OnResumeGame(Common.Parameters obj)
	{		
		gamePaused = false;
	}
	
	private void OnPauseGame(Common.Parameters obj)
	{
		gamePaused = true;
	}

	private void UnitDeployed()
	{
		state.invoked = IS_INVOKED_TIME;
	}

	/// <summary>
	/// Returns the first registered button of the type, or null if there is none.
	/// </summary>
	internal static Hud_HeroDeploy Get(Common.UnitType UnitType)
	{
		return all.Find(o => o.UnitType == UnitType);
	}

	/// <summary>
	/// Refreshes the button as soon as it becomes enabled, without waiting for the next physics
	/// step.
	/// </summary>
	private void OnEnable()
	{
		this.FixedUpdate();
	}
}
