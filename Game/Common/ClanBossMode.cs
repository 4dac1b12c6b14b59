/*
 * Runs clan boss fights, where a player's ongoing clan quest carries the boss's health from one
 * battle to the next. The human is found as the first lane player with a non-empty profile id, and
 * bots are recognised by an empty id. CreateGameStartInfo picks the boss scene, attaches the saved
 * boss health and rescales mana, tier times and minions from the boss definition. CreateBot builds
 * the boss bot, and Start sets the boss invoker to the saved health. When the game finishes, the
 * enemy invoker's remaining health is written back into the quest and the quest timestamp is
 * renewed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Messages;
using ServiceMessages;
using Lanes;

namespace Common
{
	public class ClanBossMode : CasualMode
	{
		public override EGameMode Mode { get { return EGameMode.ClanBoss; } }
		
		public override LanePlayer CreateBot (MetaContentParser metaContent, int bot_id, int seed, PlayerTeam team, IEnumerable<LanePlayer> players, bool victim, BattleConfig battleConfig)
		{
            var profile = GetPlayerProfile(players);
			if(profile != null && profile.clanQuest != null && metaContent.bossFights.ContainsKey(profile.clanQuest.id))
			{
				var boss = metaContent.bossFights[profile.clanQuest.id];
                // The seed argument is not used here; the bot's seed comes from a new Random in
                // the range 0 to 999. The boss definition supplies the skill values and the team.
                var bot = new Bot(metaContent, bot_id, new Random().Next(0, 1000), team, boss.skill, boss.skill, boss.team);
                // The boss unit's name and prefab become the bot's username and avatar.
                var bossUnit = metaContent.unitsData[boss.boss];
				var pub = bot.GetProfile().pub;
				pub.username = bossUnit.name;
				pub.avatar = bossUnit.prefab;
				pub.flag = "NO_FLAG";
                return bot;
			}

			// Used when there is no human profile, no clan quest, or no boss fight for the quest
			// id.
			return base.CreateBot (metaContent, bot_id, seed, team, players, victim, battleConfig);
		}
		
		public override void Start(Simulation simulation, GameStartInfo info, ref GameObjectIdCounter objectIdCounter)
		{
			base.Start (simulation, info, ref objectIdCounter);
			// The bot is the player config whose profile id is empty, matching the rule used by
			// GetPlayerProfile.
			var bot = info.playersConfig.FirstOrDefault(p => string.IsNullOrEmpty(p.profile.id));
			if (bot != null && info.clanBossSetup != null)
			{
				var invoker = simulation.GetObjects().FirstOrDefault(o => o.type == GameObjectType.Invoker && o.team == bot.connection.team);
				// Only a positive saved health replaces the invoker's health; zero or less leaves
				// its spawned health as it is.
				if(invoker != null && info.clanBossSetup.bossHp > 0.0f)
				{
					invoker.LivingComponent.health = info.clanBossSetup.bossHp;
				}
			}
		}

		public override GameStartInfo CreateGameStartInfo(Random random, BattleConfig battleConfig, List<LanePlayer> lanePlayers, ContentParser content = null, MetaContentParser metacontent = null)
		{
			var profile = GetPlayerProfile(lanePlayers);
			var clanQuest = profile == null ? null : profile.clanQuest;
			if(clanQuest != null && metacontent.bossFights.ContainsKey(clanQuest.id))
			{
				// Set before the base call so that the base start info is built with the boss
				// scene.
				battleConfig.sceneId = metacontent.bossFights[clanQuest.id].scene;
			}
			
			var start = base.CreateGameStartInfo(random, battleConfig, lanePlayers, content, metacontent);
			
			if(clanQuest != null)
			{
				var boss = metacontent.bossFights[clanQuest.id];
				start.clanBossSetup = new Messages.ClanBossSetup { bossId = profile.clanQuest.id, bossHp = profile.clanQuest.bossHealth };
                
				var player = start.playersConfig.FirstOrDefault(p => !string.IsNullOrEmpty(p.profile.id));
                var bot = start.playersConfig.FirstOrDefault(p => string.IsNullOrEmpty(p.profile.id));

				if(player != null)
				{                   
                    // The factor scales the rate, so a rate of 2 with a factor of 0.5 becomes 1.
                    player.leader.stats.mana_reload_rate *= boss.playerManaFactor;
					
					// The loop stops at the shorter of the two lists, and a negative entry keeps
					// that tier's default time; with times [-1, 30] and three tiers, only tier 1
					// changes, to 30.
					for(int i = 0; i < player.tiers.Count && i < boss.playerTierTimes.Length; ++i)
					{
						if(boss.playerTierTimes[i] >= 0)
						{
							player.tiers[i].time = boss.playerTierTimes[i];
						}
					}
				}

				if(bot != null)
				{
                    bot.leader.stats.mana_reload_rate *= boss.bossManaFactor;
					
					for(int i = 0; i < bot.tiers.Count && i < boss.bossTierTimes.Length; ++i)
					{
						if(boss.bossTierTimes[i] >= 0)
						{
							bot.tiers[i].time = boss.bossTierTimes[i];
						}
					}

					//bot must have max hp from totem, not as yet spawned for pvp	
					if(clanQuest.bossHealthMax > 0.0f)
                    {
                        // Casting to int drops the fraction, so 1500.7 becomes 1500; Start then
                        // lowers current health to the saved bossHp when that is positive.
                        bot.leader.stats.hp = (int)clanQuest.bossHealthMax;
                    }
				}

                if(boss.bossNoMinions)
                {
                    NoMinions(bot);
                }

                if(boss.playerNoMinions)
                {
                    NoMinions(player);
                }

			}

			return start;
        }

        /// <summary>
        /// Changes the config in place: it empties the starting minion pool and, for every tier,
        /// sets pool size and step to zero and the cooldowns to -1.
        /// </summary>
        private static void NoMinions(PlayerConfig player)
        {
            player.minionSpawnInit.startingAutoCooldown = -1;
            player.minionSpawnInit.startingPoolAmount = 0;
            foreach (var tier in player.tiers)
            {
                tier.spawnMinionPoolSize = 0;
                tier.spawnMinionPoolStep = 0;
                tier.spawnMinionPoolCooldown = -1;
            }
        }

        /// <summary>
        /// Returns null when every lane player has an empty profile id.
        /// </summary>
        private static PlayerProfileData GetPlayerProfile(IEnumerable<LanePlayer> lanePlayers)
        {
            //if player has profile, use it
            var profile = lanePlayers
                .Select(lp => lp.GetProfile())
                .FirstOrDefault(p => !string.IsNullOrEmpty(p.pub.id));
            return profile;
        }
                
        #region On Finish
        /// <summary>
        /// The base settlement (quests and unit usage) runs first, and the boss state is saved
        /// after it.
        /// </summary>
        public override void UpdateWinnerProfile (PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation, PlayerTeam team)
        {
			base.UpdateWinnerProfile (profile, metaContent, simulation, team);
			UpdateBossState(profile, metaContent, simulation, team);
		}
		public override void UpdateLoserProfile (PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation, PlayerTeam team)
		{
			base.UpdateLoserProfile (profile, metaContent, simulation, team);
			UpdateBossState(profile, metaContent, simulation, team);
		}
		public override void UpdateDrawProfile (PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation, PlayerTeam team)
		{
			base.UpdateDrawProfile (profile, metaContent, simulation, team);
			UpdateBossState(profile, metaContent, simulation, team);
		}
		private void UpdateBossState (PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation, PlayerTeam team)
		{
			// Applies only to a human profile with an active clan quest, so the bot's own profile
			// is never written.
			if(!string.IsNullOrEmpty(profile.pub.id) && profile.clanQuest != null)
			{
				// The boss is taken to be the first invoker that is not on the finishing player's
				// team; if none is found, the quest records 0 health.
				var bot = simulation.GetObjects().FirstOrDefault(o => o.team != team && o.type == GameObjectType.Invoker);
				profile.clanQuest.bossHealth = bot == null ? 0.0f : bot.health;
				//reset cooldown on finish
				profile.clanQuestLastTaken = DateTime.UtcNow;
            }
        }
        #endregion
    }
}
