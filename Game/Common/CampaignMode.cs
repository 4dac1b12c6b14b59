/*
 * Sets up and settles campaign battles on top of the ranked mode. CreateGameStartInfo builds the
 * start info through the shared static builder and keeps the config's campaign battle number on
 * the instance; UpdateWinnerProfile later sends that number to the client session as
 * "Campaign.Fight", so both calls must reach the same instance in that order. Every outcome counts
 * unit usage. The opposing bot is built from the campaignPVE entry for the same battle number.
 */
using System;
using System.Collections.Generic;
using Lanes;
using ServiceMessages;

namespace Common
{
	class CampaignMode : RankedMode
	{
		/// <summary>
		/// Written only by CreateGameStartInfo and read only by UpdateWinnerProfile; if no start
		/// info was created on this instance, a win reports 0.
		/// </summary>
		int campaignBattle; //store temp value that can't be passed to player profile losses/victories
        
		public override EGameMode Mode { get { return EGameMode.Campaign; } }

        public override Messages.GameStartInfo CreateGameStartInfo(System.Random random, ServiceMessages.BattleConfig battleConfig, List<LanePlayer> lanePlayers, ContentParser content = null, MetaContentParser metacontent = null)
        {
            campaignBattle = battleConfig.campaignBattle;

            return StaticCreateGameStartInfo(random, battleConfig, lanePlayers, false, content, metacontent);
        }

		public override void UpdateWinnerProfile (PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation, PlayerTeam team)
		{
			// Only a win reports the battle; a loss or draw sends nothing to the session.
			ClientSession.instance.Send("Campaign.Fight", campaignBattle.ToString());

			CountUnitUsage (profile);
		}
		
		public override void UpdateLoserProfile (PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation, PlayerTeam team)
        {
			CountUnitUsage (profile);
		}

		public override void UpdateDrawProfile (PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation, PlayerTeam team)
        {
			CountUnitUsage (profile);
		}

		public override LanePlayer CreateBot(MetaContentParser metaContent, int bot_id, int seed, PlayerTeam team, IEnumerable<LanePlayer> players, bool victim, BattleConfig battleConfig)
		{
			// The table is keyed by the battle number's decimal text, so battle 3 looks up "3",
			// and that entry must exist.
			var battle = metaContent.campaignPVE[battleConfig.campaignBattle.ToString()];
			// The battle's one skill value is passed for both skill parameters.
			var bot = new Bot(metaContent, bot_id, seed, team, battle.skill, battle.skill);

			// Clears the bot's default heroes and units so that only the campaign team defined
			// below remains.
			bot.GetArmy().heroes.Clear();
			bot.GetProfile().units.Clear();

			for(int i = 0; i < battle.team.Count; ++i)
			{
				var unit = battle.team[i];
				bot.GetArmy().heroes.Add(unit.hero);
                // Runs once per team entry, with that entry's level, right after its hero is added
                // to the army.
                Bot.FillProfileUnitsWithArmy(metaContent, bot.GetProfile(), unit.level);
			}
			
			// The bot shows no flag and takes the battle's bot name as its username.
			bot.GetProfile().pub.flag = "NO_FLAG";
			bot.GetProfile().pub.username = battle.botname;
			
			return bot;
		}
	}
}
