/*
 * A lane player driven by code instead of a person: construction sets up its id, team, army and
 * profile and creates a BotSmartAI over a shared Random, and the game then calls GetCommand to get
 * its moves. The public constructors either take an existing player's data, draw a random army
 * from the unlock tiers, or take explicit unit names. GetCommand hands the simulation to the AI
 * and turns any exception into a null command. Static helpers build armies, profiles and the
 * choice of whether to match a player against a weak bot.
 */
using System;
using Messages;
using System.Collections.Generic;
using System.Linq;
using InGame;
using InGame.Utils;
using Lanes;
using ServiceMessages;

namespace Common{
	
	public partial class Bot : LanePlayer
	{
		private int id;
		private Random random;
		private PlayerTeam team;
		protected Army army;
		private string userId;
		private IBotAI ai;
		private ServiceMessages.PlayerProfileData profile;
		private EGameMode gameMode = EGameMode.Ranked;

		public Bot(MetaContentParser metaContent, int id, int rseed, PlayerTeam team, int skill_mn, int skill_mx) : this(metaContent, id, new Random(rseed), team, skill_mn, skill_mx) {}

		public Bot(MetaContentParser metaContent, int id, int rseed, PlayerTeam team, int skill_mn, int skill_mx, IEnumerable<string> armyNames) : this(metaContent, id, new Random(rseed), team, skill_mn, skill_mx, CreateArmy(armyNames)) {}
		
		/// <summary>
		/// Takes id, team, user id and army from an existing player; userId is set only here, so
		/// the other constructors leave it null.
		/// </summary>
		public Bot(MetaContentParser metaContent, int rseed, int skill_mn, int skill_mx, LanePlayer player, EGameMode gameMode = EGameMode.Ranked)
		{
			this.id = player.GetId();
			this.team = player.GetTeam();
			this.userId = player.GetUserId();
			this.gameMode = gameMode;
			this.random = new Random(rseed);
			this.army = player.GetArmy();
			this.profile = player.GetProfile().Copy();
			ai = new BotSmartAI(random, this, skill_mn, skill_mx, new BotGenome().Get(), metaContent);
		}
		
		private Bot(MetaContentParser metaContent, int id, Random newRand, PlayerTeam team, int skill_mn, int skill_mx, Army army)
		{
			gameMode = EGameMode.Ranked;
			this.id = id;
			this.team = team;
			this.random = newRand;
			this.army = army;
			// The name seed is the id plus an unseeded random number, so the username does not
			// follow from rseed.
			profile = CreateProfile(GetId() + new Random().Next());
			// The avatar is an enabled regular hero, indexed by the next draw from the seeded
			// Random.
			profile.pub.avatar = metaContent.unitsData.Where(u => UnitCategoryEnumUtils.IsRegularHero(u.Value.category) && !u.Value.disabled).Select(u => u.Value.id).ElementAtChecked(random.Next());
			// The profile lists only this army, and currentArmy 0 selects it.
			profile.armies = new List<Army> { army };
			profile.currentArmy = 0;
			FillProfileUnitsWithArmy(metaContent, profile, 1);
			ai = new BotSmartAI(random, this, skill_mn, skill_mx, new BotGenome().Get(), metaContent);
		}

		/// <summary>
		/// The army is drawn from newRand before the chained constructor body runs, so those draws
		/// come before the avatar draw.
		/// </summary>
		private Bot(MetaContentParser metaContent, int id, Random newRand, PlayerTeam team, int skill_mn, int skill_mx)
			: this(metaContent, id, newRand, team, skill_mn, skill_mx, CreateArmy(GetRandomArmy(metaContent, newRand))) {}

		public void SetAI(IBotAI ai){
			this.ai = ai;
		}
		
		/// <summary>
		/// Example: last_wins [win, loss, win, loss, loss] with defeats_before_bot_among 3 keeps
		/// [win, loss, loss]; with defeats_before_bot 2 that gives 2 losses and returns true. Under
		/// 5 battles returns true, and any exception, such as a rank missing from
		/// metacontent.ranks, is logged and returns false.
		/// </summary>
		public static bool ShouldFightAgainstVictimBot(ServiceMessages.PlayerProfileData profile, MetaContentParser metacontent)
		{
			if(profile.numBattles < 5)
				return true;
			try
			{
				var wins = profile.pub.last_wins;
				var rank = metacontent.ranks[profile.pub.rank.ToString()];
				return wins.Skip(Math.Max(0, wins.Count() - rank.defeats_before_bot_among)).Where(w => !w).Count() >= rank.defeats_before_bot;
			}
			catch(Exception e)
			{
				Console.WriteLine(e);
				return false;
			}
		}
		
		/// <summary>
		/// Only empties the profile's army list.
		/// </summary>
		public void Dispose()
		{
			profile.armies.Clear();
		}
		
		public void SetTeam(PlayerTeam playerTeam)
		{
			team = playerTeam;
		}

		public int GetId()
		{
			return id;
		}

		public PlayerTeam GetTeam()
		{
			return team;
		}

		public string GetUserId()
		{
			return userId;
		}

		public string GetName()
		{
			return profile.pub.username;
		}

		/// <summary>
		/// Callers get null both when the AI has no command and when it throws; the error goes to
		/// the log.
		/// </summary>
		public virtual PlayerCommand GetCommand(Simulation simulation)
		{
			PlayerCommand ret;
			try{
				ret = ai.Evaluate(simulation);
			}
			catch(Exception e){
				Logger.LogError(e.ToString());
				ret = null;
			}
			return ret;
		}

		/// <summary>
		/// Messages sent to a bot are dropped.
		/// </summary>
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
			return army;
		}
		
		public static Army GenericArmy(MetaContentParser metacontent, int rseed){
			var rand = new Random (rseed);
			return CreateArmy(GetRandomArmy(metacontent, rand));
		}		

		private static IEnumerable<string> GetRandomArmy(MetaContentParser metacontent, Random random)
		{
			int MAX_TIER = 10;
			// One column index is shared by all tiers and is bounded by tier 0's token count; each
			// of the first MAX_TIER tiers is read at that same column.
			int lvl = Math.Abs(random.Next()) % metacontent.unlockOrder[0].tokens.Count;
			List<Lanes.UnitData> botUnits = new List<UnitData>();
			for (int i = 0; i < MAX_TIER; i++)
			{
				botUnits.Add(metacontent.unitsData[metacontent.unlockOrder[i].tokens[lvl]]);
			}
			
			var names = new List<string>();
			// The army is one enabled invoker, then regular heroes until four names, then one
			// titan: five names. Already chosen ids are excluded, so the heroes do not repeat.
			names.Add(botUnits.Where(u => u.category == UnitCategory.Invoker && !u.disabled).Select(u => u.id).ElementAtChecked(random.Next()));
			while(names.Count < 4){
				var final = botUnits.Where(u => UnitCategoryEnumUtils.IsRegularHero(u.category) && !u.disabled && !names.Contains(u.id)).Select(u => u.id);
				names.Add(final.ElementAtChecked(random.Next()));
			}
			names.Add(botUnits.Where(u => UnitCategoryEnumUtils.IsTitan(u.category) && !u.disabled).Select(u => u.id).ElementAtChecked(random.Next()));
		
			return names;
		}
		
		public static Army CreateArmy(IEnumerable<string> names)
		{
			// Null or empty names give a null army, not an empty one.
			if (names == null || !names.Any())
			{
				return null;
			}
			Army army = new Army();
			foreach (string name in names)
			{
				army.heroes.Add(name);
			}
			return army;
		}
		
		public virtual ServiceMessages.PlayerProfileData GetProfile()
		{
			return profile;
		}
		
		public static ServiceMessages.PlayerProfileData CreateProfile(int rseed)
		{
			ServiceMessages.PlayerProfileData profile = new ServiceMessages.PlayerProfileData();
			profile.pub = new PublicProfile();
			// Elo uses an unseeded Random, so it varies even for equal rseed; rank is always the
			// maximum.
			profile.pub.elo = (int)InGame.Utils.Utils.RandomNormal(new System.Random(), 50f, 1200f);
			profile.pub.rank = Model.Rank.MAX_RANK;
			
			// Username and flag come from the same seeded draw, so equal rseed gives the same name
			// and flag.
			var playerFlag = BotNames.GetPlayerFlag(new System.Random(rseed).Next());
			profile.pub.username = playerFlag.name;
			profile.pub.flag = playerFlag.flag;

			profile.units = new List<ServiceMessages.Unit>();
			return profile;
		}

		public EGameMode GameMode()
		{
			return gameMode;
		}
	}
}
