/*
 * Runs scripted tutorial battles, with the EGameMode values Tutorial0 to Tutorial4 tuning the
 * setup. Before the match, CreateGameStartInfo temporarily overrides the human's unit levels,
 * reorders the heroes and applies stat modifiers read from globals keyed by tutorial number; it
 * restores the levels in a finally block. Start then builds each player's summoner and towers
 * through a per-player factory and records the frame limit that Finished uses, so Start must run
 * before Finished. A win grants the next reward bundle and marks the tutorial complete, while
 * winner choice and end detection reuse RankedMode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Messages;
using ServiceMessages;
using Lanes;
using InGame.Utils;

namespace Common
{
    internal class TutorialMode : GameMode
    {
        public EGameMode mode;

        /// <summary>
        /// Holds the factory of the player currently being set up in Start. CreatePlayerTowers
        /// reads it, so that call must stay inside the loop, after the assignment.
        /// </summary>
        GameObjectFactory factory = null;
        protected float maxFrames;

        public TutorialMode(EGameMode mode)
        {
            this.mode = mode;
        }

        #region GameMode interface
        public EGameMode Mode
        {
            get { return mode; }
        }

        public void Start(Simulation simulation, GameStartInfo info, ref GameObjectIdCounter objectIdCounter)
        {
            // Converts the seconds limit to frames by dividing by 0.04; for example, 300 becomes
            // 7500.
            maxFrames = simulation.globals.Get("MAX_GAME_DURATION_SECONDS") / 0.04f;

            // create units etc
            foreach (PlayerConfig p in info.playersConfig)
            {
                factory = new GameObjectFactory(simulation, p, ref objectIdCounter);

                GameObject summoner = factory.Create(p.leader, 0);
                summoner.commonZone = true;
                // The chained assignment gives both playerId and the object's id the connection
                // id, so the summoner's gameObjectId equals the connection id.
                summoner.SummonerComponent.playerId = summoner.gameObjectId = p.connection.id;
                summoner.SummonerComponent.player_public_id = p.profile.id;
                summoner.SummonerComponent.factory = factory;

                MinionSpawnerComponent spawner = summoner.MinionSpawnerComponent;
                if (spawner != null)
                {
                    spawner.factory = factory;
                    spawner.minion = p.minion;
                }

                // In Tutorial0 the spawner is configured first and then detached, so the invoker
                // cannot spawn minions; other modes keep it.
                switch (mode)
                {
                    case EGameMode.Tutorial0:
                        // remove Invoker's ability to spawn units
                        if (spawner != null)
                            summoner.MinionSpawnerComponent = null;
                        break;
                }

                simulation.Add(summoner);

                // Towers are created only when the start info carries level data.
                if (info.levelData != null)
                {
                    CreatePlayerTowers(simulation, info.levelData, p);
                }
            }
        }

        void TweakTimes(PlayerConfig p, bool isBot)
        {
            // Clamps the starting auto cooldown to at least one, so 0.3 becomes 1.0 while 2.5
            // stays; this step also applies to bots.
            p.minionSpawnInit.startingAutoCooldown = Math.Max(p.minionSpawnInit.startingAutoCooldown, 1.0f);

            if ( !isBot)
            {
                switch (mode)
                {
                    case EGameMode.Tutorial0:
                        // For the human in Tutorial0, tiers 1 to 3 get zero time while tier 0
                        // keeps its value, so tiers needs at least four entries.
                        p.tiers[1].time = 0;
                        p.tiers[2].time = 0;
                        p.tiers[3].time = 0;
                        break;
                }
            }
        }

        void CreatePlayerTowers(Simulation simulation, Messages.LevelData levelData, Messages.PlayerConfig playerConfig)
        {
            RankedMode.CreatePlayerTowers(simulation, levelData, playerConfig, factory);
        }

        /// <summary>
        /// Depends on maxFrames from Start, which is still 0 before Start runs.
        /// </summary>
        public bool Finished(Simulation simulation)
        {
            return RankedMode.StaticFinished(simulation, maxFrames);
        }

        /// <summary>
        /// Delegates to a fresh RankedMode, so tutorials use the ranked winner rules.
        /// </summary>
        public PlayerTeam GetWinner(Simulation simulation)
        {
            return new RankedMode().GetWinner(simulation);
        }

        public LanePlayer CreateBot(
            MetaContentParser metaContent, int bot_id, int seed, PlayerTeam team, IEnumerable<LanePlayer> players, bool victim, ServiceMessages.BattleConfig battleConfig)
        {            
            // Skill and heroes come from globals keyed by tutorial number, such as
            // TUTORIAL2_BOT_SKILL, and fall back to 1 and a built-in team.
            int bot_skill = metaContent.Globals.GetInt(string.Format("TUTORIAL{0}_BOT_SKILL", TutorialNumber), 1);
            // Spaces and line breaks are stripped before splitting on commas, so "A, B\n" yields
            // the two names A and B.
            string[] heroes = InGame.Utils.TextUtils.RemoveChars(
                metaContent.Globals.GetString(string.Format("TUTORIAL{0}_BOT_TEAM", TutorialNumber), "FireDragon, DangerGirl, RobVulcano, ThorB, Cyclops"), ' ', '\n', '\r')
                .Split(new char[] { ',' });
            // The bot's random seed is drawn fresh from 0 to 999 on each call.
            BotTutorial bot = new BotTutorial(
                metaContent,
                bot_id,
                new Random().Next(0, 1000),
                team,
                bot_skill,
                heroes);

            // In Tutorial0 and Tutorial1, bots are capped at the Unit3 tier with two and three
            // units respectively and may use powerups; other modes keep BotTutorial's own
            // settings.
            switch (mode)
            {
                case EGameMode.Tutorial0:
                    bot.maxTierSpawn = UnitType.Unit3;
                    bot.maxUnitsSpawned = 2;
                    bot.allowPowerup = true;
                    break;

                case EGameMode.Tutorial1:
                    bot.maxTierSpawn = UnitType.Unit3;
                    bot.maxUnitsSpawned = 3;
                    bot.allowPowerup = true;
                    break;
            }

            return bot;
        }

        public Messages.GameStartInfo CreateGameStartInfo(Random random, BattleConfig battleConfig, List<LanePlayer> lanePlayers, ContentParser content = null, MetaContentParser metacontent = null)
        {
            if (content == null)
                content = ContentParser.Create();

            if (metacontent == null)
                metacontent = MetaContentParser.Create();

            GameStartInfo startInfo = new GameStartInfo();
            startInfo.rseed = random.Next();

            string sceneId = battleConfig.sceneId;
            // Both "<und>" and "Tutorial" select the Tutorial scene; any other id is looked up
            // exactly as given.
            if (battleConfig.sceneId == "<und>" || battleConfig.sceneId == "Tutorial")
                sceneId = "Tutorial";
            startInfo.levelData = (Messages.LevelData)metacontent.scenes[sceneId];

            foreach (var player in lanePlayers)
            {
                bool isBot = player.IsBot();
                // Bots and humans both end up calling GetArmy; only the human's hero order is
                // changed below.
                ServiceMessages.Army army = !isBot ? GetPlayerArmy(player) : ((player as LanePlayer).GetArmy());

                if (!isBot)
                {
                    // they need different order - because game engine gets first hero as leader
                    int[] leaderOrder = new int[] { 0, 1, 2, 3, 4 };

                    // Tutorial1, Tutorial3 and Tutorial4 rearrange positions 1 to 3, while
                    // positions 0 and 4 hold 0 and 4 in every order; other modes use the identity
                    // order.
                    switch (mode)
                    {
                        case EGameMode.Tutorial1:
                            leaderOrder = new int[] { 0, 1, 3, 2, 4 };
                            break;

                        case EGameMode.Tutorial3:
                            leaderOrder = new int[] { 0, 2, 3, 1, 4 };
                            break;

                        case EGameMode.Tutorial4:
                            leaderOrder = new int[] { 0, 3, 1, 2, 4 };
                            break;
                    }

                    army.heroes = army.heroes.Permutation(leaderOrder).ToList();
                }

                // temporary level modifications
                Dictionary<string, Level> originalLevels = null;
                // The finally block restores the profile's unit levels even if building the player
                // config or parsing modifiers throws.
                try
                {
                    if (!isBot)
                        originalLevels = ChangeLevels(player, originalLevels);

                    // PlayerConfig
                    PlayerConfig playerConfig = RankedMode.CreatePlayerConfig(player, army, content, metacontent, battleConfig, startInfo.levelData, false);
                    {
                        // Modifier keys combine the tutorial number and the side: for example,
                        // TUTORIAL2_PLAYER_MODIFIERS for the human and
                        // TUTORIAL2_BOT_MODIFIERS_INVOKER for the bot's leader.
                        List<Messages.StatModifier> playerModifiers = StatsComponent.ParseModifiers(Parameter.Split(metacontent.Globals.GetString( string.Format("TUTORIAL{0}_{1}_MODIFIERS", TutorialNumber, (!isBot ? "PLAYER" : "BOT")), string.Empty )), false);
                        List<Messages.StatModifier> invokerModifiers = StatsComponent.ParseModifiers(Parameter.Split(metacontent.Globals.GetString( string.Format("TUTORIAL{0}_{1}_MODIFIERS_INVOKER", TutorialNumber, (!isBot ? "PLAYER" : "BOT")), string.Empty )), false);
                        // Player modifiers reach every unit plus the tower and minion
                        // descriptions; the invoker list applies only to the leader.
                        foreach (var u in playerConfig.units.Union(new UnitDescription[] { playerConfig.tower, playerConfig.minion }))
                            StatsComponent.Modify(playerModifiers, ref u.stats, u.stats, null);
                        StatsComponent.Modify(invokerModifiers, ref playerConfig.leader.stats, playerConfig.leader.stats, null);

                        TweakTimes(playerConfig, isBot);

                        startInfo.playersConfig.Add(playerConfig);
                    }
                }
                finally
                {
                    if (originalLevels != null)
                        RestoreLevels(player, originalLevels);
                }
            }

            startInfo.levelData = (Messages.LevelData)metacontent.scenes[sceneId];
            // A Dictionary's Keys and Values enumerate in matching order, so globalParams[i] pairs
            // with globalValues[i].
            startInfo.globalParams = new List<string>(content.globals.Keys);
            startInfo.globalValues = new List<float>(content.globals.Values);

            return startInfo;
        }

        /// <summary>
        /// Holds the saved level and power of one profile unit while tutorial levels are in effect.
        /// </summary>
        struct Level
        {
            internal int level;
            internal int power;
        }

        Dictionary<string, Level> ChangeLevels(LanePlayer player, Dictionary<string, Level> originalLevels)
        {
            // Tutorial0 to Tutorial4 map to levels 100 to 104, so Tutorial3 gives 103; any other
            // mode uses 1. Every unit with a level above 0 gets that level and power 1, and its
            // previous values are recorded under its name.
            int level = 1;
            switch (mode)
            {
                case EGameMode.Tutorial0:
                    level = 100;
                    break;

                case EGameMode.Tutorial1:
                    level = 101;
                    break;

                case EGameMode.Tutorial2:
                    level = 102;
                    break;

                case EGameMode.Tutorial3:
                    level = 103;
                    break;

                case EGameMode.Tutorial4:
                    level = 104;
                    break;
            }

            originalLevels = new Dictionary<string, Level>();
            foreach (var u in player.GetProfile().units.Where(unit => unit.level > 0))
            {
                originalLevels[u.name] = new Level { level = u.level, power = u.power_level };

                u.level = level; u.power_level = 1;
            }

            return originalLevels;
        }

        void RestoreLevels(LanePlayer player, Dictionary<string, Level> originalLevels)
        {
            // Only units recorded by ChangeLevels are touched. If two units share a name, both
            // receive the values saved last under that name.
            foreach (var u in player.GetProfile().units.Where(u => originalLevels.ContainsKey(u.name)))
            {
                Level l = originalLevels[u.name];
                u.level = l.level; u.power_level = l.power;
            }
        }

        ServiceMessages.Army GetPlayerArmy(LanePlayer player)
        {
            return player.GetArmy();
        }

        internal int TutorialNumber
        {
            // Reads the last character of the mode's name, so Tutorial3 gives 3; a name that does
            // not end in a digit makes int.Parse throw.
            get { return int.Parse(mode.ToString().Last().ToString()); }
        }

        public void UpdateWinnerProfile(PlayerProfileData profile
                                    , MetaContentParser metaContent
                                    , Simulation simulation
                                    , PlayerTeam team
                                    )
        {
            // dialog
            string BUNDLE = string.Format("TUTORIAL_{0}_BUNDLE", TutorialNumber+1); //  +1 because tutorial dialog comes before tutorial fight
            // For example, Tutorial2 reads TUTORIAL_3_BUNDLE. No reward is given when the key is
            // missing or empty, or when it names an unknown bundle.
            string bundleId = metaContent.Globals.GetString(BUNDLE, null);
            if ( !string.IsNullOrEmpty(bundleId) && metaContent.bundles.ContainsKey(bundleId))
            {
                Bundle reward = metaContent.bundles[bundleId];
                Model.Profile.Reward(reward, profile, metaContent, string.Empty);
            }

            // Stats
            int tutorial = 0;

            // Marks the matching battle complete and sets the index sent with Campaign.Fight. For
            // modes outside Tutorial0 to Tutorial4, nothing is marked and 0 is sent.
            switch (this.mode)
            {
                case EGameMode.Tutorial0:
                    profile.completed_tutorials.Add("FirstBattle");
                    tutorial = 0;
                    break;

                case EGameMode.Tutorial1:
                    profile.completed_tutorials.Add("SecondBattle");
                    tutorial = 1;
                    break;

                case EGameMode.Tutorial2:
                    profile.completed_tutorials.Add("ThirdBattle");
                    tutorial = 2;
                    break;

                case EGameMode.Tutorial3:
                    profile.completed_tutorials.Add("FourthBattle");
                    tutorial = 3;
                    break;

                case EGameMode.Tutorial4:
                    profile.completed_tutorials.Add("FifthBattle");
                    tutorial = 4;
                    break;
            }

            if ( tutorial >= 0 )
                ClientSession.instance.Send("Campaign.Fight", tutorial.ToString());

            // Quest triggers and unit-usage counting run on every win, whether or not a bundle was
            // granted.
            QuestTrigger.OnFinish(simulation, profile, metaContent, true);

            RankedMode.CountUnitUsage(profile);
        }

        public void UpdateLoserProfile(PlayerProfileData profile
                                    , MetaContentParser metaContent
                                    , Simulation simulation
                                    , PlayerTeam team
                                    )
        {
            // A loss only updates unit usage; no reward or completion is recorded.
            RankedMode.CountUnitUsage(profile);
        }

        public void UpdateELO(IEnumerable<LanePlayer> players, PlayerTeam winnerTeam, Simulation simulation, MetaContentParser metaContent)
        {
            // nothing
        }

        public void UpdateDrawProfile(PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation, PlayerTeam team)
        {
            RankedMode.CountUnitUsage(profile);
        }

        #endregion
    }
}
