/*
 * Tutorial bot that runs the base AI and then drops commands that break its public limits, so
 * tutorial code can restrict what it does.
 */
using System;
using Messages;
using System.Collections.Generic;
using System.Linq;
using InGame;
using Lanes;
using ServiceMessages;

namespace Common{
	public class BotTutorial : Bot{
		/// <summary>
		/// When true, the bot issues no commands at all.
		/// </summary>
		public bool slave = false;
		public bool allowPowerup = false;
		public UnitType maxTierSpawn = UnitType.Unit4;
		public int maxUnitsSpawned = 4;

		public BotTutorial(MetaContentParser metaContent, int id, int rseed, PlayerTeam team, int skill) : base(metaContent, id, rseed, team, skill, skill) { }

		public BotTutorial(MetaContentParser metaContent, int id, int rseed, PlayerTeam team, int skill, IEnumerable<string> armyNames) : base(metaContent, id, rseed, team, skill, skill, armyNames) {}
		
		public static ServiceMessages.PlayerProfileData TutorialBotProfile(string avatar = "Vee", string name = "Vee"){
			ServiceMessages.PlayerProfileData profile = CreateProfile(new Random().Next());
			profile.pub.username = name;
			profile.pub.avatar = avatar;
			profile.pub.flag = "us";
			return profile;
		}

		/// <summary>
		/// Each call builds a new profile with the default name and avatar, not the stored profile.
		/// </summary>
		public override ServiceMessages.PlayerProfileData GetProfile(){
			return TutorialBotProfile();
		}

		public override PlayerCommand GetCommand(Simulation s){
			PlayerCommand com = slave ? null : base.GetCommand(s);
			if (com == null) return null;
			switch (com.buttonId){
				case GameButton.SpawnUnit:
					// The spawn key is compared with maxTierSpawn as an int. The unit count limit
					// applies only when maxUnitsSpawned is below 4.
					if (com.key > (int)maxTierSpawn || (maxUnitsSpawned < 4 && s.GetObjects().Count(o => o.team == GetTeam() && o.type == GameObjectType.Unit) >= maxUnitsSpawned)) return null;
					break;
				// Other buttons pass through unchanged.
				case GameButton.ServerDeployPowerup:
					if(!allowPowerup) return null;
					break;
			}
			return com;
		}
	}
}
