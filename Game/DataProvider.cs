/*
 * Collects match-end data for the local player and the opponent and exposes it as read-only
 * properties, with flags that pick which result screen to show. Start waits for the game manager's
 * start info, calls Populate, then refreshes every PropertyBinding below this object so bound UI
 * reads the filled values. Populate decides which config is the player, copies each profile
 * through FillPlayer and, when a game result exists, sets the win flags, Elo delta and
 * invoker-destroyed flag. Most properties read player or enemy directly, so they are only
 * meaningful after Populate has run.
 */
using Common;
using Messages;
using Model;
using ServiceMessages;
using Tournament = Model.Tournament;
using SkullBox = Model.SkullBox;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class DataProvider : MonoBehaviour
{
    [Serializable]
    public class Player
    {
        public string name;
        public int rank;
        public string elo;
        public string skulls;
        public string flag;
        public string public_id;
        public string avatar;
        public Season.AvatarBorder avatarBorder;
        public string elo_delta;
        public bool won;
    }

    public Player player;
    public Player enemy;

    public string PlayerName { get { return player.name; } }
    public string PlayerRank { get { return player.rank.ToString(); } }
    public string PlayerRankIcon { get { return Rank.GetSprite(player.rank); } }
    public string PlayerRankRomanNumber { get { return Rank.ConvertRankToRomanNumbers(player.rank); } }
    public string PlayerElo { get { return player.elo; } }
    public string PlayerEloDelta { get { return player.elo_delta; } }
    public string PlayerFlag { get { return player.flag.ToLower(); } }
    public string PlayerPublicId { get { return player.public_id; } }
    public string PlayerAvatar { get { return player.avatar; } }
    public Model.Season.AvatarBorder PlayerAvatarBorder { get { return player.avatarBorder; } }
    public string PlayerSkulls { get { return player.skulls; } }
    public bool PlayerSkullsFull { get { return skullBoxFull; } }
    public bool PlayerSkullsNotFull { get { return !skullBoxFull; } }
    public bool PlayerWonAndSkullsNotFull { get { return player.won && !skullBoxFull; } }
    public bool PlayerLoseOrSkullsFull { get { return !player.won || skullBoxFull; } }
    public bool PlayerWon { get { return player.won; } }


    public string EnemyName { get { return enemy.name; } }
    public string EnemyRank { get { return enemy.rank.ToString(); } }
    public string EnemyRankIcon { get { return Rank.GetSprite(enemy.rank); } }
    public string EnemyRankRomanNumber { get { return Rank.ConvertRankToRomanNumbers(enemy.rank); } }
    public string EnemyElo { get { return enemy.elo; } }
    public string EnemyFlag { get { return enemy.flag.ToLower(); } }
    public string EnemyPublicId { get { return enemy.public_id; } }
    public string EnemyAvatar { get { return enemy.avatar; } }
    public Model.Season.AvatarBorder EnemyAvatarBorder { get { return enemy.avatarBorder; } }
    public string EnemySkulls { get { return enemy.skulls; } }
    public bool EnemyWon { get { return enemy.won; } }

    /// <summary>
    /// Each won flag is set only from the result's winner team, so a result naming neither team
    /// leaves both false and reads as a draw.
    /// </summary>
    public bool GameDraft { get => !player.won && !enemy.won; }

    private bool invokerDestroyed;
    public bool InvokerDestroyed { get => invokerDestroyed; }

    /// <summary>
    /// True for any decided match that did not end with an invoker destroyed, whichever side won.
    /// </summary>
    public bool VictoryByPoints { get => !invokerDestroyed && !GameDraft; }

    public bool ModeHasRewards { get => Common.EGameModeUtils.GivesBoxes(GameManager.NextGameMode); }
    public bool ShowsRanks { get => Common.EGameModeUtils.ShowsRanks(GameManager.NextGameMode); }

    public bool ShowResultChampion { get => HasWonTournament(); }
    /// <summary>
    /// Victory is hidden when the champion screen applies, so champion and victory are never both
    /// true.
    /// </summary>
    public bool ShowResultVictory { get => PlayerWon && !HasWonTournament(); }
    public bool ShowResultLose { get => EnemyWon; }
    public bool ShowResultDraw { get => GameDraft; }
    
    /// <summary>
    /// True only in tournament mode, when the player won, and when the player's current battle from
    /// the tournament data is the finals battle.
    /// </summary>
    bool HasWonTournament()
    {
        if(GameManager.NextGameMode != EGameMode.Tournament)
        {
            return false;
        }

        if(!PlayerWon)
        {
            return false;
        }

        Tournament.CurrentBattle playerBattle = Tournament.GetBattleToGoNow(PanelTournamentManager.data, PlayerProfile.Instance.data.pub.id);
        if (playerBattle.index != Tournament.GetBattleIndexForFinals())
        {
            return false;
        }

        return true;
    }

    bool skullBoxFull;

    IEnumerator Start()
    {
        // Holds off until the GameManager instance exists and has game info, since Populate reads
        // both.
        yield return new WaitUntil(() => GameManager.Instance && GameManager.Instance.gameInfo != null);
        Populate(GameManager.Instance.gameInfo);

        var bindings = GetComponentsInChildren<PropertyBinding>(true);
        foreach(var binding in bindings)
        {
            // A badly connected binding is logged with its object path but is still updated.
            if(binding.source == null || binding.target == null || !binding.source.isValid || !binding.target.isValid)
            {
                Debug.LogError(string.Format("{0}: Component PropertyBinding not properly connected.", InGame.Utils.UnityUtils.GameObjectPath(binding.transform)));
            }
            binding.UpdateTarget();
        }
    }

    public void Populate(GameStartInfo info)
    {
        PublicProfile localProfile = PlayerProfile.Instance.data.pub;
        // First throws if no config has an id different from the local one, and the next line
        // throws likewise if no config differs from the enemy's id.
        PlayerConfig enemyConfig = info.playersConfig.Where(p => p.profile.id != localProfile.id).First();
        PlayerConfig playerConfig = info.playersConfig.Where(p => p.profile.id != enemyConfig.profile.id).First();
        // The swap applies only when playerConfig is not the local profile; then a Blue
        // playerConfig trades places with the enemy so the Blue config ends up on the enemy side.
        if (playerConfig.profile.id != localProfile.id && playerConfig.connection.team == PlayerTeam.Blue)
        {
            PlayerConfig tmp = playerConfig;
            playerConfig = enemyConfig;
            enemyConfig = tmp;
        }

        FillPlayer(enemyConfig.profile, enemy, ScoreController.Side.Opponent, enemyConfig.connection.team);
        FillPlayer(playerConfig.profile, player, ScoreController.Side.Player, playerConfig.connection.team);
        
        if (GameManager.Instance && GameManager.Instance.GameResult != null)
        {
            int eloDelta = GameManager.Instance.GameResult.eloDelta;
            // Positive deltas get a plus sign: 12 becomes +12, -5 stays -5 and 0 stays 0.
            player.elo_delta = (Math.Sign(eloDelta) <= 0 ? string.Empty : "+") + eloDelta.ToString();
            player.won = playerConfig.connection.team == GameManager.Instance.GameResult.winner;
            enemy.won = enemyConfig.connection.team == GameManager.Instance.GameResult.winner;

            invokerDestroyed = GameManager.Instance.GameResult.invokerDestroyed;
        }

        // Read from the local profile data rather than from either Player, so the skull flags
        // always describe the local player.
        skullBoxFull = SkullBox.IsBoxFull(PlayerProfile.Instance.data, Lanes.Content.Parser);
    }

    /// <summary>
    /// Writes into the Player passed in, which the parameter name shadows from the field, so the
    /// same method fills both the player and the enemy.
    /// </summary>
    private void FillPlayer(PublicProfile profile, Player player, ScoreController.Side side, PlayerTeam team)
    {
        player.name = profile.username;
        player.rank = profile.rank;
        player.elo = profile.elo.ToString();
        player.flag = profile.flag;
        player.public_id = profile.id;
        player.avatar = profile.avatar;
        player.avatarBorder = profile.avatar_border;
        if (GameManager.Instance && GameManager.Instance.GetSimulation() != null)
        {
            Simulation simulation = GameManager.Instance.GetSimulation();
            // Searches both the active objects and the simulation pool for this team's invoker;
            // skulls become its current score as text.
            Common.GameObject invoker = simulation.GetObjects().Union(simulation.GetPool()).Where(u => u.unitType == UnitType.Invoker && u.team == team).FirstOrDefault();
            // With no simulation or no invoker, skulls keep whatever value they already had.
            if (invoker == null)
            {
                return;
            }
            player.skulls = invoker.ScoreComponent.GetScore().ToString();
        }
    }
}
