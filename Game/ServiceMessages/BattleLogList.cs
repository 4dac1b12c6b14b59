/*
 * Wraps a list of BattleLog records and moves it through the same three forms as each entry: a
 * positional Message, a Persistence.DatabaseObject holding a "battles" array, and a flat string
 * dictionary. Every method writes or reads the count or array, then passes each battle to the
 * matching BattleLog method, so the list's data is the battles' data laid end to end. Copy
 * round-trips through a Message to build a new list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InGame.Utils;


namespace ServiceMessages
{
	public class BattleLogList : IMessage
	{
		public List<BattleLog> battles = new List<BattleLog>( );

		public BattleLogList()
		{} // BattleLogList()


		public void Serialize(Message message)
		{

			// Writes the count and then each battle's values back to back; a null list becomes a
			// count of zero with nothing after it.
			message.Add( battles == null ? 0 : battles.Count( ) );
			if( battles != null ) foreach( BattleLog o in battles )
			{
				o.Serialize( message );
			}

		} // Serialize()


		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage( message, ref offset );

		} //ParseFromMessage()


		/// <summary>
		/// The offset is shared across battles: each BattleLog parse moves it past its own teams
		/// and four trailing fields, so the next battle starts where the previous one ended.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset)
		{
			if (battles == null) { battles = new List<BattleLog>(); } else { battles.Clear(); }
			int nPostbattles = message.GetInt( offset++ );
			for (uint i = 0; i < nPostbattles; i++)
			{
				// The list was just cleared, so each battle is created fresh and appended.
				BattleLog component = ( battles.Count > i ) ? battles[(int)i] : null;
				if (component == null)
				{
					component = new BattleLog();
					battles.Add( component );
				}

				component.ParseFromMessage( message, ref offset );

			} // for i

		} //ParseFromMessage()




		public Persistence.DatabaseObject ToDatabaseObject()
		{
			Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject( );

			Persistence.DatabaseArray arrayBattles = new Persistence.DatabaseArray( );
			this.battles.ForEach( o => arrayBattles.Add(o.ToDatabaseObject()) );
			dbObject.Set( "battles", arrayBattles );
			return (dbObject);
		} //ToDatabaseObject

		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{

			// Battles are appended to the existing list; a missing "battles" array adds nothing.
			Persistence.DatabaseArray arrayBattles = dbObject.GetArray( "battles" );
			if( arrayBattles != null)
			{
				for (int i = 0; i < arrayBattles.Count(); i++)
				{
					BattleLog item = new BattleLog();
					item.FromDatabaseObject( arrayBattles.GetObject( i ) );
					this.battles.Add( item );
				}
			}

		} //FromDatabaseObject





		public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			_dict.Add( _prefix + "!", null );
			_dict.Add( _prefix + "battles@n", battles.Count.ToString() );
			for(int battles_i = 0; battles_i < battles.Count; battles_i++)
			{
				BattleLog component = battles[battles_i];
				if (component != null)
				{ component.SerializeIntoStrDictionary( _dict, _prefix + "battles@" + battles_i + "."); }
			} // battles
		} //SerializeIntoStrDictionary();


		public static BattleLogList DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			if( !_dict.ContainsKey( _prefix + "!" ) ) { return( null ); }
			BattleLogList component = new BattleLogList();
			// The count key is required; with an empty prefix it is "battles@n", and a missing or
			// non-numeric value throws.
			int battles_n = int.Parse( _dict[ _prefix + "battles@n" ] );
			component.battles = new List<BattleLog>();
			for(int battles_i = 0; battles_i < battles_n; battles_i++)
			{
				component.battles.Add(BattleLog.DeserializeFromStrDictionary( _dict, _prefix + "battles@" + battles_i + "." ));
			}
			return (component);
		} // DeserializeFromStrDictionary()






		public override bool Equals(object other)
		{
			BattleLogList rhs = other as BattleLogList;
			if( rhs == null) { return false; }
			return(
				battles.SequenceEqual(rhs.battles) &&
				true
			);
		} // Equals()

		public override int GetHashCode()
		{
			int hashCode = 13;
			// Hashes each battle in order, matching the comparison in Equals.
			hashCode = unchecked( hashCode * 7 + battles.ItemsHash( ) );
			return hashCode;
		} // GetHashCode()

		public BattleLogList Copy()
		{
			Message m = Message.Create("BattleLogList");
			this.Serialize(m);
			BattleLogList message = new BattleLogList();
			uint offset = 0;
			message.ParseFromMessage(m, ref offset);
			return message;

		} //Copy()


	} // class BattleLogList



} // namespace
