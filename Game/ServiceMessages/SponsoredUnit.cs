/*
 * Describes one sponsored unit, with a name, level, power level and two equip flags, and converts
 * it to and from a positional Message, a Persistence.DatabaseObject and a flat string dictionary.
 * The Message form is five values in a fixed order, so Serialize and ParseFromMessage must change
 * together, and Copy depends on that pair. AsUnit projects the record onto a new Unit carrying its
 * name and levels.
 */
using System;
using System.Collections.Generic;


namespace ServiceMessages
{
	/// <summary>
	/// In the debugger, an instance shows its name and level in place of the type name.
	/// </summary>
	[System.Diagnostics.DebuggerDisplayAttribute("sponsored {name} lvl {level}")]
	public class SponsoredUnit : IMessage
	{
		public string name = string.Empty;
		public int level;
		public int power_level;
		public bool canEquip;
		public bool isEquipped;

		public SponsoredUnit()
		{} // SponsoredUnit()


		public void Serialize(Message message)
		{

			message.Add( name );
			message.Add( level );
			message.Add( power_level );
			message.Add( canEquip );
			message.Add( isEquipped );

		} // Serialize()


		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage( message, ref offset );

		} //ParseFromMessage()


		/// <summary>
		/// Consumes exactly five slots from offset, so a containing list can parse the next unit
		/// from where this one stops.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset)
		{

			name = message.GetString( offset++ );
			level = message.GetInt( offset++ );
			power_level = message.GetInt( offset++ );
			canEquip = message.GetBoolean( offset++ );
			isEquipped = message.GetBoolean( offset++ );

		} //ParseFromMessage()




		public Persistence.DatabaseObject ToDatabaseObject()
		{
			Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject( );
			dbObject.Set( "name", name );
			dbObject.Set( "level", level );
			dbObject.Set( "power_level", power_level );
			dbObject.Set( "canEquip", canEquip );
			dbObject.Set( "isEquipped", isEquipped );
			return (dbObject);
		} //ToDatabaseObject

		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{

			// Missing fields default to an empty name, zero levels and false flags.
			name = dbObject.GetString( "name", string.Empty );
			level = dbObject.GetInt( "level", 0 );
			power_level = dbObject.GetInt( "power_level", 0 );
			canEquip = dbObject.GetBool( "canEquip", false );
			isEquipped = dbObject.GetBool( "isEquipped", false );
		} //FromDatabaseObject





		public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			_dict.Add( _prefix + "!", null );
			_dict.Add( _prefix + "name", name );
			_dict.Add( _prefix + "level", level.ToString() );
			_dict.Add( _prefix + "power_level", power_level.ToString() );
			// Flags are written as "1" or "0"; on reading, any text other than "1" becomes false.
			_dict.Add( _prefix + "canEquip",  canEquip ? "1" : "0" );
			_dict.Add( _prefix + "isEquipped",  isEquipped ? "1" : "0" );
		} //SerializeIntoStrDictionary();


		public static SponsoredUnit DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			// Returns null when the "!" marker is absent, so containing lists keep a null at that
			// index; every other key must then be present or the lookup throws.
			if( !_dict.ContainsKey( _prefix + "!" ) ) { return( null ); }
			SponsoredUnit component = new SponsoredUnit();
			component.name = _dict[ _prefix + "name"];
			component.level = int.Parse( _dict[ _prefix + "level"] );
			component.power_level = int.Parse( _dict[ _prefix + "power_level"] );
			component.canEquip = _dict[ _prefix + "canEquip"] == "1";
			component.isEquipped = _dict[ _prefix + "isEquipped"] == "1";
			return (component);
		} // DeserializeFromStrDictionary()






		public override bool Equals(object other)
		{
			SponsoredUnit rhs = other as SponsoredUnit;
			if( rhs == null) { return false; }
			return(
				name.Equals(rhs.name) &&
				level.Equals(rhs.level) &&
				power_level.Equals(rhs.power_level) &&
				canEquip.Equals(rhs.canEquip) &&
				isEquipped.Equals(rhs.isEquipped) &&
				true
			);
		} // Equals()

		public override int GetHashCode()
		{
			int hashCode = 13;
			// Hashes the same five fields that Equals compares, so equal units hash alike.
			hashCode = hashCode * 7 + name.GetHashCode();
			hashCode = hashCode * 7 + level.GetHashCode();
			hashCode = hashCode * 7 + power_level.GetHashCode();
			hashCode = hashCode * 7 + canEquip.GetHashCode();
			hashCode = hashCode * 7 + isEquipped.GetHashCode();
			return hashCode;
		} // GetHashCode()

		public SponsoredUnit Copy()
		{
			Message m = Message.Create("SponsoredUnit");
			this.Serialize(m);
			SponsoredUnit message = new SponsoredUnit();
			uint offset = 0;
			message.ParseFromMessage(m, ref offset);
			return message;

		} //Copy()


		public Unit AsUnit
		{
		  get
		  {
		    // Each access builds a new Unit, with times_used set to 0 instead of carrying over any
		    // count.
		    return new Unit
		    {
		      name = name,
		      level = level,
		      power_level = power_level,
		      times_used = 0
		    };
		  }
		}


	} // class SponsoredUnit



} // namespace
