/*
 * Holds one battle's record, made of its teams, start and finish times, a replay id and a game
 * mode. It converts that record to and from three forms: a positional Message, a
 * Persistence.DatabaseObject and a flat string dictionary keyed by prefixed paths. Each form hands
 * every team to BattleLogTeam's matching method, so team data sits nested inside the battle's.
 * Message values are read back by position only, so Serialize and ParseFromMessage must visit
 * fields in the same order, and Copy relies on that pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InGame.Utils;


namespace ServiceMessages
{
	public class BattleLog : IMessage
	{
		public List<BattleLogTeam> teams = new List<BattleLogTeam>( );
		public System.DateTime started = System.DateTime.UtcNow;
		public System.DateTime finished = System.DateTime.UtcNow;
		public string replay_id = string.Empty;
		public Common.EGameMode gameMode;

		public BattleLog()
		{} // BattleLog()


		public void Serialize(Message message)
		{

			// The count goes first so the parser knows how many team records follow; a null list
			// is written as zero teams.
			message.Add( teams == null ? 0 : teams.Count( ) );
			if( teams != null ) foreach( BattleLogTeam o in teams )
			{
				o.Serialize( message );
			}
			message.Add( Common.StringDate.String( started ) );
			message.Add( Common.StringDate.String( finished ) );
			message.Add( replay_id );
			message.Add( (int)(gameMode) );

		} // Serialize()


		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage( message, ref offset );

		} //ParseFromMessage()


		/// <summary>
		/// Reads from offset and leaves offset just past the last value, so a caller parsing a
		/// containing message continues from there. With two teams, the first slot holds 2, both
		/// teams' values follow, and then started, finished, replay_id and gameMode fill the next
		/// four slots.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset)
		{
			if (teams == null) { teams = new List<BattleLogTeam>(); } else { teams.Clear(); }
			int nPostteams = message.GetInt( offset++ );
			for (uint i = 0; i < nPostteams; i++)
			{
				// The list was just cleared, so this always yields null and each team is created
				// fresh and appended.
				BattleLogTeam component = ( teams.Count > i ) ? teams[(int)i] : null;
				if (component == null)
				{
					component = new BattleLogTeam();
					teams.Add( component );
				}

				component.ParseFromMessage( message, ref offset );

			} // for i

			started = Common.StringDate.DateTime( message.GetString( offset++ ) );
			finished = Common.StringDate.DateTime( message.GetString( offset++ ) );
			replay_id = message.GetString( offset++ );
			gameMode = (Common.EGameMode)message.GetInt( offset++ );

		} //ParseFromMessage()




		public Persistence.DatabaseObject ToDatabaseObject()
		{
			Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject( );

			Persistence.DatabaseArray arrayTeams = new Persistence.DatabaseArray( );
			this.teams.ForEach( o => arrayTeams.Add(o.ToDatabaseObject()) );
			dbObject.Set( "teams", arrayTeams );

			// Times are stored as DateTime values here, while the Message and string-dictionary
			// forms use Common.StringDate text.
			dbObject.Set( "started", started );
			dbObject.Set( "finished", finished );
			dbObject.Set( "replay_id", replay_id );
			dbObject.Set( "gameMode", (int)(gameMode) );
			return (dbObject);
		} //ToDatabaseObject

		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{

			// Teams are appended to the current list without clearing it, and a missing array
			// leaves the list as it is; absent scalar fields fall back to the current UTC time, an
			// empty string or mode 0.
			Persistence.DatabaseArray arrayTeams = dbObject.GetArray( "teams" );
			if( arrayTeams != null)
			{
				for (int i = 0; i < arrayTeams.Count(); i++)
				{
					BattleLogTeam item = new BattleLogTeam();
					item.FromDatabaseObject( arrayTeams.GetObject( i ) );
					this.teams.Add( item );
				}
			}

			started = dbObject.GetDateTime( "started", System.DateTime.UtcNow );
			finished = dbObject.GetDateTime( "finished", System.DateTime.UtcNow );
			replay_id = dbObject.GetString( "replay_id", string.Empty );
			gameMode = (Common.EGameMode)dbObject.GetInt( "gameMode", 0 );
		} //FromDatabaseObject





		public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			// The "!" key, valued null, only marks that an object exists at this prefix;
			// DeserializeFromStrDictionary returns null without it. Dictionary.Add throws if a key
			// is already present, so each prefix can be written once per dictionary.
			_dict.Add( _prefix + "!", null );
			_dict.Add( _prefix + "teams@n", teams.Count.ToString() );
			for(int teams_i = 0; teams_i < teams.Count; teams_i++)
			{
				// A null team writes no keys. Team 1 under an empty prefix writes keys beginning
				// "teams@1.".
				BattleLogTeam component = teams[teams_i];
				if (component != null)
				{ component.SerializeIntoStrDictionary( _dict, _prefix + "teams@" + teams_i + "."); }
			} // teams
			_dict.Add( _prefix + "started", Common.StringDate.String( started ) );
			_dict.Add( _prefix + "finished", Common.StringDate.String( finished ) );
			_dict.Add( _prefix + "replay_id", replay_id );
			_dict.Add( _prefix + "gameMode", ((int)(gameMode)).ToString() );
		} //SerializeIntoStrDictionary();


		public static BattleLog DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			if( !_dict.ContainsKey( _prefix + "!" ) ) { return( null ); }
			BattleLog component = new BattleLog();
			// This form has no defaults: a missing key throws KeyNotFoundException and non-numeric
			// text makes int.Parse throw.
			int teams_n = int.Parse( _dict[ _prefix + "teams@n" ] );
			component.teams = new List<BattleLogTeam>();
			for(int teams_i = 0; teams_i < teams_n; teams_i++)
			{
				component.teams.Add(BattleLogTeam.DeserializeFromStrDictionary( _dict, _prefix + "teams@" + teams_i + "." ));
			}
			component.started = Common.StringDate.DateTime( _dict[ _prefix + "started"] );
			component.finished = Common.StringDate.DateTime( _dict[ _prefix + "finished"] );
			component.replay_id = _dict[ _prefix + "replay_id"];
			component.gameMode = (Common.EGameMode)int.Parse( _dict[ _prefix + "gameMode"] );
			return (component);
		} // DeserializeFromStrDictionary()






		public override bool Equals(object other)
		{
			BattleLog rhs = other as BattleLog;
			if( rhs == null) { return false; }
			// Teams compare element by element in order, and DateTime.Equals compares ticks only,
			// so two times that differ only in Kind count as equal.
			return(
				teams.SequenceEqual(rhs.teams) &&
				started.Equals(rhs.started) &&
				finished.Equals(rhs.finished) &&
				replay_id.Equals(rhs.replay_id) &&
				gameMode.Equals(rhs.gameMode) &&
				true
			);
		} // Equals()

		public override int GetHashCode()
		{
			int hashCode = 13;
			// The list hashes by its contents, in order, to match Equals.
			hashCode = hashCode * 7 + teams.ItemsHash();
			hashCode = hashCode * 7 + started.GetHashCode();
			hashCode = hashCode * 7 + finished.GetHashCode();
			hashCode = hashCode * 7 + replay_id.GetHashCode();
			hashCode = hashCode * 7 + gameMode.GetHashCode();
			return hashCode;
		} // GetHashCode()

		public BattleLog Copy()
		{
			Message m = Message.Create("BattleLog");
			this.Serialize(m);
			BattleLog message = new BattleLog();
			uint offset = 0;
			message.ParseFromMessage(m, ref offset);
			return message;

		} //Copy()


	} // class BattleLog



} // namespace
