using System.Collections.Generic;
using Messages;

namespace Game
{
	/// <summary>
	/// Builds the "PlayerList" message a local match broadcasts: the id, team and name of every
	/// player, bots included.
	/// </summary>
	public class PlayerList
	{
		Messages.PlayerList list = new Messages.PlayerList();

		public void UpdateList(List<LanePlayer> players)
		{
			list.players.Clear();
			foreach (LanePlayer player in players)
			{
				var data = new PlayerConnectionData();
				data.id = player.GetId();
				data.team = player.GetTeam();
				data.username = player.GetName();
				list.players.Add(data);
			}
		}

		public Messages.PlayerList GetList()
		{
			return list;
		}
	}
}
