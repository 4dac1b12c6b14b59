using System;

namespace Common
{
	/// <summary>
	/// The names and country flags shown for bots, so a bot looks like any other player in the
	/// battle header and the result screen.
	/// </summary>
	public static class BotNames
	{
		public class PlayerFlag
		{
			public string name;
			public string flag;

			public PlayerFlag(string name, string flag)
			{
				this.name = name;
				this.flag = flag;
			}
		}

		static readonly PlayerFlag[] names = new PlayerFlag[]
		{
			new PlayerFlag("Kirbo77", "US"),
			new PlayerFlag("LaneRunner", "GB"),
			new PlayerFlag("Mazinger", "ES"),
			new PlayerFlag("PixelKnight", "FR"),
			new PlayerFlag("Drako", "DE"),
			new PlayerFlag("TitanSlayer", "IT"),
			new PlayerFlag("Zumbi", "BR"),
			new PlayerFlag("ElGuerrero", "MX"),
			new PlayerFlag("Nordwind", "SE"),
			new PlayerFlag("Sakura92", "JP"),
			new PlayerFlag("Bogatyr", "RU"),
			new PlayerFlag("Maplewolf", "CA"),
			new PlayerFlag("Kookaburra", "AU"),
			new PlayerFlag("Tulip", "NL"),
			new PlayerFlag("Gaucho", "AR"),
			new PlayerFlag("Lusitano", "PT"),
			new PlayerFlag("Husaria", "PL"),
			new PlayerFlag("Sultan", "TR"),
			new PlayerFlag("Tigerclaw", "IN"),
			new PlayerFlag("Hangang", "KR"),
		};

		/// <summary>
		/// The same seed always gives the same name and flag.
		/// </summary>
		public static PlayerFlag GetPlayerFlag(int seed)
		{
			return names[(int)(Math.Abs((long)seed) % names.Length)];
		}
	}
}
