/*
 * Renders one battle log row. It finds the team containing the given uid, puts it on the left and
 * the opponent on the right, and shows stars, totem and surrender markers, elapsed time, result,
 * game mode and optional friend and replay buttons. The outcome is reduced to -1, 0 or +1, which
 * the panel reads through battleResult.
 */
using Common;
using InGame.Utils;
using Lanes;
using ServiceMessages;
using UnityEngine;
using GameObject = UnityEngine.GameObject;

public class SlotBattleLog : MonoBehaviour
{
	public UILabel points_left;
	public UILabel points_right;
	public GameObject my_totem;
	public GameObject enemy_totem;
	public GameObject player_surrender;
	public GameObject enemy_surrender;
	public GameObject container_player_left;
	public GameObject container_player_right;
	public GameObject base_victory;
	public GameObject base_defeat;
	public GameObject base_draw;
	public UILabel date;
	public UILabel label_result;
	public UILabel gameMode;
	public GameObject addFriend;

	public GameObject replayButton;

	private string uid;
	private BattleLog battle;
	private bool detailed;
	private int battle_result;
	private int battle_global_result;
	private string textResult;

	public void Initialize(BattleLog battle, string uid, bool detailed = false)
	{
		this.uid = uid;
		this.battle = battle;
		this.detailed = detailed;

		// If the uid is in no team, checkMyTeam returns 0. The enemy is team 1 when mine is 0, and
		// team 0 for any other index.
		int myTeamId = checkMyTeam(uid);
		int enemyTeamId = (myTeamId == 0) ? 1 : 0;

		//points
		container_player_left.GetComponent<BattleLogContainerPlayer>().Initialize(battle.teams[myTeamId], detailed);
		container_player_right.GetComponent<BattleLogContainerPlayer>().Initialize(battle.teams[enemyTeamId], detailed);

		int my_stars = battle.teams[myTeamId].stars;
		int enemy_stars = battle.teams[enemyTeamId].stars;

		points_left.text = my_stars.ToString();
		points_right.text = enemy_stars.ToString();

		// victory or defeat
		battle_global_result = 0;
		// The global result is zeroed just above, and the star difference feeds calculateResult.
		// With 3 stars against 1, pointsDiff is 2, a normal victory unless a totem fell or a side
		// retreated.
		battle_result = my_stars - enemy_stars;
		calculateResult(battle.teams[myTeamId].invokerDestroyed, battle.teams[enemyTeamId].invokerDestroyed, battle_result, 
		                battle.teams[myTeamId].hasRetreated, battle.teams[enemyTeamId].hasRetreated);

		//totems
		my_totem.SetActive(battle.teams[enemyTeamId].invokerDestroyed);
		// Together with the line above, each totem marker shows the opposing team's destroyed
		// invoker.
		enemy_totem.SetActive(battle.teams[myTeamId].invokerDestroyed);

		//surrender
		player_surrender.SetActive(battle.teams[myTeamId].hasRetreated);
		enemy_surrender.SetActive(battle.teams[enemyTeamId].hasRetreated);

		//date
		date.text = DateTimeTools.previewCountDown(CurrentServerTime.Instance.now() - battle.finished);

		//label result
		label_result.text = InGame.Utils.LocUtils.Localize(textResult);

		// The friend request targets the enemy team's first player, so that team needs at least
		// one player.
		if (addFriend)
			addFriend.GetComponent<AddFriend>().SetFriend(battle.teams[enemyTeamId].players[0].uid, "battleLog");
		// The replay button needs the REPLAY_BUTTON_ENABLED global above zero and a replay id that
		// is neither empty nor the text "null".
		if(replayButton)
			replayButton.SetActive(Content.Globals.GetInt("REPLAY_BUTTON_ENABLED") > 0 && !string.IsNullOrEmpty(battle.replay_id) && battle.replay_id != "null");
		if(gameMode)
			gameMode.text = GameModeText(battle.gameMode);
	}

	/// <summary>
	/// Modes without a case leave the key as string.Empty.
	/// </summary>
	public static string GameModeText(EGameMode eGameMode)
	{
		var str = string.Empty;
		switch (eGameMode)
		{
		case EGameMode.Ranked:
			str = "TID_RANK_PVP";
			break;
		case EGameMode.Challenge:
			str = "TID_CHALLENGE";
			break;
		case EGameMode.Tournament:
			str = "TID_TOURNAMENTS";
			break;
		case EGameMode.Campaign:
			str = "TID_SINGLEPLAYER";
			break;
		case EGameMode.ArenaTraining:
			str = "TID_GEN_ARENAS_PRACTICE";
			break;
		case EGameMode.Casual:
			str = "TID_CASUAL";
			break;
		}

		return LocUtils.Localize(str);
	}

	void OnClick()
	{
		if (!detailed)
		{
			Messenger<BattleLog>.Broadcast(MessengerEventsEnum.DISPLAYING_BATTLELOG_DETAILS, battle);
		}
	}

	public void OnReplayClick()
	{
		ReplayGameClient.LaunchReplay(uid, battle.replay_id);
	}

	/// <summary>
	/// Checks run in priority order. An enemy totem loss or retreat is a crushing victory even if
	/// my totem also fell. Next, my totem or retreat is a crushing defeat. Only then do stars
	/// decide, and a zero difference is a draw. Exactly one base sprite ends up shown.
	/// </summary>
	void calculateResult (bool myTotemDestroyed, bool enemyTotemDestroyed, int pointsDiff, bool myTeamSurrendered, bool enemySurrendered)
	{
		if (enemyTotemDestroyed || enemySurrendered) {
			base_victory.SetActive(true);
			base_defeat.SetActive(false);
			base_draw.SetActive(false);
			battle_global_result = battle_global_result + 1;
			textResult = "TID_BATTLELOG_VICTORY_CRUSHING";
		} else if (myTotemDestroyed || myTeamSurrendered) {
			base_victory.SetActive(false);
			base_defeat.SetActive(true);
			base_draw.SetActive(false);
			battle_global_result = battle_global_result - 1;
			textResult = "TID_BATTLELOG_DEFEAT_CRUSHING";
		} else if (pointsDiff > 0) {
			base_victory.SetActive(true);
			base_defeat.SetActive(false);
			base_draw.SetActive(false);
			battle_global_result = battle_global_result + 1;
			textResult = "TID_BATTLELOG_VICTORY_NORMAL";
		} else {
			if (pointsDiff < 0) {
				base_victory.SetActive(false);
				base_defeat.SetActive(true);
				base_draw.SetActive(false);
				battle_global_result = battle_global_result - 1;
				textResult = "TID_BATTLELOG_DEFEAT_NORMAL";
			} else {
				base_victory.SetActive(false);
				base_defeat.SetActive(false);
				base_draw.SetActive(true);
				battle_global_result = 0;
				textResult = "TID_BATTLELOG_DRAW_NEUTRAL";
			}
		}
	}

	/// <summary>
	/// Returns the index of the first team listing uid, or 0 when none does.
	/// </summary>
	int checkMyTeam (string uid)
	{
		for (int i = 0; i < battle.teams.Count; i++)
		{
			foreach (var p in battle.teams[i].players)
			{
				if (p.uid == uid)
				{
					return i;
				}
			}
		}
		return 0;
	}

	public int battleResult ()
	{
		return battle_global_result;
	}

}
