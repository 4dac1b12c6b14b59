/*
 * Records a set of sponsored units, the armies listed before them, a start time and a use count.
 * It converts that record to and from a positional Message, a Persistence.DatabaseObject and a
 * flat string dictionary. Each list is written as a count followed by its elements, and Army and
 * SponsoredUnit handle their own fields through their matching methods. ProfileUnits presents the
 * sponsored units as Unit objects through SponsoredUnit.AsUnit, and Copy round-trips through a
 * Message, so Serialize and ParseFromMessage must keep the same field order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace ServiceMessages
{

	public class SponsoredHeroes : IMessage
	{
		public List<Army> previous_army = new List<Army>( );
		public int timesUsed;
		public List<SponsoredUnit> units = new List<SponsoredUnit>( );
		public System.DateTime started = System.DateTime.UtcNow;

		public SponsoredHeroes()
		{} // SponsoredHeroes()


		public void Serialize(Message message)
		{

			// The wire order is previous_army, units, started, then timesUsed, which differs from
			// the declaration order; ParseFromMessage reads in exactly this order.
			message.Add( previous_army == null ? 0 : previous_army.Count( ) );
			if( previous_army != null ) foreach( Army o in previous_army )
			{
				o.Serialize( message );
			}
			message.Add( units == null ? 0 : units.Count( ) );
			if( units != null ) foreach( SponsoredUnit o in units )
			{
				o.Serialize( message );
			}
			message.Add( Common.StringDate.String( started ) );
			message.Add( timesUsed );

		} // Serialize()


		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage( message, ref offset );

		} //ParseFromMessage()


		/// <summary>
		/// With one army and two units, the first slot holds 1, then come the army's values, then a
		/// slot holding 2, both units' values, and started and timesUsed in the last two slots;
		/// offset ends just past timesUsed.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset)
		{
			if (previous_army == null) { previous_army = new List<Army>(); } else { previous_army.Clear(); }
			int nPostprevious_army = message.GetInt( offset++ );
			for (uint i = 0; i < nPostprevious_army; i++)
			{
				// Both lists were just cleared, so every element is created fresh and appended.
				Army component = ( previous_army.Count > i ) ? previous_army[(int)i] : null;
				if (component == null)
				{
					component = new Army();
					previous_army.Add( component );
				}

				component.ParseFromMessage( message, ref offset );

			} // for i
			if (units == null) { units = new List<SponsoredUnit>(); } else { units.Clear(); }
			int nPostunits = message.GetInt( offset++ );
			for (uint i = 0; i < nPostunits; i++)
			{
				SponsoredUnit component = ( units.Count > i ) ? units[(int)i] : null;
				if (component == null)
				{
					component = new SponsoredUnit();
					units.Add( component );
				}

				component.ParseFromMessage( message, ref offset );

			} // for i

			started = Common.StringDate.DateTime( message.GetString( offset++ ) );
			timesUsed = message.GetInt( offset++ );

		} //ParseFromMessage()


		/// <summary>
		/// This is evaluated lazily on each enumeration, and AsUnit builds a new Unit per element,
		/// so repeated enumeration yields distinct objects whose times_used is 0.
		/// </summary>
		public IEnumerable<Unit> ProfileUnits
		{
			get { return units.Select( u => u.AsUnit ); }
		}


		public Persistence.DatabaseObject ToDatabaseObject()
		{
			Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject( );

			Persistence.DatabaseArray arrayPrevious_army = new Persistence.DatabaseArray( );
			this.previous_army.ForEach( o => arrayPrevious_army.Add(o.ToDatabaseObject()) );
			dbObject.Set( "previous_army", arrayPrevious_army );

			Persistence.DatabaseArray arrayUnits = new Persistence.DatabaseArray( );
			this.units.ForEach( o => arrayUnits.Add(o.ToDatabaseObject()) );
			dbObject.Set( "units", arrayUnits );

			// The start time is stored as a DateTime here but as Common.StringDate text in the
			// Message and string-dictionary forms.
			dbObject.Set( "started", started );
			dbObject.Set( "timesUsed", timesUsed );
			return (dbObject);
		} //ToDatabaseObject

		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{

			// Loaded armies and units are appended to whatever the lists already hold. Absent
			// arrays add nothing, and absent scalars default to the current UTC time and 0.
			Persistence.DatabaseArray arrayPrevious_army = dbObject.GetArray( "previous_army" );
			if( arrayPrevious_army != null)
			{
				for (int i = 0; i < arrayPrevious_army.Count(); i++)
				{
					Army item = new Army();
					item.FromDatabaseObject( arrayPrevious_army.GetObject( i ) );
					this.previous_army.Add( item );
				}
			}

			Persistence.DatabaseArray arrayUnits = dbObject.GetArray( "units" );
			if( arrayUnits != null)
			{
				for (int i = 0; i < arrayUnits.Count(); i++)
				{
					SponsoredUnit item = new SponsoredUnit();
					item.FromDatabaseObject( arrayUnits.GetObject( i ) );
					this.units.Add( item );
				}
			}

			started = dbObject.GetDateTime( "started", System.DateTime.UtcNow );
			timesUsed = dbObject.GetInt( "timesUsed", 0 );
		} //FromDatabaseObject





		public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			// The "!" marker, valued null, lets DeserializeFromStrDictionary tell a present object
			// from an absent one. Under an empty prefix, keys for the first unit start with
			// "units@0.".
			_dict.Add( _prefix + "!", null );
			_dict.Add( _prefix + "previous_army@n", previous_army.Count.ToString() );
			for(int previous_army_i = 0; previous_army_i < previous_army.Count; previous_army_i++)
			{
				Army component = previous_army[previous_army_i];
				if (component != null)
				{ component.SerializeIntoStrDictionary( _dict, _prefix + "previous_army@" + previous_army_i + "."); }
			} // previous_army
			_dict.Add( _prefix + "units@n", units.Count.ToString() );
			for(int units_i = 0; units_i < units.Count; units_i++)
			{
				SponsoredUnit component = units[units_i];
				if (component != null)
				{ component.SerializeIntoStrDictionary( _dict, _prefix + "units@" + units_i + "."); }
			} // units
			_dict.Add( _prefix + "started", Common.StringDate.String( started ) );
			_dict.Add( _prefix + "timesUsed", timesUsed.ToString() );
		} //SerializeIntoStrDictionary();


		public static SponsoredHeroes DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			if( !_dict.ContainsKey( _prefix + "!" ) ) { return( null ); }
			SponsoredHeroes component = new SponsoredHeroes();
			// Both count keys, started and timesUsed must be present and parseable, or the
			// dictionary lookup or int.Parse throws.
			int previous_army_n = int.Parse( _dict[ _prefix + "previous_army@n" ] );
			component.previous_army = new List<Army>();
			for(int previous_army_i = 0; previous_army_i < previous_army_n; previous_army_i++)
			{
				component.previous_army.Add(Army.DeserializeFromStrDictionary( _dict, _prefix + "previous_army@" + previous_army_i + "." ));
			}
			int units_n = int.Parse( _dict[ _prefix + "units@n" ] );
			component.units = new List<SponsoredUnit>();
			for(int units_i = 0; units_i < units_n; units_i++)
			{
				// SponsoredUnit.DeserializeFromStrDictionary returns null when that unit's "!" key
				// is absent, so a gap stays as a null entry at its index.
				component.units.Add(SponsoredUnit.DeserializeFromStrDictionary( _dict, _prefix + "units@" + units_i + "." ));
			}
			component.started = Common.StringDate.DateTime( _dict[ _prefix + "started"] );
			component.timesUsed = int.Parse( _dict[ _prefix + "timesUsed"] );
			return (component);
		} // DeserializeFromStrDictionary()






		public override bool Equals(object other)
		{
			SponsoredHeroes rhs = other as SponsoredHeroes;
			if( rhs == null) { return false; }
			// Lists compare element by element in order using each element's Equals, and started
			// compares by ticks.
			return(
				previous_army.SequenceEqual(rhs.previous_army) &&
				units.SequenceEqual(rhs.units) &&
				started.Equals(rhs.started) &&
				timesUsed.Equals(rhs.timesUsed) &&
				true
			);
		} // Equals()

		public override int GetHashCode()
		{
			int hashCode = 13;
			hashCode = hashCode * 7 + previous_army.GetHashCode();
			hashCode = hashCode * 7 + units.GetHashCode();
			hashCode = hashCode * 7 + started.GetHashCode();
			hashCode = hashCode * 7 + timesUsed.GetHashCode();
			return hashCode;
		} // GetHashCode()

		public SponsoredHeroes Copy()
		{
			Message m = Message.Create("SponsoredHeroes");
			this.Serialize(m);
			SponsoredHeroes message = new SponsoredHeroes();
			uint offset = 0;
			message.ParseFromMessage(m, ref offset);
			return message;

		} //Copy()


	} // class SponsoredHeroes



} // namespace
