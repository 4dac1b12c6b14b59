/*
 * Turns simulation events into on-screen kill-streak, player-death and enemy-titan messages, and
 * feeds kill points into score counters, either directly or through skull particles. Start hides
 * the messages and polls each frame until GameManager has a simulation, then subscribes
 * OnSimulationEvent unless the mode is ClanBoss. Destroying units advances a streak counter that
 * picks which message to show. The cooldown is set or extended by the shown message, and Update
 * resets the streak when it runs out. The static score helpers choose ScoreController instances by
 * side.
 */
using InGame.Utils;
using UnityEngine;
using System.Collections;
using System.Linq;
using Lanes;
using PlayerTeam = Common.PlayerTeam;
using EGameMode = Common.EGameMode;
using EGameModeUtils = Common.EGameModeUtils;
using UnityEngine_Object = UnityEngine.Object;
public class SimulationEventMsgManager : MonoBehaviour
{
	public KillMsg playerUnitKilledMessage;
	/// <summary>
	/// Indexed by the current streak, so entry 0 shows on the first kill; once the streak reaches
	/// the array length, multiKillMessage is used instead.
	/// </summary>
	public MessageSetup[] streakMessages;
	public MessageSetup multiKillMessage;
	public Transform defaultSkullAnchor;
	public Lanes.Avatar enemyTitanAvatarType = Lanes.Avatar.Circle;

	public bool breakStreakOnPlayerDeath;

	public GameObject enemyTitanMsg;
	public UI2DSprite enemyTitanSprite;

	[SerializeField, ReadOnly]
	private float cooldown;

	[System.Serializable]
	public class MessageSetup
	{
		public KillMsg obj;
		public CooldownBehavior cooldownBehavior;
		public float cooldown;
	}

	/// <summary>
	/// Set replaces the remaining cooldown with the message's value; Extend adds it. For example,
	/// 1.5 left plus an Extend of 2 gives 3.5.
	/// </summary>
	public enum CooldownBehavior
	{
		Set,
		Extend
	}

	int streak;
	/// <summary>
	/// Team of the last destroyed unit; replays use it to reset the streak when victims switch
	/// sides.
	/// </summary>
	PlayerTeam streakingTeam;

	IEnumerator Start()
	{
		foreach(var m in streakMessages.Where(m => m.obj))
			m.obj.gameObject.SetActive(false);
		if(enemyTitanMsg)
			enemyTitanMsg.SetActive(false);
		while(!GameManager.Instance || GameManager.Instance.GetSimulation() == null)
			yield return null;
		if(GameManager.NextGameMode != EGameMode.ClanBoss)
			GameManager.Instance.GetSimulation().OnEvent += OnSimulationEvent;
	}

	void OnSimulationEvent(object sender, Common.SimulationEvent e)
	{
		switch(e.type)
		{
			case "UnitDestroyed":
				if(e.target == null || EGameModeUtils.IsTutorial(GameManager.NextGameMode))
					break;
				var playerDied = false;
				if(e.target.team != PlayerTeam.None)
				{
					var isReplay = GameManager.NextGameMode == EGameMode.Replay || GameManager.NextGameMode == EGameMode.Spectator;
					// Replay and spectator modes have no single player side, so a kill against a
					// different team than last time restarts the streak.
					if(isReplay && streakingTeam != e.target.team && streakingTeam != PlayerTeam.None)
					{
						cooldown = 0;
						streak = 0;
					}
					var playerTeam = GameManager.Instance.GetPlayerTeam();
					var endKillPoints = Common.ScoreComponent.PointsForUnit(e.target, GameManager.Instance.GetSimulation());
					// True when the victim's team has no Invoker with health above zero left,
					// which suppresses streak messages and routes skulls to after-battle
					// particles.
					var lost = !GameManager.Instance.GetSimulation().GetObjects().Any(o => o.unitType == Common.UnitType.Invoker && o.team == e.target.team && o.health > 0);
					streakingTeam = e.target.team;
					// Do not activate streaks after the game has ended. This enables
					// client side effects which are undesired at best.
					// Issue discovered by a last minute playtest on the proto presentation (May 2014)
					if(Content.Globals.GetString("KILL_STREAK_MESSAGES") == "1" && !lost)
					{
						// Units of the other team, or of any team in replays, count toward the
						// streak; otherwise the player's own unit died.
						if(isReplay || e.target.team != playerTeam)
						{
							switch(e.target.type)
							{
								case Common.GameObjectType.Unit:
									if(playerUnitKilledMessage)
										playerUnitKilledMessage.gameObject.SetActive(false);
									// With three streak messages, streaks 0 to 2 show entries 0 to
									// 2 and streak 3 onward shows multiKillMessage.
									var active = ActivateStreakMessage(streak);
									if(active != null)
									{
										switch(active.cooldownBehavior)
										{
											case CooldownBehavior.Set:
												cooldown = active.cooldown;
												break;
											case CooldownBehavior.Extend:
												cooldown += active.cooldown;
												break;
										}
										if(active.obj)
											playerDied = active.obj.Setup(e, endKillPoints);
									}
									// The streak advances even when no message object is set up.
									++streak;
									break;
								// Tower kills always show the first streak message and leave both
								// streak and cooldown unchanged.
								case Common.GameObjectType.Tower:
									if(playerUnitKilledMessage)
										playerUnitKilledMessage.gameObject.SetActive(false);
									var towerKillMessage = ActivateStreakMessage(0);
									if(towerKillMessage != null && towerKillMessage.obj)
										playerDied = towerKillMessage.obj.Setup(e, endKillPoints);
									break;
							}
						}
						else
						{
							if(breakStreakOnPlayerDeath)
							{
								cooldown = 0;
								streak = 0;
							}
							// End scene animation (player killed)
							if(playerUnitKilledMessage)
							{
								foreach(var msg in streakMessages.Concat(multiKillMessage.AsSingleElement())
									.Where(msg => msg.obj))
									msg.obj.gameObject.SetActive(false);
								playerUnitKilledMessage.gameObject.SetActive(true);
								PlayTweens.ResetAndPlay(playerUnitKilledMessage.gameObject);
								playerDied = playerUnitKilledMessage.Setup(e, endKillPoints);
							}
						}
					}
					// Skulls are only awarded when the kill is worth points and the message's
					// Setup did not return true.
					if(endKillPoints > 0 && !playerDied && Content.Globals.GetString("SKULLS_FROM_UNITS") != "1")
						if(defaultSkullAnchor)
						{
							// Picks a particle whose enemy flag is set only when the victim is on
							// the player's team, and whose after-battle flag matches whether the
							// battle is lost or finished.
							var particle = MinionDeployParticle.Instances.FirstOrDefault(m => m.enemy ^ (e.target.team != playerTeam) && m.displayAfterBattleEnd == (lost || GameManager.Instance.GetSimulation().Finished()));
							if(particle)
							{
								StopScoreRefresh(e, playerTeam);
								if(lost)
									InitAfterBattleScores(e, playerTeam, -1);
								// Each particle that arrives adds one point; when the particles
								// finish, refreshing resumes.
								particle.DeployParticle(defaultSkullAnchor.position, endKillPoints, () => { UpdateScore(e, playerTeam, 1); }, () => { StartScoreRefresh(e, playerTeam); });
							}
						}
						else
							UpdateScore(e, playerTeam, endKillPoints, true);
				}
				break;
			case "UnitSpawned":
				if(e.serverCommand.buttonId == Common.GameButton.SpawnUnit && e.serverCommand.key == 3 && e.serverCommand.playerId != GameManager.Instance.GetPlayerConfig().connection.id && Content.Globals.GetString("SHOW_ENEMY_TITAN_WARNING") == "1")
				{
					enemyTitanMsg.SetActive(true);
					if(enemyTitanSprite)
					{
						var unitName = GameManager.Instance.GetEnemyConfig().units[3].name;
						enemyTitanSprite.sprite2D = UnitExtensions.GetUnitAvatar(unitName, enemyTitanAvatarType);
					}
					PlayTweens.ResetAndPlay(enemyTitanMsg);
				}
				break;
		}
	}

	public static void StopScoreRefresh(Common.SimulationEvent e, PlayerTeam playerTeam)
	{
		// The comparison is evaluated before the XOR, so killing an enemy unit selects the
		// non-Opponent counters and losing a player unit selects the Opponent ones.
		foreach(var c in ScoreController.Instances.Where(c => c && c.gameObject.activeInHierarchy && c.side == ScoreController.Side.Opponent ^ e.target.team != playerTeam))
			c.StopRefresh();
	}

	public static void StartScoreRefresh(Common.SimulationEvent e, PlayerTeam playerTeam)
	{
		foreach(var c in ScoreController.Instances.Where(c => c && c.gameObject.activeInHierarchy && c.side == ScoreController.Side.Opponent ^ e.target.team != playerTeam))
			c.StartRefresh();
	}

	public static void InitAfterBattleScores(Common.SimulationEvent e, PlayerTeam playerTeam, int increase)
	{
		// Visibility is not checked here. Each after-battle counter is refreshed only the first
		// time, then adjusted by the increase.
		foreach(var c in ScoreController.Instances.Where(c => c && c.afterBattle && c.side == ScoreController.Side.Opponent ^ e.target.team != playerTeam))
		{
			if(!c.afterBattleInited)
			{
				c.Refresh();
				c.afterBattleInited = true;
			}
			c.IncreaseScore(increase);
		}
	}

	public static void UpdateScore(Common.SimulationEvent e, PlayerTeam playerTeam, int increase, bool simulateParticleEnd = false)
	{
		foreach(var c in ScoreController.Instances.Where(c => c && c.gameObject.activeInHierarchy && c.side == ScoreController.Side.Opponent ^ e.target.team != playerTeam))
		{
			c.IncreaseScore(increase);
			// Scores don't update if we skip the end
			if(simulateParticleEnd)
			{
				var receiver = c.GetComponent<ParticleReceiver>();
				if(receiver)
					receiver.OnParticleReceived();
			}
		}
	}

	MessageSetup ActivateStreakMessage(int streak)
	{
		// Only this entry is shown and all others with an object are hidden; if it has no object,
		// nothing is toggled.
		var active = streak < streakMessages.Length ? streakMessages[streak] : multiKillMessage;
		if(active.obj)
			foreach(var msg in streakMessages.Concat(multiKillMessage.AsSingleElement()).Where(msg => msg.obj))
				if(msg == active)
				{
					msg.obj.gameObject.SetActive(true);
					PlayTweens.ResetAndPlay(msg.obj.gameObject);
				}
				else
					msg.obj.gameObject.SetActive(false);
		return active;
	}

	void Update()
	{
		// The streak only resets when a positive cooldown reaches zero; a cooldown of zero leaves
		// the streak running indefinitely.
		if(cooldown > 0 && (cooldown -= Time.deltaTime) <= 0)
		{
			cooldown = 0;
			streak = 0;
		}
	}
}
