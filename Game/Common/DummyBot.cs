/*
 * Implements LanePlayer as a bot that issues no commands, drops every message, has an empty user
 * id and reports Ranked mode. Its id and team come from the constructor and its name is drawn at
 * random once. Its profile is built from the meta content on first request and then cached.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System;
using Lanes;
using Messages;
using ServiceMessages;
using InGame.Utils;
using System.Runtime.CompilerServices;

namespace Common
{
    public class DummyBot : LanePlayer
    {
        protected MetaContentParser metaContent;

        private PlayerTeam team;
        private int id;
		private string name;
		
		private PlayerProfileData profile;
        public DummyBot(MetaContentParser metaContent, int id, PlayerTeam team)
        {
            this.id = id;
            this.team = team;
            name = BotNames.GetPlayerFlag (new System.Random().Next()).name;

            this.metaContent = metaContent;
        }

		public void Dispose()
		{
		}
		
		public int GetId()
		{
			return id;
		}
		
		public virtual string GetName()
		{
			return name;
		}

		public string GetUserId()
		{
			return string.Empty;
		}
		
		public PlayerTeam GetTeam()
		{
			return team;
		}

		public void SetTeam(PlayerTeam playerTeam)
		{
			team = playerTeam;
		}

		public PlayerCommand GetCommand(Simulation simulation)
		{
			return null;
		}

		public void Send(object message)
		{
		}
		
		public void Send(string type, params object[] parameters)
		{
		}

		public bool IsBot()
		{
			return true;
		}
		
		public virtual Army GetArmy()
		{
			return Bot.GenericArmy (metaContent, 0);
		}
		
		public virtual PlayerProfileData GetProfile()
		{
			// Built once and cached, so every later caller gets the same profile object and sees
			// edits made through it.
			if(profile == null)
			{
				// The seed is the id plus a random offset from -100 to 99, because the int
				// overload of Range excludes its max; for example, id 5 gives a seed from -95 to
				// 104.
				profile = Bot.CreateProfile(GetId() + UnityEngine.Random.Range(-100,100));
				profile.pub.avatar = metaContent.unitsData.Where(u => u.Value.category.IsRegularHero() && !u.Value.disabled).Select(u => u.Value.name).ElementAtChecked(UnityEngine.Random.Range(0, int.MaxValue));
				profile.armies = new List<Army>() { GetArmy() };
				Bot.FillProfileUnitsWithArmy(metaContent, profile, 1);
			}

			return profile;
		}

		public EGameMode GameMode()
		{
			return EGameMode.Ranked;
		}
    }
}
