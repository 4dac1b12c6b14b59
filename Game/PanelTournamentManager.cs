/*
 * Runs the tournament screen, which has an entry view (no tournament), a lobby view (waiting for
 * players) and a bracket-and-results view. OnEnable builds the bracket slots and starts
 * Initialize, which waits for the profile, the connection and the content. Initialize then draws
 * the first view, subscribes to server messages and the leave event, and asks the server for the
 * tournament. Each "Tournament.Update" message is parsed into the static data and triggers
 * Refresh, which picks a view, and TryStartBattle, which may launch a countdown whose finishing
 * tween starts the fight. Update ticks the entry-view timers and polls the server while a
 * tournament is loaded.
 */
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;
using Lanes;
using InGame.Utils;
using System;
using System.Collections;
using UnityEngine;
using Common;
using GameObject = UnityEngine.GameObject;
using Object = UnityEngine.Object;

public class PanelTournamentManager : MonoBehaviour
{
	/// <summary>
	/// Static, so it is shared by every instance and outlives a disabled panel. Re-enabling the
	/// panel draws the last known state before the server replies. Null means "not in a tournament"
	/// and selects the entry view.
	/// </summary>
	public static Tournament data;

	/// <summary>
	/// Set by the first update or leave acknowledgement from the server. Until then, refresh
	/// polling and battle starts are held back, because data may still hold an old value.
	/// </summary>
	private bool isDataFresh;

	public GameObject PrefabLobbySlot;

	public GameObject PrefabBracketSlot;

	public GameObject PrefabResultLoserSlot;

	public GameObject PrefabCountdown;

	public GameObject PrefabCollectiblePopup;

	public Transform parentPopup;

	/// <summary>
	/// Battle slots per bracket round, with index 0 as the last round. Round 0 holds two slots: the
	/// final in slot 0 and the third-place match in slot 1. The array length (4) caps the number of
	/// rounds the bracket can show.
	/// </summary>
	private static readonly int[] NUM_BATTLES_IN_ROUNDS =
	{
		2,
		2,
		4,
		8
	};

	public GameObject panelEntry;

	public GameObject parentAfterEntry;

	public GameObject panelLobby;

	public GameObject parentBracketAndResults;

	public GameObject panelResults;

	public GameObject parentSeasonIn;

	public GameObject parentSeasonOut;

	public GameObject parentJoinFree;

	public GameObject parentJoinPaid;

	public UILabel labelPlayersCount;

	public UILabel labelSeasonTimeStart;

	public LocalizeLabel textSeasonTimeLeft;

	public GameObject currencyParentMax2;

	public GameObject currencyParentMax3;

	public GameObject[] currencyPiecesMax2;

	public GameObject[] currencyPiecesMax3;

	public UILabel textJoinCostGem;

	public UIGrid lobbyGrid;

	private List<PanelTournamentLobbyPlayer> lobbySlots = new List<PanelTournamentLobbyPlayer>();

	public UIScrollView bracketScroll;

	public UITable bracketTable;

	public GameObject[] bracketLines;

	public UIGrid[] bracketGrids;

	/// <summary>
	/// Indexed as [round][battle within round]. Built once in OnEnable to the sizes in
	/// NUM_BATTLES_IN_ROUNDS.
	/// </summary>
	public PanelTournamentBattlePair[][] bracketSlots;

	public UIGrid resultsGridWinners;

	public PanelTournamentResultPlayerTop3[] resultsWinnerSlots;

	public UIGrid resultsGridLosers;

	private List<PanelTournamentResultPlayerBelow> resultsLoserSlots = new List<PanelTournamentResultPlayerBelow>();

	public UISprite resultsRewardImageTop0;

	public UISprite resultsRewardImageTop1;

	public UISprite resultsRewardImageTop2;

	public UISprite resultsRewardImageBelow;

	public UILabel resultsRewardTextTop0;

	public UILabel resultsRewardTextTop1;

	public UILabel resultsRewardTextTop2;

	public UILabel resultsRewardTextBelow;

	private TournamentCountdownView countdownView;

	private TournamentPopupCollectible collectiblePopup;

	private bool hasShownCollectiblesPopup;

	private bool isInitialized;

	private bool isSeasonActive;

	private float timeSinceLastRefreshTimer;

	private float numSecondsSinceLastRefreshReq;

	private DateTime seasonTimeStart = DateTime.MinValue;

	private bool isJoining;

	/// <summary>
	/// Tournament energy captured when Join is clicked, so the join tracking event reports the
	/// value from before the server spends it.
	/// </summary>
	private int energyOnJoin;

	private void OnEnable()
	{
		// Slots and reposition handlers are created only once, so disabling and re-enabling the
		// panel does not duplicate them.
		if (bracketSlots == null)
		{
			bracketSlots = new PanelTournamentBattlePair[NUM_BATTLES_IN_ROUNDS.Length][];
			for (int round = 0; round < NUM_BATTLES_IN_ROUNDS.Length; round++)
			{
				int numBattles = NUM_BATTLES_IN_ROUNDS[round];
				var pairs = new PanelTournamentBattlePair[numBattles];
				bracketSlots[round] = pairs;
				UIGrid grid = bracketGrids[round];
				for (int j = 0; j < numBattles; j++)
				{
					GameObject slot = Object.Instantiate(PrefabBracketSlot);
					slot.transform.SetParent(grid.transform);
					slot.transform.localScale = Vector3.one;
					pairs[j] = slot.GetComponent<PanelTournamentBattlePair>();
				}
			}
			// Repositioning chains upward: any bracket or results grid asks the table to relayout,
			// and the table then resets the scroll view to fit the new content.
			foreach (UIGrid bracketGrid in bracketGrids)
			{
				bracketGrid.onReposition += ()=>
				{
					bracketTable.repositionNow = true;
				};
			}
			resultsGridLosers.onReposition += ()=>
			{
				bracketTable.repositionNow = true;
			};
			resultsGridWinners.onReposition += ()=>
			{
				bracketTable.repositionNow = true;
			};
			bracketTable.onReposition += ()=>
			{
				bracketScroll.ResetPosition(false);
			};
		}
		StartCoroutine(Initialize());
	}

	private IEnumerator Initialize()
	{
		// Polls once per frame until the profile is loaded, the session is connected and the
		// content is downloaded, because every view reads from all three.
		while (!PlayerProfile.IsLoaded || !ClientSession.IsConnected || !Content.Downloaded)
		{
			yield return null;
		}
		Refresh();
		// The remove-then-add pairs keep a single subscription when OnEnable runs Initialize again
		// on a later enable.
		Messenger.RemoveListener(MessengerEventsEnum.TOURNAMENT_LEAVE, OnClickedConfirmLeave);
		Messenger.AddListener(MessengerEventsEnum.TOURNAMENT_LEAVE, OnClickedConfirmLeave);
		ClientSession.instance.OnMessage -= OnServerMessage;
		ClientSession.instance.OnMessage += OnServerMessage;
		AskGet();
		isInitialized = true;
	}

	private void OnApplicationPause(bool pause)
	{
		if (!pause || data == null)
		{
			return;
		}
		// On pause, the client leaves only a tournament it can abandon freely (battles not begun,
		// or all its battles finished). It also clears data locally without waiting for the
		// acknowledgement.
		if (!Model.Tournament.HaveBattlesBegun(data) || Model.Tournament.HasPlayerFinishedAllBattles(data, PlayerProfile.Instance.data.pub.id))
		{
			Leave();
			data = null;
		}
	}

	private void OnDestroy()
	{
		Messenger.RemoveListener(MessengerEventsEnum.TOURNAMENT_LEAVE, OnClickedConfirmLeave);
		// OnMessage is subscribed only at the end of Initialize, so unsubscribing is skipped if
		// the panel is destroyed before that point.
		if (isInitialized)
		{
			ClientSession.instance.OnMessage -= OnServerMessage;
		}
	}

	private void Update()
	{
		UpdateCountdownTimers();
		UpdateRefreshRequestLogic();
	}

	private void UpdateCountdownTimers()
	{
		// These timers belong to the entry view, so they do nothing while a tournament is loaded.
		if (data != null)
		{
			return;
		}
		timeSinceLastRefreshTimer += Time.deltaTime;
		// An active season shows the time left. Otherwise the label counts down to
		// seasonTimeStart, which RefreshInEntry sets and which stays MinValue during an active
		// season.
		if (!(timeSinceLastRefreshTimer < 1f))
		{
			if (isSeasonActive)
			{
				TimeSpan seasonActiveTimeLeft = Model.Tournament.GetSeasonActiveTimeLeft(Content.Parser);
				textSeasonTimeLeft.SetText(textSeasonTimeLeft.tid, UtilsTimeString.GetRemainingTimeString(seasonActiveTimeLeft));
			}
			else if (seasonTimeStart > DateTime.MinValue)
			{
				labelSeasonTimeStart.text = UtilsTimeString.GetRemainingTimeString(seasonTimeStart);
			}
		}
	}

	private void UpdateRefreshRequestLogic()
	{
		// Polling pauses while the countdown view exists, so the battle about to start is not
		// disturbed by new updates.
		if (!isDataFresh || data == null || countdownView)
		{
			return;
		}
		numSecondsSinceLastRefreshReq += Time.deltaTime;
		// The request is sent at most once per second and only when the model says the state is
		// stale. The counter keeps growing while no refresh is needed, so the next needed refresh
		// goes out at once.
		if (!(numSecondsSinceLastRefreshReq < 1f) && Model.Tournament.DoesTournamentNeedRefresh(data, Content.Parser))
		{
			ClientSession.instance.Send("Tournament.RefreshRequest");
			numSecondsSinceLastRefreshReq = 0f;
		}
	}

	/// <summary>
	/// Data null gives the entry view, a tournament whose battles have begun gives the bracket, and
	/// anything else gives the lobby.
	/// </summary>
	private void Refresh()
	{
		if (data == null)
		{
			RefreshInEntry();
		}
		else if (Model.Tournament.HaveBattlesBegun(data))
		{
			RefreshInBracket();
		}
		else
		{
			RefreshInLobby();
		}
	}

	private void RefreshInEntry()
	{
		panelEntry.SetActive(true);
		parentAfterEntry.SetActive(false);
		isSeasonActive = Model.Tournament.IsSeasonActive(Content.Parser);
		parentSeasonIn.SetActive(isSeasonActive);
		parentSeasonOut.SetActive(!isSeasonActive);
		if (isSeasonActive)
		{
			seasonTimeStart = DateTime.MinValue;
			TimeSpan seasonActiveTimeLeft = Model.Tournament.GetSeasonActiveTimeLeft(Content.Parser);
			textSeasonTimeLeft.SetText(textSeasonTimeLeft.tid, UtilsTimeString.GetRemainingTimeString(seasonActiveTimeLeft));
		}
		else
		{
			seasonTimeStart = Model.Tournament.GetNextSeasonStartTime(Content.Parser);
			labelSeasonTimeStart.text = UtilsTimeString.GetRemainingTimeString(seasonTimeStart);
		}
		// The number of free entries per season is also the size of the energy display, so it must
		// be 2 or 3 (see UpdateCurrencyPanel).
		int numFreePerSeason = Content.Parser.Globals.GetInt("TOURNAMENT_NUM_FREE_PER_SEASON");
		int tournament_energy = PlayerProfile.Instance.data.tournament_energy;
		UpdateCurrencyPanel(tournament_energy, numFreePerSeason);
	}

	/// <summary>
	/// Piece i is lit when i &lt; current. For example, current 1 with max 3 lights piece 0 and
	/// hides pieces 1 and 2. With zero energy, the paid-join (gem) button replaces the free one.
	/// </summary>
	private void UpdateCurrencyPanel(int current, int max)
	{
		bool hasEnergy = current > 0;
		parentJoinFree.SetActive(hasEnergy);
		parentJoinPaid.SetActive(!hasEnergy);
		if (max == 2)
		{
			currencyParentMax2.SetActive(true);
			currencyParentMax3.SetActive(false);
			for (int i = currencyPiecesMax2.Length - 1; i >= 0; i--)
			{
				currencyPiecesMax2[i].SetActive(i < current);
			}
		}
		else if (max == 3)
		{
			currencyParentMax2.SetActive(false);
			currencyParentMax3.SetActive(true);
			for (int i = currencyPiecesMax3.Length - 1; i >= 0; i--)
			{
				currencyPiecesMax3[i].SetActive(i < current);
			}
		}
		else
		{
			// OnServerProfile swallows this exception. RefreshInEntry, called from Refresh, does
			// not.
			throw new Exception("UI does not support " + max + " maximum currency");
		}
		textJoinCostGem.text = Content.Parser.Globals.GetString("TOURNAMENT_COST_JOIN");
	}

	private void RefreshInLobby()
	{
		panelEntry.SetActive(false);
		parentAfterEntry.SetActive(true);
		panelLobby.SetActive(true);
		parentBracketAndResults.SetActive(false);
		int numPlayers = Model.Tournament.GetNumPlayers(data.num_rounds);
		bool slotsChanged = false;
		// The slot pool grows or shrinks to the seat count, reusing existing slots. The grid is
		// repositioned only when the count changed.
		while (lobbySlots.Count < numPlayers)
		{
			GameObject slot = Object.Instantiate(PrefabLobbySlot);
			slot.transform.SetParent(lobbyGrid.transform);
			slot.transform.localScale = new Vector3(1f, 1f, 1f);
			lobbySlots.Add(slot.GetComponent<PanelTournamentLobbyPlayer>());
			slotsChanged = true;
		}
		while (lobbySlots.Count > numPlayers)
		{
			int index = lobbySlots.Count - 1;
			PanelTournamentLobbyPlayer lobbyPlayer = lobbySlots[index];
			lobbySlots.RemoveAt(index);
			Object.Destroy(lobbyPlayer.gameObject);
			slotsChanged = true;
		}
		if (slotsChanged)
		{
			lobbyGrid.repositionNow = true;
		}
		for (int i = 0; i < numPlayers; i++)
		{
			// Seats past the joined players get null, which shows them as empty.
			lobbySlots[i].Set((i >= data.players.Count) ? null : data.players[i]);
		}
		if (labelPlayersCount)
		{
			labelPlayersCount.text = string.Format("{0}/{1}", data.players.Count, numPlayers);
		}
	}

	private void RefreshInBracket()
	{
		panelEntry.SetActive(false);
		parentAfterEntry.SetActive(true);
		panelLobby.SetActive(false);
		parentBracketAndResults.SetActive(true);
		int numRounds = data.num_rounds;
		// Only the grids for rounds that exist are shown, with one fewer connector line than
		// rounds.
		for (int g = bracketGrids.Length - 1; g >= 0; g--)
		{
			bracketGrids[g].gameObject.SetActive(g < numRounds);
		}
		for (int l = bracketLines.Length - 1; l >= 0; l--)
		{
			bracketLines[l].SetActive(l < numRounds - 1);
		}
		// playersByRound[r + 1] holds the entrants of round r, and playersByRound[r] collects its
		// winners. The last list is the full roster, which feeds the first round. An undecided
		// battle adds a null winner, so that later slot shows an empty side.
		List<List<TournamentPlayer>> playersByRound = new List<List<TournamentPlayer>>();
		for (int i = 0; i < numRounds; i++)
		{
			playersByRound.Add(new List<TournamentPlayer>());
		}
		playersByRound.Add(new List<TournamentPlayer>(data.players));
		int numPlayers = Model.Tournament.GetNumPlayers(numRounds);
		// Battles are numbered from the end. With 2 rounds and players A, B, C, D, battleIndex
		// starts at 3. Round 1 pairs (C,D) as battle 3 and (A,B) as battle 2. Round 0 pairs the
		// winners as battle 1, which leaves battle 0 for the third-place match.
		int battleIndex = numPlayers - 1;
		for (int round = numRounds - 1; round >= 0; round--)
		{
			List<TournamentPlayer> roundPlayers = playersByRound[round + 1];
			List<TournamentPlayer> roundWinners = playersByRound[round];
			// Pairs are walked from the back, so the winners are appended in reverse. The Reverse
			// after the loop puts them back in bracket order, and k / 2 gives each pair its slot.
			for (int k = roundPlayers.Count - 1; k >= 0; k -= 2)
			{
				TournamentPlayer player0 = roundPlayers[k - 1];
				TournamentPlayer player1 = roundPlayers[k];
				TournamentBattle battle = data.battles[battleIndex];
				PanelTournamentBattlePair.State statePlayer = PanelTournamentBattlePair.State.NONE;
				TournamentPlayer winner = null;
				if (battle.state == Model.Tournament.BattleState.WON_0)
				{
					statePlayer = PanelTournamentBattlePair.State.WON_LEFT;
					winner = player0;
				}
				else if (battle.state == Model.Tournament.BattleState.WON_1)
				{
					statePlayer = PanelTournamentBattlePair.State.WON_RIGHT;
					winner = player1;
				}
				else if (battle.state == Model.Tournament.BattleState.IN_PROGRESS)
				{
					statePlayer = PanelTournamentBattlePair.State.IN_PROGRESS;
				}
				PanelTournamentBattlePair pair = bracketSlots[round][k / 2];
				pair.Set(player0, player1, statePlayer, battle.in_current_state_since);
				if (pair.buttonSpectateOrReplay)
				{
					UIButton buttonSpectateOrReplay = pair.buttonSpectateOrReplay;
					buttonSpectateOrReplay.onClick.Clear();
					buttonSpectateOrReplay.isEnabled = true;
					// Spectating and replays are enabled only after the local player has finished
					// all of their battles.
					if (!Model.Tournament.HasPlayerFinishedAllBattles(data, PlayerProfile.Instance.data.pub.id))
					{
						buttonSpectateOrReplay.isEnabled = false;
					}
					else
					{
						switch (statePlayer)
						{
						case PanelTournamentBattlePair.State.IN_PROGRESS:
						{
							string playerId = player0.id;
							EventDelegate.Add(buttonSpectateOrReplay.onClick, delegate
							{
								SpectatorGameClient.StartSpectateUser(playerId);
								trackAction("spectate");
							});
							break;
						}
						case PanelTournamentBattlePair.State.WON_LEFT:
						case PanelTournamentBattlePair.State.WON_RIGHT:
						{
							// Copied because battleIndex keeps decreasing. A closure over
							// battleIndex itself would read its final value when the button is
							// clicked.
							int replayBattleIndex = battleIndex;
							EventDelegate.Add(buttonSpectateOrReplay.onClick, delegate
							{
								string evaluatedUserId = player0.id;
								string replayId = Model.Tournament.GetBattleRoomId(data.id, replayBattleIndex);
								ReplayGameClient.LaunchReplay(evaluatedUserId, replayId);
							});
							break;
						}
						}
					}
				}
				roundWinners.Add(winner);
				battleIndex--;
			}
			roundWinners.Reverse();
		}
		// Battles 2 and 3 are the two matches that feed the final, and their entrants are
		// playersByRound[2]. The loser of each match goes to the third-place match. For example,
		// WON_0 in battle 2 sends entrant [1]. Indexing battles[3] requires at least two rounds.
		TournamentPlayer thirdPlacePlayer0 = null;
		if (data.battles[2].state == Model.Tournament.BattleState.WON_0)
		{
			thirdPlacePlayer0 = playersByRound[2][1];
		}
		else if (data.battles[2].state == Model.Tournament.BattleState.WON_1)
		{
			thirdPlacePlayer0 = playersByRound[2][0];
		}
		TournamentPlayer thirdPlacePlayer1 = null;
		if (data.battles[3].state == Model.Tournament.BattleState.WON_0)
		{
			thirdPlacePlayer1 = playersByRound[2][3];
		}
		else if (data.battles[3].state == Model.Tournament.BattleState.WON_1)
		{
			thirdPlacePlayer1 = playersByRound[2][2];
		}
		// Battle 0 is the third-place match, shown in the second slot of the last round.
		PanelTournamentBattlePair thirdPlacePair = bracketSlots[0][1];
		PanelTournamentBattlePair.State thirdPlaceState = PanelTournamentBattlePair.State.NONE;
		if (data.battles[0].state == Model.Tournament.BattleState.WON_0)
		{
			thirdPlaceState = PanelTournamentBattlePair.State.WON_LEFT;
		}
		else if (data.battles[0].state == Model.Tournament.BattleState.WON_1)
		{
			thirdPlaceState = PanelTournamentBattlePair.State.WON_RIGHT;
		}
		else if (data.battles[0].state == Model.Tournament.BattleState.IN_PROGRESS)
		{
			thirdPlaceState = PanelTournamentBattlePair.State.IN_PROGRESS;
		}
		thirdPlacePair.Set(thirdPlacePlayer0, thirdPlacePlayer1, thirdPlaceState, data.battles[0].in_current_state_since);
		if (thirdPlacePair.buttonSpectateOrReplay)
		{
			UIButton thirdPlaceButton = thirdPlacePair.buttonSpectateOrReplay;
			thirdPlaceButton.onClick.Clear();
			thirdPlaceButton.isEnabled = true;
			if (!Model.Tournament.HasPlayerFinishedAllBattles(data, PlayerProfile.Instance.data.pub.id))
			{
				thirdPlaceButton.isEnabled = false;
			}
			else
			{
				switch (thirdPlaceState)
				{
				case PanelTournamentBattlePair.State.IN_PROGRESS:
				{
					string playerId = thirdPlacePlayer0.id;
					EventDelegate.Add(thirdPlaceButton.onClick, delegate
					{
						SpectatorGameClient.StartSpectateUser(playerId);
						trackAction("spectate");
					});
					break;
				}
				case PanelTournamentBattlePair.State.WON_LEFT:
				case PanelTournamentBattlePair.State.WON_RIGHT:
				{
					int battleIndexForThirdPlace = Model.Tournament.GetBattleIndexForThirdPlace();
					EventDelegate.Add(thirdPlaceButton.onClick, delegate
					{
						string evaluatedUserId = thirdPlacePlayer0.id;
						string replayId = Model.Tournament.GetBattleRoomId(data.id, battleIndexForThirdPlace);
						ReplayGameClient.LaunchReplay(evaluatedUserId, replayId);
					});
					break;
				}
				}
			}
		}
		bool haveBattlesFinished = Model.Tournament.HaveBattlesFinished(data);
		panelResults.SetActive(haveBattlesFinished);
		if (haveBattlesFinished)
		{
			// Each reward row shows the number of gachas in its bundle and the box image of its
			// first gacha, so every bundle needs at least one gacha.
			Lanes.MetaContentParser parser = Content.Parser;
			ServiceMessages.Bundle bundleTop0 = parser.bundles["tournamentRewardTop0"];
			ServiceMessages.Bundle bundleTop1 = parser.bundles["tournamentRewardTop1"];
			ServiceMessages.Bundle bundleTop2 = parser.bundles["tournamentRewardTop2"];
			ServiceMessages.Bundle bundleBelow = parser.bundles["tournamentRewardDefault"];
			int countTop0 = bundleTop0.gachas.Count;
			int countTop1 = bundleTop1.gachas.Count;
			int countTop2 = bundleTop2.gachas.Count;
			int countBelow = bundleBelow.gachas.Count;
			resultsRewardTextTop0.text = countTop0.ToString();
			resultsRewardTextTop1.text = countTop1.ToString();
			resultsRewardTextTop2.text = countTop2.ToString();
			resultsRewardTextBelow.text = countBelow.ToString();
			string imageTop0 = parser.boxes[bundleTop0.gachas[0].type].image;
			string imageTop1 = parser.boxes[bundleTop1.gachas[0].type].image;
			string imageTop2 = parser.boxes[bundleTop2.gachas[0].type].image;
			string imageBelow = parser.boxes[bundleBelow.gachas[0].type].image;
			resultsRewardImageTop0.spriteName = imageTop0;
			resultsRewardImageTop1.spriteName = imageTop1;
			resultsRewardImageTop2.spriteName = imageTop2;
			resultsRewardImageBelow.spriteName = imageBelow;
			// Places past the winner slots are listed in the losers grid. Its pool is resized the
			// same way as the lobby pool.
			int numLosers = numPlayers - resultsWinnerSlots.Length;
			bool losersChanged = false;
			while (resultsLoserSlots.Count < numLosers)
			{
				GameObject slot = Object.Instantiate(PrefabResultLoserSlot);
				slot.transform.SetParent(resultsGridLosers.transform);
				slot.transform.localScale = new Vector3(1f, 1f, 1f);
				resultsLoserSlots.Add(slot.GetComponent<PanelTournamentResultPlayerBelow>());
				losersChanged = true;
			}
			while (resultsLoserSlots.Count > numLosers)
			{
				int index = resultsLoserSlots.Count - 1;
				PanelTournamentResultPlayerBelow loserSlot = resultsLoserSlots[index];
				resultsLoserSlots.RemoveAt(index);
				Object.Destroy(loserSlot.gameObject);
				losersChanged = true;
			}
			if (losersChanged)
			{
				resultsGridLosers.GetChildList().Reverse();
				resultsGridLosers.repositionNow = true;
			}
			List<TournamentPlayer> playersInWinOrder = Model.Tournament.GetPlayersInWinOrder(data);
			for (int w = resultsWinnerSlots.Length - 1; w >= 0; w--)
			{
				// playersInWinOrder gives the winner slots its first entries and the loser slots
				// the entries after them.
				resultsWinnerSlots[w].SetPlayer(playersInWinOrder[w]);
			}
			for (int l = resultsLoserSlots.Count - 1; l >= 0; l--)
			{
				resultsLoserSlots[l].Set(playersInWinOrder[l + resultsWinnerSlots.Length]);
			}
			resultsGridWinners.repositionNow = true;
			TryShowCollectiblePopup(playersInWinOrder);
		}
		for (int r = numRounds - 1; r >= 0; r--)
		{
			UIGrid grid = bracketGrids[r];
			grid.repositionNow = true;
		}
	}

	/// <summary>
	/// Runs once per component lifetime. The flag is set before the other checks, so a later result
	/// does not retry even when this call showed nothing.
	/// </summary>
	private void TryShowCollectiblePopup(List<TournamentPlayer> dataInWinOrder)
	{
		if (hasShownCollectiblesPopup)
		{
			return;
		}
		hasShownCollectiblesPopup = true;
		if (collectiblePopup)
		{
			return;
		}
		string id = PlayerProfile.Instance.data.pub.id;
		int i = 0;
		// i ends at the local player's place in win order, or at the list length if they are
		// absent. Only places 0 to 2 get a popup.
		for (; i < dataInWinOrder.Count && dataInWinOrder[i].id != id; i++)
		{
		}
		if (i >= 3)
		{
			return;
		}
		collectiblePopup = Object.Instantiate(PrefabCollectiblePopup).GetComponent<TournamentPopupCollectible>();
		collectiblePopup.transform.SetParent(parentPopup, false);
		string[] rewardIds = new string[3];
		// Each tournament collectible is filed by its placementLimit (1 to 3) into the matching
		// place. If several share a limit, the last one enumerated wins.
		foreach (KeyValuePair<string, Lanes.Collectible> collectible in Content.Parser.collectibles)
		{
			if (collectible.Value.type != Lanes.Collectible.Type.TOURNAMENT)
			{
				continue;
			}
			if (collectible.Value.placementLimit == 1)
			{
				rewardIds[0] = collectible.Key;
			}
			else if (collectible.Value.placementLimit == 2)
			{
				rewardIds[1] = collectible.Key;
			}
			else if (collectible.Value.placementLimit == 3)
			{
				rewardIds[2] = collectible.Key;
			}
		}
		string key = null;
		switch (i)
		{
		case 0:
			key = rewardIds[0];
			break;
		case 1:
			key = rewardIds[1];
			break;
		case 2:
			key = rewardIds[2];
			break;
		}
		Lanes.Collectible reward = Content.Parser.collectibles[key];
		collectiblePopup.img.spriteName = reward.image;
		collectiblePopup.textDesc.text = reward.desc;
		// Amounts of all three tournament collectibles are summed. The tutorial shows only when
		// the total is exactly 1.
		int ownedCount = 0;
		List<ServiceMessages.Collectible> collectibles = PlayerProfile.Instance.data.pub.collectibles;
		foreach (ServiceMessages.Collectible owned in collectibles)
		{
			if (owned.id == rewardIds[0] || owned.id == rewardIds[1] || owned.id == rewardIds[2])
			{
				ownedCount += owned.amount;
			}
		}
		collectiblePopup.tutorial.SetActive(ownedCount == 1);
	}

	private void TryStartBattle()
	{
		// Battles are started only from a server-confirmed state in which the battles have begun.
		if (!isDataFresh || !Model.Tournament.HaveBattlesBegun(data))
		{
			return;
		}
		string id = PlayerProfile.Instance.data.pub.id;
		Model.Tournament.CurrentBattle battleToGoNow = Model.Tournament.GetBattleToGoNow(data, id);
		if (battleToGoNow != null)
		{
			// The broadcast is delayed by one frame through the coroutine.
			StartCoroutine(WarnBattleStart());
			// A battle already in progress is rejoined at once, with no countdown.
			if (data.battles[battleToGoNow.index].state == Model.Tournament.BattleState.IN_PROGRESS)
			{
				StartBattle(battleToGoNow.index, battleToGoNow.round);
				return;
			}
			string enemyId = Model.Tournament.GetCurrentOpponentId(data, id);
			TournamentPlayer tournamentPlayer = data.players.FirstOrDefault((TournamentPlayer p) => p.id ==enemyId);
			// If the opponent is busy, this call does nothing and waits for a later update.
			if (tournamentPlayer != null && tournamentPlayer.is_busy)
			{
				return;
			}
			// The countdown is created once. Its last tween launches the battle, and while it
			// exists UpdateRefreshRequestLogic stops polling.
			if (countdownView == null)
			{
				countdownView = Object.Instantiate(PrefabCountdown).GetComponent<TournamentCountdownView>();
				countdownView.transform.SetParent(transform, false);
				EventDelegate.Add(countdownView.lastTween.onFinished, delegate
				{
					StartBattle(battleToGoNow.index, battleToGoNow.round);
				});
			}
		}
	}

	private IEnumerator WarnBattleStart()
	{
		yield return null;
		Messenger.Broadcast(MessengerEventsEnum.TOURNAMENT_BATTLE_START);
	}

	private void StartBattle(int index, int round)
	{
		// Reports "Tournament.Busy" to the server before launching. The scene is chosen by round
		// from data.scenes.
		GameManager.NextGameMode = EGameMode.Tournament;
		string battleRoomId = Model.Tournament.GetBattleRoomId(data.id, index);
		BattleConfig battleConfig = BattleConfigurator.CreateConfig(PlayerProfile.Instance.data.AsSingleElement(), Content.Parser);
		battleConfig.sceneId = data.scenes[round].id;
		ClientSession.instance.Send("Tournament.Busy");
		FightLauncher.LaunchOnRoom(battleRoomId, string.Empty, battleConfig, false);
	}

	private void AskGet()
	{
		// Asks the server for the current tournament and availability. Replies arrive through
		// OnServerMessage.
		ClientSession.instance.Send("Tournament.Get");
		ClientSession.instance.Send("Tournament.Available");
	}

	private void OnServerMessage(Message m)
	{
		switch (m.Type)
		{
		case "Tournament.Update":
			OnServerUpdate(m);
			break;
		case "Tournament.LeaveAck":
			OnServerLeaveAck();
			break;
		case "ProfileLoaded":
			OnServerProfile(m);
			break;
		}
	}

	private void OnServerUpdate(Message m)
	{
		// A message that fails to parse clears data, so the panel falls back to the entry view.
		try
		{
			Tournament tournament = new Tournament();
			tournament.ParseFromMessage(m);
			data = tournament;
		}
		catch
		{
			data = null;
		}
		isDataFresh = true;
		Refresh();
		// Drawing comes first, then the battle check, then tracking, which reads the new data.
		TryStartBattle();
		checkTrackJoinUpdate();
	}

	private void OnServerLeaveAck()
	{
		data = null;
		isDataFresh = true;
		Refresh();
	}

	private void OnServerProfile(Message m)
	{
		// Only the energy display is updated from a profile message. Parse errors and the
		// UpdateCurrencyPanel exception are ignored.
		try
		{
			PlayerProfileData playerProfileData = new PlayerProfileData();
			playerProfileData.ParseFromMessage(m);
			int tournament_energy = playerProfileData.tournament_energy;
			int maxEnergy = Content.Parser.Globals.GetInt("TOURNAMENT_NUM_FREE_PER_SEASON");
			UpdateCurrencyPanel(tournament_energy, maxEnergy);
		}
		catch
		{
		}
	}

	public void OnClickedJoin()
	{
		ServiceMessages.PlayerProfileData data = PlayerProfile.Instance.data;
		// With no free entry and too few gems, the no-gems panel is shown instead. Its
		// CLOSE_THIS_PANEL event hides this panel.
		if (data.tournament_energy == 0 && data.gems < Content.Parser.Globals.GetInt("TOURNAMENT_COST_JOIN"))
		{
			Messenger.AddListener(MessengerEventsEnum.CLOSE_THIS_PANEL, OnClickedGoToGemShop);
			DynamicPanelsController.Instance.showPanelNoGems();
			return;
		}
		ClientSession.instance.Send("Tournament.Join");
		beginTrackJoin();
	}

	private void OnClickedGoToGemShop()
	{
		// The listener removes itself, so it handles a single close.
		Messenger.RemoveListener(MessengerEventsEnum.CLOSE_THIS_PANEL, OnClickedGoToGemShop);
		base.gameObject.SetActive(false);
	}

	public void OnClickedLeave()
	{
		// Uses the same rule as OnApplicationPause. Mid-tournament, a confirmation popup is shown,
		// with TOURNAMENT_LEAVE as the event Initialize binds to OnClickedConfirmLeave.
		if (!Model.Tournament.HaveBattlesBegun(data) || Model.Tournament.HasPlayerFinishedAllBattles(data, PlayerProfile.Instance.data.pub.id))
		{
			Leave();
		}
		else
		{
			DynamicPanelsController.Instance.showConfirmationPopup(MessengerEventsEnum.TOURNAMENT_LEAVE, null, null, null, false);
		}
	}

	private void OnClickedConfirmLeave()
	{
		Leave();
	}

	private void Leave()
	{
		ClientSession.instance.Send("Tournament.Leave");
		// The countdown is removed so its finishing tween cannot launch the battle after leaving.
		if (countdownView)
		{
			Object.Destroy(countdownView.gameObject);
		}
		trackAction("leave");
	}

    /// <summary>
    /// Static lobby-time tracking, started by the first update that carries a tournament.
    /// </summary>
    private static bool isInLobby = false;
    private static DateTime timeLobbyStarted = DateTime.MinValue;
    public static int timeInLobby
    {
        get
        {
            // Whole seconds since the lobby started, or 0 when not in a lobby.
            return isInLobby ? (int)(DateTime.UtcNow - timeLobbyStarted).TotalSeconds : 0;        
        }
    }

    void beginTrackJoin()
    {
        isJoining = true;
        energyOnJoin = PlayerProfile.Instance.data.tournament_energy;
    }

    void checkTrackJoinUpdate()
    {
        // The join event is sent once, on the first update with a tournament after Join was
        // clicked, with the energy from before joining.
        if (data != null)
        {
            if (!isInLobby)
            {
                isInLobby = true;
                timeLobbyStarted = DateTime.UtcNow;
            }
            if (isJoining)
            {
                isJoining = false;
                TrackingClient.trackTournament("join", 0, energyOnJoin, data.players.Count(), 0);
            }
        }
    }

    /// <summary>
    /// Reads data.players, so data must be non-null when this is called.
    /// </summary>
    void trackAction(string action)
    {
        TrackingClient.trackTournament(action, timeInLobby, PlayerProfile.Instance.data.tournament_energy, data.players.Count(), getRankForPlayer());
    }

    /// <summary>
    /// Buckets the finished player's place index: 0–1 gives 1, 2–3 gives 2, 4–7 gives 4, and
    /// anything higher gives 8. For example, index 5 gives 4. If the player has not finished or is
    /// not found, it returns 0.
    /// </summary>
    int getRankForPlayer()
    {
        string userId = PlayerProfile.Instance.data.pub.id;
        if (data != null && Model.Tournament.HasPlayerFinishedAllBattles(data, userId))
        {
            var rankings = Model.Tournament.GetPlayersInWinOrder(data);
            int rankIndex = rankings.FindIndex(p => p.id == userId);
            if (rankIndex < 0)
            {
                return 0;
            }
            if (rankIndex < 2)
            {
                return 1;
            }
            if (rankIndex < 4)
            {
                return 2;
            }
            if (rankIndex < 8)
            {
                return 4;
            }
            return 8;
        }
        return 0;
    }
}
