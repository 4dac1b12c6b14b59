/*
 * Keeps the rules of a single-elimination tournament with a third-place match as static helpers
 * over a shared ServiceMessages.Tournament object, along with message names, meta content keys and
 * season timing. Battles live in one list of 2^rounds entries laid out as a binary tree: index 1
 * is the final, battle k is fed by battles 2k and 2k+1, first-round battles fill the upper half,
 * and index 0 holds the third-place match fed by the losers of battles 2 and 3. InitTournament
 * creates the record; once players holds exactly 2^rounds entries, CreateBattles builds the list,
 * and OnBattleResult then records each result and readies the battles it unlocks. Queries such as
 * GetBattleToGoNow, GetCurrentOpponentId and GetPlayersInWinOrder walk that tree starting from a
 * player's seed position. Season helpers split the time since a configured first date into
 * fixed-length seasons, each of which opens with an active part.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;

namespace Model
{
public static class Tournament
{
    /// <summary>
    /// Keys of configuration values in the meta content globals; durations are read as doubles in
    /// the units their names give, and the scene list is read as a comma-separated string.
    /// </summary>
    public const string META_CONTENT_GLOBAL_KEY_NUM_ROUNDS                  = "TOURNAMENT_NUM_ROUNDS";
    public const string META_CONTENT_GLOBAL_KEY_WAIT_FOR_IDLE_BOT_IN_SEC    = "TOURNAMENT_WAIT_FOR_IDLE_BOT_IN_SEC";
    public const string META_CONTENT_GLOBAL_KEY_WAIT_MAX_ON_READY_IN_SEC    = "TOURNAMENT_WAIT_MAX_ON_READY_IN_SEC";
    public const string META_CONTENT_GLOBAL_KEY_NUM_FREE_PER_SEASON         = "TOURNAMENT_NUM_FREE_PER_SEASON";
    public const string META_CONTENT_GLOBAL_KEY_COST_JOIN                   = "TOURNAMENT_COST_JOIN";
    public const string META_CONTENT_GLOBAL_KEY_FIRST_DATE                  = "TOURNAMENT_FIRST_DATE";
    public const string META_CONTENT_GLOBAL_KEY_DUR_SEASON_IN_DAYS          = "TOURNAMENT_DUR_SEASON_IN_DAYS";
    public const string META_CONTENT_GLOBAL_KEY_DUR_ACTIVE_IN_DAYS          = "TOURNAMENT_DUR_ACTIVE_IN_DAYS";
    public const string META_CONTENT_GLOBAL_KEY_SCENE_ID_LIST               = "TOURNAMENT_SCENE_ID_LIST";

    /// <summary>
    /// Bundle keys returned by GetBundleIdOfReward: top 0, 1 and 2 are first, second and third
    /// place, and the default key covers every other ranked finish.
    /// </summary>
    public const string META_CONTENT_BUNDLE_KEY_REWARD_0                    = "tournamentRewardTop0";
    public const string META_CONTENT_BUNDLE_KEY_REWARD_1                    = "tournamentRewardTop1";
    public const string META_CONTENT_BUNDLE_KEY_REWARD_2                    = "tournamentRewardTop2";
    public const string META_CONTENT_BUNDLE_KEY_REWARD_DEFAULT              = "tournamentRewardDefault";

    /// <summary>
    /// Pattern for ParseExact on TOURNAMENT_FIRST_DATE: hours, minutes and seconds, then
    /// day/month/year, with the colon and slash quoted as literals so the culture's separators do
    /// not apply.
    /// </summary>
    public const string DATE_FORMAT = "HH':'mm':'ss dd'/'MM'/'yyyy";

    private const string MESSAGE_PREFIX             = "Tournament.";

    /// <summary>
    /// Message names, each the shared prefix plus a suffix; for example, JOIN is "Tournament.Join".
    /// </summary>
    public const string JOIN                        = MESSAGE_PREFIX + "Join";
    public const string LEAVE                       = MESSAGE_PREFIX + "Leave";
    public const string LEAVE_ACK                   = MESSAGE_PREFIX + "LeaveAck";
    public const string GET                         = MESSAGE_PREFIX + "Get";
    public const string UPDATE                      = MESSAGE_PREFIX + "Update";
    public const string REFRESH_REQUEST             = MESSAGE_PREFIX + "RefreshRequest";
    public const string CHAT_MESSAGE_CREATE         = MESSAGE_PREFIX + "ChatMessageCreate";
    public const string CHAT_MESSAGE_BROADCAST      = MESSAGE_PREFIX + "ChatMessageBroadcast";
    public const string CHAT_LOG_REQUEST            = MESSAGE_PREFIX + "ChatLogRequest";
    public const string CHAT_LOG                    = MESSAGE_PREFIX + "ChatLog";
    public const string CHAT_READ                   = MESSAGE_PREFIX + "ChatRead";
    public const string BUSY                        = MESSAGE_PREFIX + "Busy";
    public const string AVAILABLE                   = MESSAGE_PREFIX + "Available";

    /// <summary>
    /// State of one battle. In WON_0 and WON_1 the digit is the winning side: side 0 comes from the
    /// even child battle or even seed, side 1 from the odd one. OnBattleResult accepts a result
    /// only from READY or IN_PROGRESS.
    /// </summary>
    public enum BattleState
    {
        NOT_READY = 0,
        READY = 1,
        IN_PROGRESS = 2,
        WON_0 = 3,
        WON_1 = 4
    }

    /// <summary>
    /// TOP0, TOP1 and TOP2 are first, second and third place, BELOW is any other finish, and NONE
    /// means this battle grants nothing because the player still plays on.
    /// </summary>
    public enum TournamentReward
    {
        NONE,
        TOP0,
        TOP1,
        TOP2,
        BELOW
    }

    public static int GetNumRounds(Lanes.MetaContentParser metaContent)
    {
        return metaContent.Globals.GetInt(META_CONTENT_GLOBAL_KEY_NUM_ROUNDS);
    }

    public static int GetNumPlayers(Lanes.MetaContentParser metaContent)
    {
        var numRounds = GetNumRounds(metaContent);
        return GetNumPlayers(numRounds);
    }

    /// <summary>
    /// A bracket of n rounds has 2^n players; 3 rounds gives 8.
    /// </summary>
    public static int GetNumPlayers(int numRounds)
    {
        return 1 << numRounds; //2 ^ numRounds
    }

    /// <summary>
    /// Also 2^rounds: the knockout tree uses indices 1..n-1, which is n-1 battles for n players,
    /// and index 0 is the third-place match, so the list has exactly one battle per player.
    /// </summary>
    public static int GetNumBattles(Lanes.MetaContentParser metaContent)
    {
        return GetNumPlayers(metaContent);
    }

    public static int GetNumBattles(int numRounds)
    {
        return GetNumPlayers(numRounds);
    }

    /// <summary>
    /// Index 0 sits outside the tree and is never reached by halving an index, since
    /// GetWinnersNextBattleIndex only accepts 2 and above.
    /// </summary>
    public static int GetBattleIndexForThirdPlace()
    {
        return 0;
    }

    public static int GetBattleIndexForFinals()
    {
        return 1;
    }

    public static int GetBattleIndex(int round, int roundBattleIndex, Lanes.MetaContentParser metaContent)
    {
        var numRounds = GetNumRounds(metaContent);
        return GetBattleIndex(round, roundBattleIndex, numRounds);
    }

    /// <summary>
    /// Maps a zero-based round and a position within it to the list index. With 3 rounds, round 0
    /// position 2 gives 2^2+2 = 6, and round 2 position 0 gives 1, the final. The third-place
    /// battle has no round index here.
    /// </summary>
    public static int GetBattleIndex(int round, int roundBattleIndex, int numRounds)
    {
        var tmp                 = numRounds - round - 1;
        var battleIndex         = (1 << tmp) + roundBattleIndex; // 2^tmp + roundBattleIndex
        return battleIndex;
    }

    public static int GetNumRoundBattles(int round, Lanes.MetaContentParser metaContent)
    {
        var numRounds = GetNumRounds(metaContent);
        return GetNumRoundBattles(round, numRounds);
    }

    /// <summary>
    /// The number of battles halves each round: 3 rounds give 4, 2 and 1 for rounds 0, 1 and 2, not
    /// counting the third-place match.
    /// </summary>
    public static int GetNumRoundBattles(int round, int numRounds)
    {
        var tmp = numRounds - round - 1;
        return 1 << tmp; //2 ^ (numRounds - round - 1)
    }

    /// <summary>
    /// The sibling is the other battle feeding the same next battle; even indices add 1 and odd
    /// ones subtract 1, so 4 pairs with 5 and 6 with 7.
    /// </summary>
    public static int GetSiblingBattleIndex(int battleIndex)
    {
        if (battleIndex == GetBattleIndexForFinals() || battleIndex == GetBattleIndexForThirdPlace())
        {
            throw new ArgumentException("Final battles do not have siblings. It is lonely at the top..");
        }

        return battleIndex + (1 - 2 * (battleIndex % 2));
    }

    /// <summary>
    /// The winner of battle k plays in battle k/2 on side k%2, so 6 and 7 both feed 3, and 2 and 3
    /// feed the final. Below 2 there is no next battle and this throws.
    /// </summary>
    public static int GetWinnersNextBattleIndex(int battleIndex)
    {
        if (battleIndex < 2)
        {
            throw new Exception();
        }

        return battleIndex / 2;
    }

    public static int GetFirstBattleIndex(int playerTournamentIndex, Lanes.MetaContentParser metaContent)
    {
        var numPlayers  = GetNumPlayers(metaContent);
        return GetFirstBattleIndex(playerTournamentIndex, numPlayers);
    }

    /// <summary>
    /// Seeds pair up in the first round: with 8 players, seed 5 lands in battle 8/2 + 5/2 = 6, on
    /// side 5%2 = 1.
    /// </summary>
    public static int GetFirstBattleIndex(int playerTournamentIndex, int numPlayers)
    {
        return numPlayers / 2 + playerTournamentIndex / 2;
    }

    public static bool IsBattleBeforeFinalAndThirdPlaceBattle(int battleIndex)
    {
        return battleIndex > 1;
    }

    /// <summary>
    /// Only the semifinal losers, from battles 2 and 3, play again, in battle 0.
    /// </summary>
    public static bool DoesLoserGoToThirdPlaceBattle(int battleIndex)
    {
        return (battleIndex == 2 || battleIndex == 3);
    }

    /// <summary>
    /// Joins the tournament id and battle index with '@' separators, giving each battle of each
    /// tournament its own room id.
    /// </summary>
    public static string GetBattleRoomId(string tournamentId, int battleIndex)
    {
        return "tournamentBattle@" + tournamentId + "@" + battleIndex;
    }

    /// <summary>
    /// Winners of earlier battles get nothing here because they move on; only the final and the
    /// third-place match end a run with a win.
    /// </summary>
    public static TournamentReward GetRewardForWinner(int battleIndex)
    {
        if (battleIndex == GetBattleIndexForFinals())
        {
            return TournamentReward.TOP0;
        }

        if (battleIndex == GetBattleIndexForThirdPlace())
        {
            return TournamentReward.TOP2;
        }

        return TournamentReward.NONE;
    }

    /// <summary>
    /// The final's loser gets second place, and the third-place loser and every other eliminated
    /// player get the default reward. Semifinal losers get nothing yet because they still play in
    /// battle 0.
    /// </summary>
    public static TournamentReward GetRewardForLoser(int battleIndex)
    {
        if (battleIndex == GetBattleIndexForFinals())
        {
            return TournamentReward.TOP1;
        }

        if (battleIndex == GetBattleIndexForThirdPlace())
        {
            return TournamentReward.BELOW;
        }

        if (DoesLoserGoToThirdPlaceBattle(battleIndex))
        {
            return TournamentReward.NONE;
        }

        return TournamentReward.BELOW;
    }

    /// <summary>
    /// NONE maps to null, meaning there is no bundle to grant; a value outside the enum falls
    /// through the switch and throws.
    /// </summary>
    public static string GetBundleIdOfReward(TournamentReward reward)
    {
        switch (reward)
        {
            case TournamentReward.NONE:
                return null;
            case TournamentReward.TOP0:
                return META_CONTENT_BUNDLE_KEY_REWARD_0;
            case TournamentReward.TOP1:
                return META_CONTENT_BUNDLE_KEY_REWARD_1;
            case TournamentReward.TOP2:
                return META_CONTENT_BUNDLE_KEY_REWARD_2;
            case TournamentReward.BELOW:
                return META_CONTENT_BUNDLE_KEY_REWARD_DEFAULT;
        }

        throw new NotImplementedException();
    }

    public static string GetRewardBundleIdForWinner(int battleIndex)
    {
        var reward                  = GetRewardForWinner(battleIndex);
        var rewardBundleId          = GetBundleIdOfReward(reward);
        return rewardBundleId;
    }

    public static string GetRewardBundleIdForLoser(int battleIndex)
    {
        var reward                  = GetRewardForLoser(battleIndex);
        var rewardBundleId          = GetBundleIdOfReward(reward);
        return rewardBundleId;
    }

    /// <summary>
    /// Copies the public profile fields into a new bracket entry that starts as not busy.
    /// </summary>
    public static TournamentPlayer CreateTournamentPlayer(PublicProfile pub)
    {
        TournamentPlayer player     = new TournamentPlayer();

        player.id           = pub.id;
        player.username     = pub.username;
        player.avatar       = pub.avatar;
        player.flag         = pub.flag;
        player.is_busy      = false;

        return player;
    }

    /// <summary>
    /// Battles stay null, so HaveBattlesBegun reports false until CreateBattles runs. The id is a
    /// fresh GUID string, and the round count is fixed from meta content at creation.
    /// </summary>
    public static ServiceMessages.Tournament InitTournament(Lanes.MetaContentParser metaContent)
    {
        ServiceMessages.Tournament tournament = new ServiceMessages.Tournament();

        tournament.id           = System.Guid.NewGuid().ToString();
        tournament.num_rounds   = GetNumRounds(metaContent);
        tournament.players      = new List<TournamentPlayer>();
        tournament.battles      = null;

        return tournament;
    }

    /// <summary>
    /// Throws unless there are exactly 2^num_rounds players. It picks one scene per round at random
    /// from the comma-separated list, so the same scene can repeat. The lower half of the battle
    /// list starts NOT_READY: the third-place match, the final and every later-round battle. The
    /// upper half holds the first-round battles, which start READY stamped with the current time,
    /// so DoesTournamentNeedRefresh measures their wait from now.
    /// </summary>
    public static void CreateBattles(ServiceMessages.Tournament tournament, Lanes.MetaContentParser metaContent)
    {
        var numPlayers = GetNumPlayers(tournament.num_rounds);

        if (tournament.players.Count != numPlayers)
        {
            throw new Exception();
        }

        var sceneIdsStr         = metaContent.Globals.GetString(META_CONTENT_GLOBAL_KEY_SCENE_ID_LIST);
        var sceneIds            = sceneIdsStr.Split(',');

        tournament.scenes       = new List<TournamentScene>();
        var random              = new System.Random();

        for (int i = 0; i < tournament.num_rounds; i++)
        {
            var scene           = new TournamentScene();

            scene.id            = sceneIds[random.Next(0, sceneIds.Count())]; //choose random scene id
            tournament.scenes.Add(scene);
        }

        tournament.battles      = new List<TournamentBattle>();

        var numBattles          = numPlayers;

        // With 8 players, indices 0-3 start NOT_READY and 4-7 start READY.
        var numNotReadyBattles  = numBattles / 2;
        var numReadyBattles     = numBattles - numNotReadyBattles;

        for (int i = 0; i < numNotReadyBattles; i++)
        {
            var battle          = new TournamentBattle();

            tournament.battles.Add(battle);
            battle.state        = BattleState.NOT_READY;
        }

        var now = GetNow();

        for (int i = numNotReadyBattles; i < numBattles; i++)
        {
            var battle                      = new TournamentBattle();

            tournament.battles   .Add(battle);
            battle.state                    = BattleState.READY;
            battle.in_current_state_since   = now;
        }
    }

    /// <summary>
    /// A tournament counts as begun only once CreateBattles has filled a non-empty list; a null
    /// tournament or a null list gives false.
    /// </summary>
    public static bool HaveBattlesBegun(ServiceMessages.Tournament tournament)
    {
        if (tournament == null)
        {
            return false;
        }

        if (tournament.battles == null)
        {
            return false;
        }

        if (tournament.battles.Count == 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Finished means both last battles, the final and the third-place match, have a recorded
    /// winner.
    /// </summary>
    public static bool HaveBattlesFinished(ServiceMessages.Tournament tournament)
    {
        if (!HaveBattlesBegun(tournament))
        {
            return false;
        }

        var state0 = tournament.battles[GetBattleIndexForFinals()].state;

        if (state0 != BattleState.WON_0 && state0 != BattleState.WON_1)
        {
            return false;
        }

        var state1 = tournament.battles[GetBattleIndexForThirdPlace()].state;

        if (state1 != BattleState.WON_0 && state1 != BattleState.WON_1)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Rebuilds the bracket by replaying results from the seeds upward, then ranks champion,
    /// runner-up and third place first. rounds[k] holds the 2^k players who reached tree level k:
    /// rounds[numRounds] is the seed list, rounds[1] the two finalists and rounds[0] the champion.
    /// Any undecided knockout battle, or an undecided battle 0, throws EntryPointNotFoundException.
    /// It reads battles 2 and 3 and rounds[2], so it needs at least two rounds.
    /// </summary>
    public static List<TournamentPlayer> GetPlayersInWinOrder(ServiceMessages.Tournament tournament)
    {
        var numRounds   = tournament.num_rounds;
        var numBattles  = GetNumPlayers(numRounds); // 2^numRounds btw.
        var nextIndex   = numBattles - 1;
        var rounds      = new List<List<TournamentPlayer>>();

        for (int i = 0; i < numRounds; i++)
        {
            rounds.Add(new List<TournamentPlayer>());
        }
        rounds.Add(new List<TournamentPlayer>(tournament.players));

        // Pairs are taken from the end so battle indices are consumed downwards. With 8 seeds,
        // seeds 6 and 7 meet in battle 7, 4 and 5 in battle 6, down to 0 and 1 in battle 4. The
        // next level pairs these winners in battles 3 and 2, the last pair meets in battle 1, and
        // nextIndex ends at 0.
        for (int round = numRounds - 1; round >= 0; round--)
        {
            var prev    = rounds[round + 1];
            var next    = rounds[round];

            for (int i = prev.Count - 1; i >= 0; i -= 2)
            {
                var player0     = prev[i - 1];
                var player1     = prev[i];
                var battle      = tournament.battles[nextIndex--];
                var player      = (TournamentPlayer)null;

                if (battle.state == BattleState.WON_0)
                {
                    player      = player0;
                }
                else if (battle.state == BattleState.WON_1)
                {
                    player      = player1;
                }
                else
                {
                    throw new System.EntryPointNotFoundException();
                }

                next.Add(player);
            }

            // Winners were appended from the last pair backwards, so reversing restores bracket
            // order and keeps side 0 players at even positions for the next level.
            next.Reverse();
        }

        var winner              = rounds[0][0];

        TournamentPlayer loser1 = null;

        // The runner-up is the final's losing side, since rounds[1][0] played side 0 and
        // rounds[1][1] played side 1.
        if (tournament.battles[1].state == BattleState.WON_0)
        {
            loser1              = rounds[1][1];
        }
        else if (tournament.battles[1].state == BattleState.WON_1)
        {
            loser1              = rounds[1][0];
        }
        else
        {
            throw new System.EntryPointNotFoundException();
        }

        TournamentPlayer loser2 = null;

        // Third place goes to the winner of battle 0. Its side 0 is the loser of battle 2
        // (rounds[2][0] against [2][1]) and its side 1 the loser of battle 3 (rounds[2][2] against
        // [2][3]), matching the sides GetBattleToGoNow assigns.
        if (tournament.battles[0].state == BattleState.WON_0)
        {
            if (tournament.battles[2].state == BattleState.WON_0)
            {
                loser2      = rounds[2][1];
            }
            else if (tournament.battles[2].state == BattleState.WON_1)
            {
                loser2      = rounds[2][0];
            }
            else
            {
                throw new System.EntryPointNotFoundException();
            }
        }
        else if (tournament.battles[0].state == BattleState.WON_1)
        {
            if (tournament.battles[3].state == BattleState.WON_0)
            {
                loser2      = rounds[2][3];
            }
            else if (tournament.battles[3].state == BattleState.WON_1)
            {
                loser2      = rounds[2][2];
            }
            else
            {
                throw new System.EntryPointNotFoundException();
            }
        }
        else
        {
            throw new System.EntryPointNotFoundException();
        }

        // Removing the top three and appending them in reverse before the final Reverse puts
        // winner, runner-up and third first, followed by everyone else in reverse seed order.
        var playersInWinOrder = new List<TournamentPlayer>(tournament.players);

        playersInWinOrder.Remove(winner);
        playersInWinOrder.Remove(loser1);
        playersInWinOrder.Remove(loser2);

        playersInWinOrder.Add(loser2);
        playersInWinOrder.Add(loser1);
        playersInWinOrder.Add(winner);

        playersInWinOrder.Reverse();
        return playersInWinOrder;
    }

    /// <summary>
    /// Searches linearly from the end and returns -1 when the id is absent, or the highest index if
    /// an id appears twice.
    /// </summary>
    private static int GetPlayerIndex(ServiceMessages.Tournament tournament, string playerId)
    {
        var players = tournament.players;

        for (int i = players.Count - 1; i >= 0; i --)
        {
            if (players[i].id == playerId)
            {
                return i;
            }
        }

        return -1; //not found
    }

    /// <summary>
    /// Where a player should be now: the list index of the battle, the side played (0 or 1), and
    /// how many steps past the first round it is, counting the move into the third-place match as
    /// one step.
    /// </summary>
    public class CurrentBattle
    {
        public  int index;
        public  int side;
        public  int round;
    }

    /// <summary>
    /// Follows the player's path from their first-round battle: each win moves to k/2 on side k%2,
    /// and a semifinal loss moves to battle 0 on side k%2. It returns the first READY or
    /// IN_PROGRESS battle on that path. It returns null when the next battle is still NOT_READY,
    /// after any other loss, or once the final or third-place match is decided, so null covers
    /// waiting, eliminated and done alike. It throws if the id is not in players.
    /// </summary>
    public static CurrentBattle GetBattleToGoNow(ServiceMessages.Tournament tournament, string playerId)
    {
        var playerTournamentIndex       = GetPlayerIndex(tournament, playerId);

        if (playerTournamentIndex < 0)
        {
            throw new System.Exception("WHY IS MY NAME NOT ON THE LIST!? THIS IS AN OUTRAGE!");
        }

        var numPlayers                  = GetNumPlayers(tournament.num_rounds);
        var battleIndex                 = GetFirstBattleIndex(playerTournamentIndex, numPlayers);

        var side                        = playerTournamentIndex % 2;
        var round                       = 0;

        while (true)
        {
            var state                   = tournament.battles[battleIndex].state;

            if (state == BattleState.NOT_READY)
            {
                return null;
            }
            else if (state == BattleState.READY)
            {
                break;
            }
            else if (state == BattleState.IN_PROGRESS)
            {
                break;
            }
            else if (state == BattleState.WON_0 || state == BattleState.WON_1)
            {
                if (battleIndex == GetBattleIndexForFinals() || battleIndex == GetBattleIndexForThirdPlace())
                {
                    return null;
                }

                // True when the recorded winning side equals this player's side: WON_0 with side
                // 0, or WON_1 with side 1.
                var won                 = (state == BattleState.WON_0) == (side == 0);

                if (won)
                {
                    round++;
                    // The side in the next battle is this index's parity: winning battle 5 leads
                    // to battle 2 on side 1.
                    side                = battleIndex % 2;
                    battleIndex         = GetWinnersNextBattleIndex(battleIndex);
                }
                else if (DoesLoserGoToThirdPlaceBattle(battleIndex))
                {
                    round++;
                    side                = battleIndex % 2;
                    battleIndex         = GetBattleIndexForThirdPlace();
                }
                else
                {
                    return null;
                }
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        var result                      = new CurrentBattle();

        result.index                    = battleIndex;
        result.side                     = side;
        result.round                    = round;

        return result;
    }

    /// <summary>
    /// Same walk as GetBattleToGoNow, but it answers whether the player has no battle left. It
    /// returns false while a battle on the path is pending, and true after an elimination or once
    /// the final or third-place match is decided. It also returns false before CreateBattles runs.
    /// </summary>
    public static bool HasPlayerFinishedAllBattles(ServiceMessages.Tournament tournament, string playerId)
    {
        if (!HaveBattlesBegun(tournament))
        {
            return false;
        }

        var playerTournamentIndex       = GetPlayerIndex(tournament, playerId);
        var numPlayers                  = GetNumPlayers(tournament.num_rounds);
        var battleIndex                 = GetFirstBattleIndex(playerTournamentIndex, numPlayers);

        var side                        = playerTournamentIndex % 2;

        while (true)
        {
            var state                   = tournament.battles[battleIndex].state;

            if (state == BattleState.NOT_READY)
            {
                return false;
            }
            else if (state == BattleState.READY)
            {
                return false;
            }
            else if (state == BattleState.IN_PROGRESS)
            {
                return false;
            }
            else if (state == BattleState.WON_0 || state == BattleState.WON_1)
            {
                if (battleIndex == GetBattleIndexForFinals() || battleIndex == GetBattleIndexForThirdPlace())
                {
                    return true;
                }

                var won                 = (state == BattleState.WON_0) == (side == 0);

                if (won)
                {
                    side                = battleIndex % 2;
                    battleIndex         = GetWinnersNextBattleIndex(battleIndex);
                }
                else if (DoesLoserGoToThirdPlaceBattle(battleIndex))
                {
                    side                = battleIndex % 2;
                    battleIndex         = GetBattleIndexForThirdPlace();
                }
                else
                {
                    return true;
                }
            }
            else
            {
                throw new NotImplementedException();
            }
        }
    }

    /// <summary>
    /// Finds the opponent in the player's current battle by descending the tree on the other side.
    /// The opposite side names the child battle the opponent came from, and at each child the
    /// recorded winning side leads one level down. At a first-round battle the seed is 2*index -
    /// numBattles + side. With 8 players, seed 2 at battle 5 side 0 flips to side 1, needs no
    /// descent, and gives seed 10-8+1 = 3. Returns null whenever GetBattleToGoNow does.
    /// </summary>
    public static string GetCurrentOpponentId(ServiceMessages.Tournament tournament, string playerId)
    {
        var numPlayers                  = GetNumPlayers(tournament.num_rounds);
        var numBattles                  = numPlayers;

        var battle                      = GetBattleToGoNow(tournament, playerId);

        if (battle == null)
        {
            return null;
        }

        // In the third-place match the opponent lost the other semifinal, so side s means the
        // opponent came from battle 3 - s. The code takes that battle's winning side, and the flip
        // below turns it into the losing side, where the opponent played.
        if (battle.index                                == GetBattleIndexForThirdPlace())
        {
            battle.index                = 3 - battle.side;
            battle.side                 = tournament.battles[battle.index].state == BattleState.WON_1 ? 1 : 0;
        }

        battle.side                     = 1 - battle.side;

        // Descends while the index is not a first-round battle, since first-round indices run from
        // n/2 to n-1. Each step moves into child 2k + side and then follows that child's winner.
        while (battle.index * 2 < numBattles)
        {
            battle.index                = battle.index * 2 + battle.side;
            battle.side                 = tournament.battles[battle.index].state == BattleState.WON_1 ? 1 : 0;
        }

        var playerTournamentIndex       = battle.index * 2 - numBattles + battle.side;
        var opponentId                  = tournament.players[playerTournamentIndex].id;

        return opponentId;
    }

    /// <summary>
    /// Records a result, then readies whatever it unlocks. Only the second of two sibling results
    /// readies their shared next battle, because the check reads the sibling's state. For
    /// semifinals 2 and 3 the same condition also readies battle 0. A result for a battle that is
    /// not READY or IN_PROGRESS throws, so a repeated result is rejected. Example: battle 6 ends
    /// while battle 7 is already WON_1, so battle 3 becomes READY with the current time.
    /// </summary>
    public static void OnBattleResult(ServiceMessages.Tournament tournament, int battleIndex, bool isWinnerSide1)
    {
        var state                       = tournament.battles[battleIndex].state;

        if (! (state == BattleState.READY || state == BattleState.IN_PROGRESS))
        {
            throw new Exception("Got result of a battle that has not started yet!");
        }

        tournament.battles[battleIndex].state = isWinnerSide1 ? BattleState.WON_1 : BattleState.WON_0;

        // The final and the third-place match feed no other battle, and GetSiblingBattleIndex
        // would throw for them.
        if (!IsBattleBeforeFinalAndThirdPlaceBattle(battleIndex))
        {
            return;
        }

        var siblingIndex                = GetSiblingBattleIndex(battleIndex);
        var siblingState                = tournament.battles[siblingIndex].state;

        if (siblingState == BattleState.WON_0 || siblingState == BattleState.WON_1)
        {
            var winnersNextIndex        = GetWinnersNextBattleIndex(battleIndex);
            var battle                  = tournament.battles[winnersNextIndex];

            battle.state                = BattleState.READY;
            battle.in_current_state_since = GetNow();
        }

        if (!DoesLoserGoToThirdPlaceBattle(battleIndex))
        {
            return;
        }

        if (siblingState == BattleState.WON_0 || siblingState == BattleState.WON_1)
        {

            var thirdPlaceIndex         = GetBattleIndexForThirdPlace();
            var battle                  = tournament.battles[thirdPlaceIndex];

            battle.state                = BattleState.READY;
            battle.in_current_state_since = GetNow();
        }
    }

    /// <summary>
    /// True if any READY battle has waited longer than the configured maximum seconds since it
    /// became READY. Battles in any other state, IN_PROGRESS included, are not timed. Returns false
    /// before battles exist.
    /// </summary>
    public static bool DoesTournamentNeedRefresh(ServiceMessages.Tournament tournament, Lanes.MetaContentParser metaContent)
    {
        if (!HaveBattlesBegun(tournament))
        {
            return false;
        }

        var numPlayers                  = GetNumPlayers(tournament.num_rounds);
        var numBattles                  = numPlayers;
        var waitTimeMax                 = metaContent.Globals.GetDouble(META_CONTENT_GLOBAL_KEY_WAIT_MAX_ON_READY_IN_SEC);
        var now                         = GetNow();

        for (int i = numBattles - 1; i >= 0; i --)
        {
            var battle                  = tournament.battles[i];

            if (battle.state != BattleState.READY)
            {
                continue;
            }

            var waitTime                = (now - battle.in_current_state_since).TotalSeconds;

            if (waitTime > waitTimeMax)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Reads the raw globals entry and parses it with DATE_FORMAT under the invariant culture; a
    /// value in any other shape makes ParseExact throw FormatException.
    /// </summary>
    private static System.DateTime GetSeasonFirstDate(Lanes.MetaContentParser metaContent)
    {
        return System.DateTime.ParseExact(metaContent.globals[META_CONTENT_GLOBAL_KEY_FIRST_DATE], DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
    }

    private static System.TimeSpan GetDurSeason(Lanes.MetaContentParser metaContent)
    {
        return System.TimeSpan.FromDays(metaContent.Globals.GetDouble(META_CONTENT_GLOBAL_KEY_DUR_SEASON_IN_DAYS));
    }

    private static System.TimeSpan GetDurActive(Lanes.MetaContentParser metaContent)
    {
        return System.TimeSpan.FromDays(metaContent.Globals.GetDouble(META_CONTENT_GLOBAL_KEY_DUR_ACTIVE_IN_DAYS));
    }

    /// <summary>
    /// Seasons repeat every DUR_SEASON days from the first date, and each opens with DUR_ACTIVE
    /// active days. The position inside the current season is the elapsed ticks modulo the season
    /// length. With 7-day seasons and 5 active days, 16 days after the first date is 2 days in and
    /// active, while 20 days is 6 days in and inactive. A position exactly at the active length
    /// still counts as active, and any time before the first date is inactive.
    /// </summary>
    public static bool IsSeasonActive(Lanes.MetaContentParser metaContent)
    {
        var seasonFirstTime             = GetSeasonFirstDate(metaContent);
        var now                         = GetNow();

        if (now < seasonFirstTime)
        {
            return false;
        }

        var timeSinceSeasonBegan        = now - seasonFirstTime;
        var durSeason                   = GetDurSeason(metaContent);

        var durSinceCurrentSeasonStart  = timeSinceSeasonBegan.Ticks % durSeason.Ticks;
        var durActive                   = GetDurActive(metaContent);

        if (durSinceCurrentSeasonStart > durActive.Ticks)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Active length minus the position within the current season. With 7-day seasons and 5 active
    /// days, 3 days in leaves 2 days, while 6 days in gives minus 1 day, so a negative span means
    /// the inactive part.
    /// </summary>
    public static System.TimeSpan GetSeasonActiveTimeLeft(Lanes.MetaContentParser metaContent)
    {
        var seasonFirstTime             = GetSeasonFirstDate(metaContent);
        var now                         = GetNow();
        var timeSinceSeasonBegan        = now - seasonFirstTime;
        var durSeason                   = GetDurSeason(metaContent);
        var durActive                   = GetDurActive(metaContent);

        var durSinceCurrentSeasonStart  = timeSinceSeasonBegan.Ticks % durSeason.Ticks;
        var timeLeftTicks               = durActive.Ticks - durSinceCurrentSeasonStart;
        var timeLeft                    = System.TimeSpan.FromTicks(timeLeftTicks);

        return timeLeft;
    }

    /// <summary>
    /// Before the first date this is the first date itself; otherwise it is the start of the season
    /// after the current one. With 7-day seasons, 16 days in gives floor(16/7)+1 = 3, so the result
    /// is the first date plus 21 days.
    /// </summary>
    public static System.DateTime GetNextSeasonStartTime(Lanes.MetaContentParser metaContent)
    {
        var nextSeasonTime              = GetSeasonFirstDate(metaContent);
        var now                         = GetNow();

        if (now < nextSeasonTime)
        {
            return nextSeasonTime;
        }

        var durSeason                   = GetDurSeason(metaContent);

        var timeSinceFirst              = now - nextSeasonTime;
        var ticksElapsed                = (int) System.Math.Floor(1.0 * timeSinceFirst.Ticks / durSeason.Ticks) + 1;

        nextSeasonTime = nextSeasonTime.Add(System.TimeSpan.FromTicks(durSeason.Ticks * ticksElapsed));

        if (now > nextSeasonTime)
        {
            nextSeasonTime.Add(durSeason);
        }

        return nextSeasonTime;
    }

    public static int GetSeasonNo(System.DateTime time, Lanes.MetaContentParser metaContent)
    {
        var seasonFirstTime             = GetSeasonFirstDate(metaContent);
        var durSeason                   = GetDurSeason(metaContent);

        return GetSeasonNo(time, seasonFirstTime, durSeason);
    }

    /// <summary>
    /// Zero-based season number by whole-season division, or -1 before the first date. With 7-day
    /// seasons, 16 days in is season 2, and the first date itself is season 0.
    /// </summary>
    public static int GetSeasonNo(System.DateTime time, System.DateTime firstDate, System.TimeSpan durSeason)
    {
        if (time < firstDate)
        {
            return -1;
        }

        var timeSinceFirst              = time - firstDate;
        var result                      = (int) (timeSinceFirst.Ticks / durSeason.Ticks);

        return result;
    }

    /// <summary>
    /// Resets tournament energy to the per-season free amount, replacing rather than adding to it,
    /// when the last refresh fell in a different season from now. A last refresh before the first
    /// date counts as season -1, so it refreshes as soon as seasons have begun. While now is also
    /// before the first date, both numbers are -1 and nothing changes.
    /// </summary>
    public static void UpdateEnergyRefresh(PlayerProfileData profile, Lanes.MetaContentParser metaContent)
    {
        var seasonFirstTime             = GetSeasonFirstDate(metaContent);
        var durSeason                   = GetDurSeason(metaContent);

        var lastRefreshSeasonNo         = GetSeasonNo(profile.last_tournament_energy_refresh, seasonFirstTime, durSeason);
        var timeNow                     = GetNow();
        var nowSeasonNo                 = GetSeasonNo(timeNow, seasonFirstTime, durSeason);

        if (lastRefreshSeasonNo != nowSeasonNo)
        {
            var numFreePerSeason        = metaContent.Globals.GetInt(META_CONTENT_GLOBAL_KEY_NUM_FREE_PER_SEASON);

            profile.last_tournament_energy_refresh = GetNow();
            profile.tournament_energy   = numFreePerSeason;
        }
    }

    /// <summary>
    /// Every time read in this class goes through this server clock, so season checks and wait
    /// checks share one time source.
    /// </summary>
    private static System.DateTime GetNow()
    {
        return CurrentServerTime.Instance.now();
    }
}
}
