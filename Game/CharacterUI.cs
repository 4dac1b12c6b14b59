/*
 * Builds the health, shield and power bars that float over one character, and keeps them placed in
 * UI-camera space. SetModel records baseline health and shield values. It then creates a container
 * under the UI camera's parent and picks the bars to build from the model's type and team. Each
 * LateUpdate projects anchorPoint through the game camera, moves the container to the same
 * viewport spot, and shows each bar only when its values differ from the baselines. Off-screen or
 * dead models hide the container. Game end or destruction runs Cleanup, which destroys the bars
 * once.
 */
using Common;
using InGame.Utils;
using System;
using System.Linq;
using UnityEngine;
using GameObject = UnityEngine.GameObject;

public class CharacterUI : MonoBehaviour
{
	public Transform anchorPoint;
	/// <summary>
	/// Added once to the shield bar's local position when it is created, on top of its placement
	/// under the health bar.
	/// </summary>
	public Vector3 shieldBarOffset = new Vector3(0f, 8.5f, 0f);
	public Vector3 powerBarOffset = new Vector3(0f, -7.5f, 0f);
	private GameObject healthBarObj;
	private GameObject shieldBarObj;
	private GameObject powerBarObj;
	private GameObject baseObj;
	private GameObject retreatIcon;
	private Camera mGameCamera;
	private Camera mUICamera;
	private Common.GameObject model;
	private bool isInitialized;
	private float initialHealth;
	private float initialShield;
	private HintViewer hintViewer;
	/// <summary>
	/// Copied from ModelConnection in Awake and passed unchanged to PowerBar.Initialize.
	/// </summary>
	private int powerupChainNumber;
	private int powerupChainLast;
	private bool awoken;
	private MoveComponent moveComponent;

	private void Awake()
	{
		// InitializeBase can call Awake before Unity does when SetModel runs first. The flag stops
		// the messenger listeners from being added twice, because OnDestroy removes each of them
		// only once.
		if (!awoken)
		{
			Messenger<GameObject, string>.AddListener(MessengerEventsEnum.UNIT_CLICKED, OnUnitClicked);
			Messenger.AddListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinished);
			hintViewer = GetComponent<HintViewer>();
			mGameCamera = NGUITools.FindCameraForLayer(gameObject.layer);
			mUICamera = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("Ui menus"));
			ModelConnection component = GetComponent<ModelConnection>();
			if (component)
			{
				powerupChainNumber = component.powerupChainNumber;
				powerupChainLast = component.powerupChainLast;
			}
		}
		awoken = true;
	}

	public void SetModel(Common.GameObject model)
	{
		this.model = model;
		// Baseline health comes from the model's current health, but baseline shield comes from
		// its stats. LateUpdate compares against both to decide visibility.
		initialHealth = model.health;
		initialShield = model.Stats.shield;
		moveComponent = model.MoveComponent;
		InitializeCharacterUI();
	}

	private void InitializeRetreatIcon()
	{
	}

	private void InitializeCharacterUI()
	{
		isInitialized = true;
		InitializeBase();
		switch (model.type)
		{
		case GameObjectType.Invoker:
			// An enemy invoker in a clan boss battle gets only the empty container, so no bars
			// ever appear for it.
			if (!FightLauncher.IsClanBossBattle || model.team != GameManager.Instance.GetEnemyTeam())
			{
				InitializeHealthBar();
				InitializeShield();
				if (model.Stats.lifeTime > 0f)
				{
					InitializePowerup();
				}
				SetBarsSize();
			}
			break;
		case GameObjectType.Unit:
			InitializeHealthBar();
			InitializeShield();
			SetBarsSize();
			// Player-team units always try to get a power bar. Other units get one only when they
			// have a limited lifetime.
			if (model.team == GameManager.Instance.GetPlayerTeam())
			{
				InitializeRetreatIcon();
				InitializePowerup();
			}
			else if (model.Stats.lifeTime > 0f)
			{
				InitializePowerup();
			}
			break;
		// Default matches only types with no case label of their own, whatever its position in the
		// switch. These types use the "_small" prefabs and keep the prefab's own size, because
		// SetBarsSize is not called for them.
		default:
			InitializeHealthBar("_small");
			InitializeShield("_small");
			if (model.Stats.lifeTime > 0f)
			{
				InitializePowerup("_small");
			}
			break;
		case GameObjectType.Minion:
		case GameObjectType.Tower:
		case GameObjectType.Wall:
			InitializeHealthBar();
			InitializeShield();
			SetBarsSize();
			if (model.Stats.lifeTime > 0f)
			{
				InitializePowerup();
			}
			break;
		}
	}

	private void InitializeBase(string suffix = "")
	{
		if (!awoken)
		{
			Awake();
		}
		// The container lives under the UI camera's parent, not under the character, so LateUpdate
		// must move it by hand every frame.
		if (baseObj == null)
		{
			baseObj = UnityUtils.CreateEmptyChild(mUICamera.transform.parent.gameObject, "Bars_" + base.name);
		}
	}

	private void InitializeHealthBar(string suffix = "")
	{
		GameObject original;
		// The bar is instantiated only the first time. A later SetModel just re-initializes the
		// existing bar with the new model.
		if (healthBarObj == null)
		{
			original = (Resources.Load("Characters_UIs/HealthBar" + suffix) as GameObject);
			healthBarObj = NGUITools.AddChild(baseObj, original);
			healthBarObj.name = healthBarObj.name.Replace("(Clone)", string.Empty);
		}
		HealthBar component = healthBarObj.GetComponent<HealthBar>();
		// Without a HitUIManager, the bar gets a memory time of 0.
		component.memoryTimeSize = (HitUIManager.Instance != null) ? HitUIManager.Instance.criticalTime : 0f;
		component.Initialize(model, 1f);
	}

	private void InitializeShield(string suffix = "")
	{
		Common.ShieldComponent shieldComponent = model.ShieldComponent;
		if (shieldComponent != null)
		{
			if (shieldBarObj == null)
			{
				GameObject original = (Resources.Load("Characters_UIs/ShieldBar" + suffix) as GameObject);
				// The shield bar is a child of the health bar, so hiding the health bar also hides
				// the shield bar.
				shieldBarObj = NGUITools.AddChild(healthBarObj, original);
				shieldBarObj.name = "ShieldBar_" + base.name;
				shieldBarObj.transform.localPosition += shieldBarOffset;
				shieldBarObj.name = shieldBarObj.name.Replace("(Clone)", string.Empty);
			}
			ShieldBar component = shieldBarObj.GetComponent<ShieldBar>();
			// The shield bar's scale is the shield-to-health ratio. For example, 300 shield over
			// 1200 health gives 0.25.
			component.Initialize(model, initialShield / initialHealth);
		}
	}

	private void InitializePowerup(string suffix = "")
	{
		Common.PowerupComponent powerupComponent = model.PowerupComponent;
		if (powerupComponent != null)
		{
			if (powerBarObj == null)
			{
				GameObject original = (Resources.Load("Characters_UIs/PowerUpBar" + suffix) as GameObject);
				powerBarObj = NGUITools.AddChild(baseObj, original);
				powerBarObj.name = powerBarObj.name.Replace("(Clone)", string.Empty);
				powerBarObj.transform.localPosition += powerBarOffset;
			}
			PowerBar component = powerBarObj.GetComponent<PowerBar>();
			component.Initialize(model, powerupChainNumber, powerupChainLast);
		}
	}

	private void SetBarsSize()
	{
		float minHp = 800f;
		float maxHp = 2500f;
		float healthMinWidth = 64f;
		float healthMaxWidth = 128f;
		float healthMinHeight = 6f;
		float healthMaxHeight = 12f;
		float shieldMinWidth = 64f;
		float shieldMaxWidth = 128f;
		float shieldMinHeight = 4f;
		float shieldMaxHeight = 9f;
		float powerMinWidth = 64f;
		float powerMaxWidth = 128f;
		float powerMinHeight = 4f;
		float powerMaxHeight = 9f;
		// InverseLerp clamps t to 0..1. For example, hp 1650 gives t = 0.5: the health bar becomes
		// 96x9, and the shield and power bars become 96x6 (6.5 truncated by the int cast). Any hp
		// of 800 or less gives the minimum sizes, and 2500 or more gives the maximum.
		float t = Mathf.InverseLerp(minHp, maxHp, model.Stats.hp);
		UISprite component = healthBarObj.GetComponent<UISprite>();
		component.width = (int)Mathf.Min(Mathf.Lerp(healthMinWidth, healthMaxWidth, t), healthMaxWidth);
		component.height = (int)Mathf.Min(Mathf.Lerp(healthMinHeight, healthMaxHeight, t), healthMaxHeight);
		if (shieldBarObj)
		{
			component = shieldBarObj.GetComponent<UISprite>();
			component.width = (int)Mathf.Min(Mathf.Lerp(shieldMinWidth, shieldMaxWidth, t), shieldMaxWidth);
			component.height = (int)Mathf.Min(Mathf.Lerp(shieldMinHeight, shieldMaxHeight, t), shieldMaxHeight);
		}
		if (powerBarObj)
		{
			component = powerBarObj.GetComponent<UISprite>();
			component.width = (int)Mathf.Min(Mathf.Lerp(powerMinWidth, powerMaxWidth, t), powerMaxWidth);
			component.height = (int)Mathf.Min(Mathf.Lerp(powerMinHeight, powerMaxHeight, t), powerMaxHeight);
		}
	}

	private void OnDestroy()
	{
		Cleanup();
		Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinished);
		Messenger<GameObject, string>.RemoveListener(MessengerEventsEnum.UNIT_CLICKED, OnUnitClicked);
	}

	private void Cleanup()
	{
		// The flag makes Cleanup run only once, even though both OnGameFinished and OnDestroy call
		// it.
		if (isInitialized)
		{
			isInitialized = false;
			// Disabling the component stops LateUpdate, which would otherwise keep reading the
			// destroyed bars.
			base.enabled = false;
			RemoveBarsFromList();
			if (healthBarObj != null)
			{
				UnityEngine.Object.Destroy(healthBarObj);
				healthBarObj = null;
			}
			if (shieldBarObj != null)
			{
				UnityEngine.Object.Destroy(shieldBarObj);
				shieldBarObj = null;
			}
			if (powerBarObj != null)
			{
				UnityEngine.Object.Destroy(powerBarObj);
				powerBarObj = null;
			}
			if (retreatIcon != null)
			{
				UnityEngine.Object.Destroy(retreatIcon);
				retreatIcon = null;
			}
		}
	}

	private void LateUpdate()
	{
		Vector3 viewportPos = mGameCamera.WorldToViewportPoint(anchorPoint.position);
		// The point counts as on screen only when it is in front of the camera (z > 0) and
		// strictly inside the 0..1 viewport square.
		bool onScreen = viewportPos.z > 0f && viewportPos.x > 0f && viewportPos.x < 1f && viewportPos.y > 0f && viewportPos.y < 1f;
		if (onScreen && baseObj != null)
		{
			// The depth is set to the negated z of the UI camera. For a UI camera facing +z, this
			// puts the container on the z = 0 plane.
			viewportPos.z = 0f - mUICamera.transform.position.z;
			baseObj.transform.position = mUICamera.ViewportToWorldPoint(viewportPos);
		}
		// The retreat state is computed even when off screen, so the retreat icon and hint targets
		// stay current while the bars are hidden.
		bool retreating = model != null && model.health > 0f && moveComponent != null && moveComponent.Retreating;
		if (retreatIcon)
		{
			retreatIcon.SetActive(retreating);
		}
		if (hintViewer)
		{
			hintViewer.ShowTargets = !retreating;
		}
		if (onScreen && baseObj != null && model != null && model.health > 0f)
		{
			if (baseObj)
			{
				baseObj.SetActive(true);
			}
			Common.ShieldComponent shieldComponent = model.ShieldComponent;
			float shield = (shieldComponent != null) ? shieldComponent.shield : 0f;
			// A shield that is full and untouched stays hidden, as does an empty one. For example,
			// an initial shield of 200 shows only while the shield is between 0 and 200 exclusive,
			// or above 200.
			bool showShield = shield > 0f && shield != initialShield;
			Messages.UnitStats stats = model.Stats;
			// The health bar shows for any limited-lifetime model, for any change from the
			// baselines, or whenever the shield is shown, because the shield bar is its child.
			bool showHealth = stats.lifeTime > 0f || stats.hp != initialHealth || model.health != initialHealth || stats.shield != initialShield || shield < initialShield || showShield;
			bool showPower = powerBarObj != null && powerBarObj.GetComponent<PowerBar>().MustShow();
			if (healthBarObj != null)
			{
				healthBarObj.SetActive(showHealth);
			}
			if (shieldBarObj != null)
			{
				shieldBarObj.SetActive(showShield);
			}
			if (powerBarObj != null)
			{
				powerBarObj.SetActive(showPower);
			}
			// With nothing visible, the bars are taken off their lists the same way Hide does, but
			// the container stays active.
			if (!showHealth && !showPower)
			{
				RemoveBarsFromList();
			}
		}
		else
		{
			Hide();
		}
	}

	/// <summary>
	/// Deactivates only the container, so the bars survive and reappear when LateUpdate next finds
	/// the model on screen and alive.
	/// </summary>
	public void Hide()
	{
		RemoveBarsFromList();
		if (baseObj)
		{
			baseObj.SetActive(false);
		}
	}

	public void CheckCriticals()
	{
		if (healthBarObj && HitUIManager.Instance)
		{
			HealthBar component = healthBarObj.GetComponent<HealthBar>();
			// The health bar's remembered value lets HitUIManager judge a critical hit against the
			// health the bar still shows.
			if (component && HitUIManager.Instance.CheckCriticals(model, component.ValueMemory))
			{
				HitUIManager.Instance.SpawnCritical(anchorPoint);
			}
		}
	}

	internal void OnViewDamaged(Common.ViewEventArgs args)
	{
		// Damage numbers are skipped while the simulation fast-forwards.
		if (HitUIManager.Instance && !GameManager.Instance.GetSimulation().fastForwarding)
		{
			// A missing parameter dictionary or key counts as a delta of 0.
			float hpDelta = (args.parameters == null || !args.parameters.ContainsKey("hpDelta")) ? 0f : args.parameters["hpDelta"];
			float spDelta = (args.parameters == null || !args.parameters.ContainsKey("spDelta")) ? 0f : args.parameters["spDelta"];
			HitUIManager.Instance.AddDisplayHealthDelta(anchorPoint, hpDelta, spDelta);
		}
	}

	private void RemoveBarsFromList()
	{
		if (healthBarObj != null)
		{
			healthBarObj.GetComponent<HealthBar>().RemoveFromList();
		}
		if (shieldBarObj != null)
		{
			shieldBarObj.GetComponent<ShieldBar>().RemoveFromList();
		}
		if (powerBarObj != null)
		{
			powerBarObj.GetComponent<PowerBar>().RemoveFromList();
		}
	}

	public void OnUnitClicked(GameObject obj, string owner)
	{
	}

	private void OnGameFinished()
	{
		Cleanup();
	}

	/// <summary>
	/// Clears the power bar's value when the model's attack goes idle.
	/// </summary>
	internal void OnViewAttackIdle()
	{
		if (powerBarObj != null)
		{
			powerBarObj.GetComponent<PowerBar>().ResetValue();
		}
	}
}
