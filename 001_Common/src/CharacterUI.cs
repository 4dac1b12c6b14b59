using Common;
using InGame.Utils;
using System;
using System.Linq;
using UnityEngine;
using GameObject = UnityEngine.GameObject;

/// <summary>
/// Places health, shield and power bars for one fighter under a holder object beside the UI camera,
/// and keeps that holder over the fighter each frame.
/// </summary>
public class CharacterUI : MonoBehaviour
{
	public Transform anchorPoint;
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
	private int powerupChainNumber;
	private int powerupChainLast;
	private bool awoken;
	private MoveComponent moveComponent;

	private void Awake()
	{
		// Awake may run early through InitializeBase, so the guard stops the listeners from being
		// added twice.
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
		// Each fighter type picks its bar set. Types not listed get the "_small" prefabs and no
		// size scaling.
		switch (model.type)
		{
		case GameObjectType.Invoker:
			// In a clan boss battle the enemy invoker gets no bars at all.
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
		if (baseObj == null)
		{
			// The holder hangs under the UI camera's parent, not under the fighter, so it is moved
			// by hand in LateUpdate.
			baseObj = UnityUtils.CreateEmptyChild(mUICamera.transform.parent.gameObject, "Bars_" + base.name);
		}
	}

	private void InitializeHealthBar(string suffix = "")
	{
		GameObject original;
		if (healthBarObj == null)
		{
			original = (Resources.Load("Characters_UIs/HealthBar" + suffix) as GameObject);
			healthBarObj = NGUITools.AddChild(baseObj, original);
			healthBarObj.name = healthBarObj.name.Replace("(Clone)", string.Empty);
		}
		HealthBar component = healthBarObj.GetComponent<HealthBar>();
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
				// The shield bar is a child of the health bar, so it moves with it and goes away
				// when the health bar is destroyed. The health bar must exist first.
				shieldBarObj = NGUITools.AddChild(healthBarObj, original);
				shieldBarObj.name = "ShieldBar_" + base.name;
				shieldBarObj.transform.localPosition += shieldBarOffset;
				shieldBarObj.name = shieldBarObj.name.Replace("(Clone)", string.Empty);
			}
			ShieldBar component = shieldBarObj.GetComponent<ShieldBar>();
			// The shield bar is scaled by starting shield over starting health. A starting health
			// of zero makes this divide by zero.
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
		// Bar size follows max hp from 800 to 2500, clamped at both ends. For example, hp 1650
		// gives t = 0.5, so the health bar is 96 by 9.
		float num = 800f;
		float num2 = 2500f;
		float num3 = 64f;
		float num4 = 128f;
		float num5 = 6f;
		float num6 = 12f;
		float num7 = 64f;
		float num8 = 128f;
		float num9 = 4f;
		float num10 = 9f;
		float num11 = 64f;
		float num12 = 128f;
		float num13 = 4f;
		float num14 = 9f;
		float t = Mathf.InverseLerp(num, num2, model.Stats.hp);
		UISprite component = healthBarObj.GetComponent<UISprite>();
		component.width = (int)Mathf.Min(Mathf.Lerp(num3, num4, t), num4);
		component.height = (int)Mathf.Min(Mathf.Lerp(num5, num6, t), num6);
		if ((bool)shieldBarObj)
		{
			component = shieldBarObj.GetComponent<UISprite>();
			component.width = (int)Mathf.Min(Mathf.Lerp(num7, num8, t), num8);
			component.height = (int)Mathf.Min(Mathf.Lerp(num9, num10, t), num10);
		}
		if ((bool)powerBarObj)
		{
			component = powerBarObj.GetComponent<UISprite>();
			component.width = (int)Mathf.Min(Mathf.Lerp(num11, num12, t), num12);
			component.height = (int)Mathf.Min(Mathf.Lerp(num13, num14, t), num14);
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
		if (isInitialized)
		{
			isInitialized = false;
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
		// Viewport x and y must both lie strictly inside 0 to 1, and z must be positive, so a
		// fighter behind the camera or off screen hides its bars.
		Vector3 vector = mGameCamera.WorldToViewportPoint(anchorPoint.position);
		bool flag = vector.z > 0f && vector.x > 0f && vector.x < 1f && vector.y > 0f && vector.y < 1f;
		if (flag && baseObj != null)
		{
			// Setting z to minus the UI camera's z puts the holder at world z near zero when the
			// UI camera looks along +z.
			vector.z = 0f - mUICamera.transform.position.z;
			baseObj.transform.position = mUICamera.ViewportToWorldPoint(vector);
		}
		bool flag2 = model != null && model.health > 0f && moveComponent != null && moveComponent.Retreating;
		if ((bool)retreatIcon)
		{
			retreatIcon.SetActive(flag2);
		}
		if ((bool)hintViewer)
		{
			hintViewer.ShowTargets = !flag2;
		}
		if (flag && baseObj != null && model != null && model.health > 0f)
		{
			if ((bool)baseObj)
			{
				baseObj.SetActive(true);
			}
			Common.ShieldComponent shieldComponent = model.ShieldComponent;
			float num = (shieldComponent != null) ? shieldComponent.shield : 0f;
			// The shield bar shows only while some shield remains and the shield has changed from
			// its starting value.
			bool flag3 = num > 0f && num != initialShield;
			Messages.UnitStats stats = model.Stats;
			// The health bar stays hidden until something differs from the starting stats or the
			// fighter has a limited lifetime.
			bool flag4 = stats.lifeTime > 0f || stats.hp != initialHealth || model.health != initialHealth || stats.shield != initialShield || num < initialShield || flag3;
			bool flag5 = powerBarObj != null && powerBarObj.GetComponent<PowerBar>().MustShow();
			if (healthBarObj != null)
			{
				healthBarObj.SetActive(flag4);
			}
			if (shieldBarObj != null)
			{
				shieldBarObj.SetActive(flag3);
			}
			if (powerBarObj != null)
			{
				powerBarObj.SetActive(flag5);
			}
			// With no visible bars, the bars leave their shared lists, though the holder itself
			// stays active.
			if (!flag4 && !flag5)
			{
				RemoveBarsFromList();
			}
		}
		else
		{
			Hide();
		}
	}

	public void Hide()
	{
		RemoveBarsFromList();
		if ((bool)baseObj)
		{
			baseObj.SetActive(false);
		}
	}

	public void CheckCriticals()
	{
		if ((bool)healthBarObj && (bool)HitUIManager.Instance)
		{
			HealthBar component = healthBarObj.GetComponent<HealthBar>();
			if ((bool)component && HitUIManager.Instance.CheckCriticals(model, component.ValueMemory))
			{
				HitUIManager.Instance.SpawnCritical(anchorPoint);
			}
		}
	}

	internal void OnViewDamaged(Common.ViewEventArgs args)
	{
		if ((bool)HitUIManager.Instance && !GameManager.Instance.GetSimulation().fastForwarding)
		{
			// A missing "hpDelta" or "spDelta" key counts as zero.
			float num = (args.parameters == null || !args.parameters.ContainsKey("hpDelta")) ? 0f : args.parameters["hpDelta"];
			float num2 = (args.parameters == null || !args.parameters.ContainsKey("spDelta")) ? 0f : args.parameters["spDelta"];
			HitUIManager.Instance.AddDisplayHealthDelta(anchorPoint, num, num2);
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

	internal void OnViewAttackIdle()
	{
		if (powerBarObj != null)
		{
			powerBarObj.GetComponent<PowerBar>().ResetValue();
		}
	}
}
