/*
 * Presents a contested control pickup. The game model drives it through view-interface callbacks
 * that step a state machine from Waiting to Charged, Deployed and Dead. OnViewStart binds the
 * model and its ControlBonus, announces the pickup icon and places the object at the model's lane
 * position. While waiting or charged, Update turns the bonus's control value into a 0..1 share,
 * flips it for the player's team, broadcasts it and slides a tint texture between red and blue
 * offsets. Deploy broadcasts activation and tracks the pickup for the player's team, and
 * destruction hides the object after timeToDestroy.
 */
using CoreGame;
using InGame.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ControlBonusView : MonoBehaviour, Common.ViewInterface
{
	private enum State
	{
		Waiting,
		Charged,
		Deployed,
		Dead
	}

	public float timeToDestroy;

	public GameObject barPrefab;

	[Header("Change colors"), Lanes.Comment("Need to have the AnimateRendererMaterial (even if you don't animate anything), as it instances the material to work with")]
	public AnimateRendererMaterial areaMaterial;

	public AnimationCurve controlCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

	public string controlTexture = "_TintTexture";

	public Vector2 blueControlsOffset = new Vector2(0f, -.5f);

	public Vector2 redControlsOffset = new Vector2(0f, .5f);

	private Common.GameObject model;

	private Common.ControlBonus bonus;

	private State state;

	private GameManager gameManager;

	private Common.Globals Globals
	{
		get
		{
			return gameManager.Globals;
		}
	}

	/// <summary>
	/// Latches true the first time the normalized control value leaves the neutral 0.5.
	/// </summary>
	private bool touched;

	public void OnViewStart(Common.ViewEventArgs args)
	{
		if (gameManager == null)
		{
			// Found lazily here. Update relies on both gameManager and bonus, so OnViewStart must
			// run before the first Update.
			gameManager = GameObject.FindObjectOfType<GameManager>();
		}
		this.model = args.target;
		this.bonus = this.model.BonusComponent as Common.ControlBonus;
		string icon = Icon;

		Messenger<string>.Broadcast(MessengerEventsEnum.PICKUP_CONTROL_START, icon);

		// The object sits at the model's lane position, lifted to the level's hint height.
		transform.position = GameUtils.GetPosition(this.Globals,this.model.posx, this.model.lane).WithY(LevelData.Instance.hintY);
		this.state = State.Waiting;
	}

	string Icon
	{
		get
		{
			// Reads the active powerup's "icon" parameter, or an empty string when it is absent.
			return Common.Parameter.ParseString(model.PowerupComponent.GetActivePowerup().parameters, "icon", string.Empty);
		}
	}

	private IEnumerator RemoveFromScene()
	{
		yield return new WaitForSeconds(this.timeToDestroy);
		// The object is deactivated rather than destroyed, after the configured delay.
		gameObject.SetActive(false);
		yield break;
	}

	public void OnViewDestroyed(Common.ViewEventArgs args)
	{
		this.state = State.Dead;
		StartCoroutine(RemoveFromScene());
	}

	public void OnViewBonusActivate(Common.ViewEventArgs args)
	{
		this.state = State.Charged;
	}

	public void OnViewDeploy(Common.ViewEventArgs args)
	{
		this.state = State.Deployed;

		// The boost duration is the powerup's "time" parameter, or 0 when it is absent.
		Messenger<BoostData>.Broadcast(MessengerEventsEnum.PICKUP_CONTROL_ACTIVATE, new BoostData() { icon = Icon, team = model.team, time = Common.Parameter.ParseFloat(model.PowerupComponent.GetActivePowerup().parameters, "time", 0.0f)});
		
		if(model.team == GameManager.Instance.GetPlayerTeam()){
			string trackType = "battle_event";
			Dictionary<string,string> param = new Dictionary<string,string>();

			param.Add("mode_id", GameManager.NextGameMode.ToString());
			param.Add("battle_id", GameManager.Instance.BattleId);
			param.Add("object_id",this.gameObject.name);
			TrackingClient.trackCustomEvent(trackType,param,null);

			GameManager.Instance.trackBattleEvent("collect", this.gameObject.name);
		}
	}

	public void OnViewCharge(Common.ViewEventArgs args)
	{
	}

	public void OnViewIdle(Common.ViewEventArgs args)
	{
	}

	public void OnViewDamaged(Common.ViewEventArgs args)
	{
	}

	public void OnViewAttack(Common.ViewEventArgs args)
	{
		GameObject gameObject = GameUtils.FindUnityGameObject(args.target.gameObjectId);
		// The optional "depth" parameter, truncated to an int and defaulting to 0, selects which
		// powerup entry supplies the hit effect.
		int num = (int) ((!args.parameters.ContainsKey("depth")) ? 0f : args.parameters["depth"]);
		string effect = Common.Parameter.ParseString(this.model.PowerupComponent.GetPowerup(args.powerType, num).parameters, "hitFx", string.Empty);
		CharacterEffects component = gameObject.GetComponent<CharacterEffects>();
		// The effect is added only to a live CharacterEffects and only when a hitFx name was
		// found.
		if (component && !component.isDestroyed && !string.IsNullOrEmpty(effect))
		{
			component.AddHitEffect(effect, args.powerId, false);
		}
	}

	public void OnViewWalk(Common.ViewEventArgs args)
	{
	}

	public void OnViewStunnedBegin(Common.ViewEventArgs args)
	{
	}

	public void OnViewStunnedEnd(Common.ViewEventArgs args)
	{
	}

	public void OnViewTeleport(Common.ViewEventArgs args)
	{
	}

	public void OnViewShovedBegin(Common.ViewEventArgs args)
	{
	}

	public void OnViewShovedEnd(Common.ViewEventArgs args)
	{
	}

	public void OnViewProjectileAborted(Common.ViewEventArgs args)
	{
	}

	public void OnViewProjectile(Common.ViewEventArgs args)
	{

	}

	public void OnViewAttackIdle(Common.ViewEventArgs args)
	{

	}

	public void OnViewRideEnd(Common.ViewEventArgs args)
	{

	}

	public void OnViewEvadeBegin(Common.ViewEventArgs args)
	{

	}

	public void OnViewEvadeEnd(Common.ViewEventArgs args)
	{

	}

	public void OnViewStatModifierEnd(Common.ViewEventArgs args)
	{

	}

	public void OnViewSpawnedFrom(Common.ViewEventArgs args)
	{

	}

	public void OnRemoved()
	{

	}

	void Update()
	{
		// A ControlTime of zero skips the update entirely, which avoids dividing by zero below.
		if (this.bonus.ControlTime != 0)
		{

			switch (this.state)
			{
			case State.Waiting:
			case State.Charged:
				{
					// This maps CurrentControl from -ControlTime..ControlTime onto 0..1. For
					// example, with ControlTime 10, values of -10, 0 and 10 give 0, 0.5 and 1.
					float value = (this.bonus.CurrentControl + this.bonus.ControlTime) / (2f * this.bonus.ControlTime);
					if (!touched) touched = value != 0.5f;

					// For a Blue player the value is inverted, so the broadcast share is always
					// from the local player's side.
					value = (gameManager.GetPlayerTeam() == Common.PlayerTeam.Red ? value : 1 - value);
					Messenger<float>.Broadcast(MessengerEventsEnum.PICKUP_CONTROL_UPDATE, value);

					if(areaMaterial && areaMaterial.Material)
					areaMaterial.Material.SetTextureOffset(controlTexture,Vector2.Lerp(redControlsOffset,blueControlsOffset,controlCurve.Evaluate(value)));
					break;
				}
			case State.Deployed:
				break;
			case State.Dead:
					break;
				}
		}
	}
}
