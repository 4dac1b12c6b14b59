using System.Collections.Generic;
using Persistence;
using System;

namespace ServiceMessages
{
	/// <summary>
	/// One bracket slot of a tournament: its state (Model.Tournament.BattleState) and since when it
	/// has been in it, which tells how long a ready battle has waited.
	/// </summary>
	public class TournamentBattle : IMessage
	{
		 public Model.Tournament.BattleState state;
		 public DateTime in_current_state_since = DateTime.MinValue;

		public TournamentBattle ()
		{
		}

		/// <summary>
		/// The state goes as its int value, the time as a Common.StringDate string.
		/// </summary>
		public void Serialize (Message message)
		{
			message.Add((int)this.state);
			message.Add(Common.StringDate.String(this.in_current_state_since));

		}

		public void ParseFromMessage (Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		public void ParseFromMessage (Message message, ref uint offset)
		{
			this.state = (Model.Tournament.BattleState)message.GetInt(offset++);
			this.in_current_state_since = Common.StringDate.DateTime(message.GetString(offset++));

		}

		/// <summary>
		/// The time is stored as a DateTime value, not through StringDate.
		/// </summary>
		public DatabaseObject ToDatabaseObject ()
		{
			DatabaseObject dbObject = new DatabaseObject();
			dbObject.Set("state", (int)this.state);
			dbObject.Set("in_current_state_since", this.in_current_state_since);
			return dbObject;
		}

		/// <summary>
		/// A missing state loads as NOT_READY (0), a missing time as DateTime.MinValue.
		/// </summary>
		public void FromDatabaseObject (DatabaseObject dbObject)
		{
			this.state = (Model.Tournament.BattleState)dbObject.GetInt("state", 0);
			this.in_current_state_since = dbObject.GetDateTime("in_current_state_since", DateTime.MinValue);
		}

		public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "state", ((int)this.state).ToString());
			_dict.Add(_prefix + "in_current_state_since", Common.StringDate.String(this.in_current_state_since));

		}

		public static TournamentBattle DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			if (!_dict.ContainsKey(_prefix + "!"))
				return null;
			TournamentBattle result = new TournamentBattle();
			result.state = (Model.Tournament.BattleState)int.Parse(_dict[_prefix + "state"]);
			result.in_current_state_since = Common.StringDate.DateTime(_dict[_prefix + "in_current_state_since"]);

			return result;
		}

		public override bool Equals (object other)
		{
			TournamentBattle message = other as TournamentBattle;
			if (message == null)
				return false;
			return
				this.state.Equals(message.state) &&
				this.in_current_state_since.Equals(message.in_current_state_since);
		}

		public override int GetHashCode ()
		{
			unchecked
			{
				int hash = 13;
				hash = (hash * 7) + this.state.GetHashCode();
				hash = (hash * 7) + this.in_current_state_since.GetHashCode();

				return hash;
			}
		}

		public TournamentBattle Copy ()
		{
			Message message = Message.Create("TournamentBattle");
			this.Serialize(message);
			TournamentBattle val = new TournamentBattle();
			uint offset = 0;
			val.ParseFromMessage(message, ref offset);
			return val;
		}
	}
}
