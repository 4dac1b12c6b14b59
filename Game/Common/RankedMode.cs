/*
 * Runs the rules of a ranked lane battle on a Simulation. StaticCreateGameStartInfo turns the lane
 * players into a GameStartInfo: the scene, the shuffled armies, a PlayerConfig per player and the
 * bonus spawn tasks. Start then spawns each leader and its team's towers, and Finished and
 * GetWinner decide when the match ends and who won. After the match, UpdateELO and the
 * Update*Profile methods apply Elo, rewards, quest triggers and unit usage to profiles. CreateBot
 * and CreateReplacementBot build bot players, and GetBotArmyForHuman and MimicProfile size a bot
 * to the human it faces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InGame.Utils;
using ServiceMessages;
using Lanes;
using Messages;

namespace Common
{
	using System.Text;
	using LevelData = Messages.LevelData;

	/// <summary>
	/// ReplayMode derives from this class and overrides Mode and the three profile updates.
	/// </summary>
	public class RankedMode : GameMode
	{
		/// <summary>
		/// CreateBot uses this as both the lowest and the highest bot skill when no human player is
		/// found.
		/// </summary>
		public const int DEFAULT_SKILL = 4;
		/// <summary>
		/// Start sets this frame limit. Finished compares the current frame with it, so Start must
		/// run before Finished is asked.
		/// </summary>
		protected float maxFrames;
	
		public virtual EGameMode Mode
		{
			get { return EGameMode.Ranked; }
		}



		public virtual void Start(Simulation simulation, GameStartInfo info, ref GameObjectIdCounter objectIdCounter)
		{
			// Dividing seconds by 0.04 gives a frame count: a 120 second limit becomes 3000
			// frames.
			maxFrames = simulation.globals.Get("MAX_GAME_DURATION_SECONDS") / 0.04f;
		    foreach (PlayerConfig c in info.playersConfig)
		    {                
                // Each player gets a separate factory. objectIdCounter is passed by ref, so any
                // change the constructor makes to it carries over to the next player's factory.
                GameObjectFactory factory = new GameObjectFactory(simulation, c, ref objectIdCounter);
                
                GameObject leader = factory.Create(c.leader, 0);
                leader.commonZone = true;
                // The leader's playerId and gameObjectId both become the connection id, which ties
                // the spawned object to its player.
                leader.SummonerComponent.playerId = leader.gameObjectId = c.connection.id;
                leader.SummonerComponent.player_public_id = c.profile.id;
		        leader.SummonerComponent.factory = factory;

                // The factory and minion description are set only on leaders that have a
                // MinionSpawnerComponent.
                var spawner = leader.MinionSpawnerComponent;
                if (spawner != null)
                {
		            spawner.factory = factory;
					spawner.minion = c.minion;
		        }

		        simulation.Add(leader);

                // Towers are placed only when the start info carries level data.
                // StaticCreateGameStartInfo always fills it from metacontent.scenes.
                if (info.levelData != null)
					CreatePlayerTowers(simulation, info.levelData, c, factory);
            }
		}

		public static void CreatePlayerTowers(Simulation simulation, LevelData levelData, PlayerConfig playerConfig, GameObjectFactory factory)
        {
	        foreach (var tower in levelData.towers)
	        {
		        // A level tower belongs to a player when its int team equals the player's team
		        // cast to int. Towers of the other team are skipped here and placed in that
		        // player's pass.
		        if (tower.team != (int)playerConfig.connection.team)
			        continue;

		        float posx = tower.posx;
		        var go = factory.Create(playerConfig.tower, tower.lane, -1, posx);

				simulation.Add(go);
			}
        }

		public bool Finished(Simulation simulation)
        {
            return StaticFinished(simulation, maxFrames);
        }

        /// <summary>
        /// The match ends as soon as any invoker has health at or below 0, when either team has no
        /// invoker left, or once the frame passes maxFrames. Example: one Red invoker at 0 health
        /// ends it at once, whatever the frame.
        /// </summary>
        public static bool StaticFinished(Simulation simulation, float maxFrames)
        {
			int red = 0;
	        int green = 0;
			
			foreach (GameObject go in simulation.GetObjectsByType(GameObjectType.Invoker))
			{
				if (go.health <= 0)
						return true;
				
				if (go.team == PlayerTeam.Red)
					red ++;
				else if (go.team == PlayerTeam.Blue)
					green ++;
	        }

	        // The counter named green counts Blue invokers. Invokers of any other team are counted
	        // in neither.
	        return red == 0 || green == 0 || simulation.GetFrame() > maxFrames;
        }

		/// <summary>
		/// Red is checked first, so if HasWin held for both teams Red would be returned. If neither
		/// wins, the result is PlayerTeam.None.
		/// </summary>
		public virtual PlayerTeam GetWinner(Simulation simulation)
        {
			if (HasWin(simulation, PlayerTeam.Red))
				return PlayerTeam.Red;

			if (HasWin(simulation, PlayerTeam.Blue))
				return PlayerTeam.Blue;

			return PlayerTeam.None;
		}

		/// <summary>
		/// Compares only the first invoker of the team with the first invoker of any other team. A
		/// missing opponent means a win, and a missing own invoker means no win.
		/// </summary>
		public static bool HasWin(Simulation simulation, PlayerTeam team)
        {
	        // 2v2, just check first
			GameObject me = simulation.GetObjectsByType(GameObjectType.Invoker).Where(o => o.team == team).FirstOrDefault();
			GameObject opp = simulation.GetObjectsByType(GameObjectType.Invoker).Where(o => o.team != team).FirstOrDefault();

			if (opp == null)
				return true;

			if (me == null)
				return false;

			// The comparison is strict, so equal scores give false for both teams and GetWinner
			// returns None.
			return me.ScoreComponent.GetScore() > opp.ScoreComponent.GetScore();
        }

		/// <summary>
		/// Bot skill follows the first non-bot player's rank from metaContent.ranks. A victim bot
		/// gets that rank's victim skill range, and any other bot gets regular_skill for both
		/// bounds.
		/// </summary>
		public virtual LanePlayer CreateBot(MetaContentParser metaContent, int bot_id, int seed, PlayerTeam team, IEnumerable<LanePlayer> players, bool victim, BattleConfig battleConfig)
		{
			int min_skill = DEFAULT_SKILL;
			int max_skill = min_skill;
			LanePlayer player = players.FirstOrDefault(p => !p.IsBot());

			if (player == null)
			    return new Bot(metaContent, bot_id, seed, team, min_skill, max_skill);

			// ranks is keyed by the rank's string form, so a rank with no entry in that table
			// throws here.
			min_skill = victim ? metaContent.ranks[player.GetProfile().pub.rank.ToString()].victim_skill_min : metaContent.ranks[player.GetProfile().pub.rank.ToString()].regular_skill;
			max_skill = victim ? metaContent.ranks[player.GetProfile().pub.rank.ToString()].victim_skill_max : metaContent.ranks[player.GetProfile().pub.rank.ToString()].regular_skill;

			Bot bot = new Bot(metaContent, bot_id, seed, team, min_skill, max_skill, GetBotArmyForHuman(player.GetProfile(), metaContent));
			MimicProfile(metaContent, player.GetProfile(), bot.GetProfile());

			return bot;
		}

	    private const int MIN_BOT_UNITS_COUNT = 4;

		/// <summary>
		/// Builds a squad of five names. First comes a random invoker, then three regular heroes,
		/// then a titan. All are drawn from the human's unit count worth of unlock order entries,
		/// read at one random token index.
		/// </summary>
		private List<string> GetBotArmyForHuman(PlayerProfileData human, MetaContentParser metacontent)
		{
			var rnd = new Random();

			// Get human units count
			var humanUnits = human.units.Where(u => u.level > 0).Count();

		    // At moment all data is in the level 1. Bot army should be determined by unlock order list of tokens
		    int tokenIndex = Math.Abs(rnd.Next()) % metacontent.unlockOrder.First().tokens.Count;

			// Create bot available units list
			List<UnitData> units = new List<UnitData>();
		    // Only as many unlock order entries are used as the human has units above level 0.
		    // Example: a human with 3 leveled units and 8 unlock entries gives the bot 3 candidate
		    // units.
		    var botUnitsCount = Math.Min(humanUnits, metacontent.unlockOrder.Count);
		    for (var i = 0; i < botUnitsCount; ++i)
		        units.Add(metacontent.unitsData[metacontent.unlockOrder[i].tokens[tokenIndex]]);

			// Pick 3 heroes and a titan
			List<string> names = new List<string>();

		    // First unit is original
		    names.Add(units
		        .Where(u => u.category == UnitCategory.Invoker && !u.disabled)
		        .Select(u => u.id)
		        .ElementAtChecked(rnd.Next()));

		    // Adds regular heroes until the squad holds MIN_BOT_UNITS_COUNT names: the invoker
		    // plus three heroes. Names already chosen are excluded from each draw.
		    while (names.Count < MIN_BOT_UNITS_COUNT)
		    {
			    var regularUnitsFromSameIndex = units
				    .Where(u => u.category.IsRegularHero() && !u.disabled && !names.Contains(u.id));

				// If the drawn hero is epic, or a tank, and enough candidates without that trait
				// remain to fill the squad, every unit with that trait is removed from units.
				// Later draws then exclude them, while the drawn hero stays in the squad. Example:
				// 1 name chosen and 5 non-epic candidates, 5 + 1 >= 4, so epics are dropped.
				var unit = regularUnitsFromSameIndex.ElementAtChecked(rnd.Next());

				// No more than one epic in a 4 heroes squad
			    if (unit.rarity == Rarity.Epic && regularUnitsFromSameIndex.Where(u => u.rarity != Rarity.Epic).Count() + names.Count >= 4)
				    units.RemoveAll(u => u.rarity == Rarity.Epic);

			    // No more than one tank in a 4 heroes squad
			    if (unit.category == UnitCategory.Tank && regularUnitsFromSameIndex.Where(u => u.category != UnitCategory.Tank).Count() + names.Count >= 4)
				    units.RemoveAll(u => u.category == UnitCategory.Tank);

                names.Add(unit.id);
            };
		    
            // Picks a random titan last, after the regular heroes.
            names.Add(units
				.Where(u => u.category.IsTitan() && !u.disabled)
				.Select(u => u.id)
				.ElementAtChecked(rnd.Next()));
		    
		    return names;
		}

		private void MimicProfile(MetaContentParser metacontent, PlayerProfileData origin, PlayerProfileData target)
		{
			var rnd = new Random();
			target.pub.rank = origin.pub.rank;

			// The bot's elo comes from Utils.RandomNormal, using BOTS_ELO_DEVIATION and the
			// human's elo capped at BOTS_MAX_ELO. The result is truncated to int and raised to at
			// least 0.
			target.pub.elo = Math.Max(0, (int)Utils.RandomNormal(rnd, 
				metacontent.Globals.GetFloat("BOTS_ELO_DEVIATION"), 
				Math.Min(origin.pub.elo, metacontent.Globals.GetFloat("BOTS_MAX_ELO"))));
	
			// XP comes from the same call with a tenth of the human's XP and the human's XP.
			target.pub.xp = (int)Utils.RandomNormal(rnd, origin.pub.xp * 0.1f, origin.pub.xp);

			// Pairs the heroes by army slot: the target's hero at index i takes the level of the
			// origin's hero at index i. power_level is also set from level.
			for (int i = 0; i < target.armies[target.currentArmy].heroes.Count; i+=1)
			{
				string name = target.armies[target.currentArmy].heroes[i];
				Unit heroToMimic = origin.units.Where(u => u.name == origin.armies[origin.currentArmy].heroes[i]).FirstOrDefault();
				Unit heroToMimic2 = target.units.Where(u => u.name == name).First();

				if (heroToMimic == null || heroToMimic2 == null)
				{
					continue;
				}

				heroToMimic2.level = heroToMimic.level;
				heroToMimic2.power_level = heroToMimic.level;
            }
		}

		public LanePlayer CreateReplacementBot(MetaContentParser metaContent, LanePlayer player)
		{
            // The seed is the player id plus the first value of a Random seeded with 0, so a given
            // player id always yields the same replacement bot seed.
            var random = new Random(player.GetId() + new Random(0).Next());
		    return new Bot(metaContent, random.Next(), 4, 4, player, EGameMode.Ranked);
		}

		public virtual void UpdateWinnerProfile(PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation, PlayerTeam team)
		{
            // Order matters: the reward is granted first, then last_wins, quests and usage are
            // updated, and Model.Rank.Validate runs last on the updated profile.
            Bundle reward = metaContent.bundles[metaContent.Globals.GetString("BATTLE_WIN_REWARD")];
            Model.Profile.Reward(reward, profile, metaContent, string.Empty);
            UpdateLastWins(profile, true);
            QuestTrigger.OnFinish(simulation, profile, metaContent, true);
			CountUnitUsage(profile);

            Model.Rank.Validate(profile, metaContent);
        }

		/// <summary>
		/// Adds one use to each unit in the current army. If currentArmy is not a valid index, the
		/// profile is left unchanged.
		/// </summary>
		public static void CountUnitUsage(PlayerProfileData profile)
		{
			if (profile.armies.Count <= profile.currentArmy)
				return;
			
			foreach (string hero in profile.armies[profile.currentArmy].heroes)
			{
				// Looks up each hero name in both the regular units and totem_units, and updates
				// the first match. Names with no match are skipped.
				Unit unit = profile.units.Union(profile.totem_units).Where(o => o.name == hero).FirstOrDefault();
				if (unit != null)
					unit.times_used ++;
			}
		}

		private void UpdateLastWins(PlayerProfileData profile, bool victory)
		{
			profile.pub.last_wins.Add(victory);
			// Keeps only the ten most recent results, with the oldest at index 0. Example: an 11th
			// entry evicts the entry at index 0.
			while (profile.pub.last_wins.Count > 10)
			{
				profile.pub.last_wins.RemoveAt(0);
			}
		}

		public virtual void UpdateLoserProfile(PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation, PlayerTeam team)
        {
            Bundle reward = metaContent.bundles[metaContent.Globals.GetString("BATTLE_LOSE_REWARD")];
		    Model.Profile.Reward(reward, profile, metaContent, string.Empty);

            QuestTrigger.OnFinish(simulation, profile, metaContent, false);
            UpdateLastWins(profile, false);
            CountUnitUsage(profile);

            Model.Rank.Validate(profile, metaContent);
        }

		/// <summary>
		/// Unlike a win or a loss, a draw gets its own reward and quest call but does not touch
		/// last_wins and skips Model.Rank.Validate.
		/// </summary>
		public virtual void UpdateDrawProfile(PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation, PlayerTeam team)
		{
            Bundle reward = metaContent.bundles[metaContent.Globals.GetString("BATTLE_DRAW_REWARD")];
            Model.Profile.Reward(reward, profile, metaContent, string.Empty);
			QuestTrigger.OnFinish(simulation, profile, metaContent, false);
			CountUnitUsage(profile);
		}

		public void UpdateELO(IEnumerable<LanePlayer> players, PlayerTeam winnerTeam, Simulation simulation, MetaContentParser metaContent)
		{
			// A draw leaves every elo unchanged.
			if (winnerTeam == PlayerTeam.None)
				return;

		    // Only the first player on the winning team and the first player on any other team are
		    // rated.
		    var winnerPlayer = (from player in players where player.GetTeam() == winnerTeam select player).FirstOrDefault();
		    int winnerOriginalElo = winnerPlayer.GetProfile().pub.elo;

            var loserPlayer = (from player in players where player.GetTeam() != winnerTeam select player).FirstOrDefault();
            int loserOriginalElo = loserPlayer.GetProfile().pub.elo;

            double winnerNewElo;
            double loserNewElo;
            // The winner is scored 1 and the loser 0. Both new values are rounded to the nearest
            // int before they are stored.
            Model.Rank.ComputeELO(metaContent.Globals, winnerOriginalElo, loserOriginalElo, 1, 0, out winnerNewElo, out loserNewElo);
		    UpdateEloProfile(winnerPlayer, (int) Math.Round(winnerNewElo), winnerOriginalElo);
            UpdateEloProfile(loserPlayer, (int) Math.Round(loserNewElo), loserOriginalElo);
        }

	    private void UpdateEloProfile(LanePlayer player, int new_elo, int original_elo)
	    {
	        // Elo is raised to at least 0. It is then put back to the original if the player's own
	        // game mode does not update Elo.
	        player.GetProfile().pub.elo = Math.Max(0, new_elo);

	        if (!player.GameMode().UpdatesElo())
	        {
	            player.GetProfile().pub.elo = original_elo;
	        }
	    }

		public virtual GameStartInfo CreateGameStartInfo(Random random, BattleConfig battleConfig, List<LanePlayer> lanePlayers, ContentParser content = null, MetaContentParser metacontent = null)
        {
            // The flag is true only when Mode is Tournament. It is passed as isBattleFair, which
            // raises every unit to level 10.
            bool allowDuplicates = Mode == EGameMode.Tournament;
            
			return StaticCreateGameStartInfo(random, battleConfig, lanePlayers, allowDuplicates, content, metacontent);
		}

        /// <summary>
        /// Every random draw comes from the one Random in a fixed order: first the simulation seed,
        /// then each player's hero shuffle, then bonus picks. Reordering the steps changes the
        /// result for the same seeded Random.
        /// </summary>
        public static GameStartInfo StaticCreateGameStartInfo(Random random, BattleConfig battleConfig, List<LanePlayer> lanePlayers, bool isBattleFair, ContentParser content=null, MetaContentParser metacontent=null)
		{
			if (content == null)
				content = ContentParser.Create();
			if (metacontent == null)
				metacontent = MetaContentParser.Create();
			
			GameStartInfo info = new GameStartInfo();
			info.rseed = random.Next();
			// A sceneId of "<und>" falls back to the "castles" scene.
			info.levelData = (LevelData)metacontent.scenes[battleConfig.sceneId != "<und>" ? battleConfig.sceneId : "castles"];

			foreach (LanePlayer player in lanePlayers)
			{
				// The shuffle works on the result of GetArmy().Copy() rather than on the list that
				// GetArmy() returns.
				var army = player.GetArmy().Copy();
				
				RandomizeArmy(random, army.heroes);
				
				PlayerConfig conf = CreatePlayerConfig(player, army, content, metacontent, battleConfig, info.levelData, isBattleFair);
				info.playersConfig.Add(conf);
			}

			// Keys and Values of the same dictionary enumerate in matching order, so
			// globalParams[i] names globalValues[i].
			info.globalParams = new List<string>(content.globals.Keys);
			info.globalValues = new List<float>(content.globals.Values);

			AddBonuses(content, info, random);

	        return info;
		}

        /// <summary>list.first is the leader, the next three are shuffled</summary>
		public static void RandomizeArmy(Random random, List<string> heroes)
	    {
	        // Slot 0 is the leader and is never moved. Lists shorter than MIN_BOT_UNITS_COUNT are
	        // left as they are.
	        if (heroes.Count < MIN_BOT_UNITS_COUNT)
	            return;

	        // Reorders slots 1 to 3 by random keys. Anything past slot 3 keeps its place: [L, A,
	        // B, C, T] may become [L, C, A, B, T].
	        string[] raffled = heroes.Skip(1).Take(3).OrderBy(u => random.Next()).ToArray();
	        for (int i = 0; i < raffled.Length; ++i)
	            heroes[i+1] = raffled[i];
	    }

		public static void AddBonuses(ContentParser content, GameStartInfo info, Random rand)
		{
			// Each option comes from the level's bonusParameters with the default shown. Without
			// parameters, only bonuses named in bonusPool qualify, and charge and hp are left
			// unscaled.
			bool anyBonus = Parameter.ParseBool(info.levelData.bonusParameters, "anyBonus", false);
			bool anyPickup = Parameter.ParseBool(info.levelData.bonusParameters, "anyPickup", false);
			bool anyControl = Parameter.ParseBool(info.levelData.bonusParameters, "anyControl", false);
			bool anyBreak = Parameter.ParseBool(info.levelData.bonusParameters, "anyBreak", false);
			float deviation = Parameter.ParseFloat(info.levelData.bonusParameters, "deviation", 0);
			bool uniformFist = Parameter.ParseBool(info.levelData.bonusParameters, "uniformFist", false);
			float anticipation_factor = Parameter.ParseFloat(info.levelData.bonusParameters, "anticipationFactor", 1);
			float hpFactor = Parameter.ParseFloat(info.levelData.bonusParameters, "hpFactor", 1);

			// A unit qualifies when it has the Bonus type flag and either anyBonus is set, an
			// enabled Pickup, Control or Break flag matches, or its name is in the level's
			// bonusPool.
			var bonus_decs = content.units.Select(kv => kv.Value).Where(u =>
				(u.type & GameObjectType.Bonus) != 0 && 
				(anyBonus || (anyPickup && (u.type & GameObjectType.Pickup) != 0) ||
				 (anyControl && (u.type & GameObjectType.ControlBonus) != 0) ||
				 (anyBreak && (u.type & GameObjectType.BreakBonus) != 0) ||
				 info.levelData.bonusPool.Contains(u.name))
			);
			int size = bonus_decs.Count();
			// If no unit qualifies, no spawn tasks are added at all.
			if (size > 0)
			{
				foreach (float time in info.levelData.bonusSpawnTimes)
				{
					SpawnBonusTask task = new SpawnBonusTask();
					// Each spawn time gets its own random pick, so one bonus can be picked for
					// several times.
					task.description = bonus_decs.ElementAt(rand.Next() % size).Copy();
					task.description.stats.charge *= anticipation_factor;
                    task.description.stats.hp = (int) (task.description.stats.hp * hpFactor);
					task.originalTime = time;
					// The task starts counting down charge seconds early. Example: a spawn at 60
					// with charge 5 and anticipationFactor 2 gives timeLeft 60 - 10 = 50.
					task.timeLeft = time - task.description.stats.charge;
					task.normalDist = !uniformFist;
					task.deviation = deviation;
                    info.spawnBonusTasks.Add(task);
                }
			}
		}

		public static PlayerConfig CreatePlayerConfig(LanePlayer player, Army army, ContentParser content, MetaContentParser metaContent, BattleConfig battleConfig, LevelData levelData, bool isBattleFair)
		{
			return CreatePlayerConfig(player.GetProfile(), player.GetId(), player.GetTeam(), army, content, metaContent, battleConfig, levelData, isBattleFair);
		}


		/// <summary>
		/// army.heroes[0] becomes the Invoker leader and the later heroes become Unit1, Unit2 and
		/// so on. The totem for the leader's name supplies the tower, the minion, the starting pool
		/// and the per-tier pool settings.
		/// </summary>
		public static PlayerConfig CreatePlayerConfig(PlayerProfileData profile, int id, PlayerTeam team, Army army, ContentParser content, MetaContentParser metaContent, BattleConfig battleConfig, LevelData levelData, bool isBattleFair)
		{
			PlayerConfig result = new PlayerConfig();
			result.connection = new PlayerConnectionData();
			result.profile = profile.pub.Copy();

			result.connection.id = id;
			result.connection.team = team;
			
			result.leader = content.units[army.heroes[0]].Copy();
			result.leader.unitType = UnitType.Invoker;

			// The level comes from the profile unit with the leader's name that LastInOrder
			// selects by level. If the profile has no such unit, a level 1 unit is used.
			var lu = profile.AllAvailableUnits(false, true).Where(u => u.name == army.heroes[0]).LastInOrder(u => u.level);
			if (lu == null)
				lu = new Unit { name = army.heroes[0], level = 1, power_level = 1 };

			// In a fair battle the unit is copied before it is raised to level 10. The level is
			// not set on the Unit object found in the profile.
			if (isBattleFair)
			{
				lu = lu.Copy();
                lu.level = 10;
                lu.power_level = 10;
			}

			result.leader.skin = lu.skin;
            content.ApplyLevelModifiers(lu, result.leader);

            for (int i = 1; i < army.heroes.Count; ++i)
            {
				UnitDescription unit = content.units[army.heroes[i]].Copy();
                // The enum member is parsed from its name, e.g. index 2 gives UnitType.Unit2.
                // Enum.Parse throws if no such member exists.
                unit.unitType = (UnitType)Enum.Parse(typeof(UnitType), "Unit" + i.ToString());

                var heroUnit = profile.AllAvailableUnits(false, true).Where(u => u.name == army.heroes[i]).LastInOrder(u => u.level);
                if (heroUnit == null)
                    heroUnit = new Unit { name = army.heroes[i], level = 1, power_level = 1 };

                if (isBattleFair)
                {
					heroUnit = heroUnit.Copy();
                    heroUnit.level = 10;
                    heroUnit.power_level = 10;
                }

                unit.skin = heroUnit.skin;
                content.ApplyLevelModifiers(heroUnit, unit);

                result.units.Add(unit);
            }

			// The totem is looked up by the leader's unit name, so every leader needs an entry in
			// metaContent.totems.
			Lanes.MetaContentParser.TotemData totem = metaContent.totems[result.leader.name];
			result.minionSpawnInit = new MinionSpawnInitialize();
			result.minionSpawnInit.startingAutoCooldown = totem.minionSpawnInit.startingAutoCooldown;
			result.minionSpawnInit.startingPoolAmount = totem.minionSpawnInit.startingPoolAmount;
			// The first spawn entry whose team matches gives the starting lane.
			result.minionSpawnInit.startingLane = levelData.spawn.Find((s) => s.team == (int)team).lane;
			
			result.tower = content.units[totem.tower].Copy();
			result.tower.unitType = UnitType.None;

			// The tower and minion levels come from the profile's totem_units by name. A profile
			// unit's skin replaces the description's skin only when that unit exists, or in a fair
			// battle.
			Unit towerUnit = profile.totem_units.FirstOrDefault(u => u.name == totem.tower);
			if (isBattleFair)
			{
				towerUnit = towerUnit != null ? towerUnit.Copy() : new Unit { name = totem.tower, skin = result.tower.skin };
                towerUnit.level = 10;
                towerUnit.power_level = 10;
			}

			content.ApplyLevelModifiers(towerUnit, result.tower);
            if (towerUnit != null) result.tower.skin = towerUnit.skin;
			
			result.minion = content.units[totem.minion].Copy();
			result.minion.unitType = UnitType.None;
			
			Unit minionUnit = profile.totem_units.FirstOrDefault(u => u.name == totem.minion);
			if (isBattleFair)
			{
				minionUnit = minionUnit != null ? minionUnit.Copy() : new Unit { name = totem.minion, skin = result.minion.skin };
				minionUnit.level = 10;
				minionUnit.power_level = 10;
			}

			content.ApplyLevelModifiers(minionUnit, result.minion);
            if (minionUnit != null) result.minion.skin = minionUnit.skin;

            // Each tier's copy takes the pool size, step and cooldown from the totem at the same
            // index.
            for (int i = 0; i < content.tiers.Count; ++i)
            {
                Tier t = content.tiers[i].Copy();

                var poolSize = (i < content.tiers.Count) ? totem.poolSize[i] : 5;
                var poolStep = (i < content.tiers.Count) ? totem.poolStep[i] : 5;
                var poolCooldown = (i < content.tiers.Count) ? totem.poolCooldown[i] : 5;

                t.spawnMinionPoolCooldown = poolCooldown;
                t.spawnMinionPoolSize = poolSize;
                t.spawnMinionPoolStep = poolStep;

                result.tiers.Add(t);
            }

			return result;
		}
	}
}
