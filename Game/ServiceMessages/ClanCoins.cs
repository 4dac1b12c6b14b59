/*
 * Pairs a string type with an integer value and converts it to and from a Message, a
 * DatabaseObject and a flat string dictionary. The wire order is type and then value, and
 * ParseFromMessage reads them back in that order. Copy creates a separate instance by writing to a
 * Message and parsing it back.
 */
using System.Collections.Generic;
using Persistence;


namespace ServiceMessages {
public class ClanCoins : IMessage {

	public string type = string.Empty;
	public int value;

	public ClanCoins () {}
	public void Serialize (Message message) {
		message.Add (type);
		message.Add (value);
	}

	public void ParseFromMessage (Message message) {
		uint offset = 0;
		ParseFromMessage (message, ref offset);
	}

	public void ParseFromMessage (Message message, ref uint offset) {
		this.type = message.GetString (offset++);
		this.value = message.GetInt (offset++);
	}

	public Persistence.DatabaseObject ToDatabaseObject () {
		var dbObject = new Persistence.DatabaseObject ();
		dbObject.Set ("type", type);
		dbObject.Set ("value", value);
		return dbObject;
	}

	/// <summary>
	/// Missing keys fall back to an empty type and a value of 0.
	/// </summary>
	public void FromDatabaseObject (Persistence.DatabaseObject dbObject) {
		type = dbObject.GetString ("type", string.Empty);
		value = dbObject.GetInt ("value", 0);
	}

	public void SerializeIntoStrDictionary (Dictionary<string, string> _dict, string _prefix = "") {
		_dict.Add (_prefix + "!", null);
		_dict.Add (_prefix + "type", type);
		_dict.Add (_prefix + "value", value.ToString ());
	}

	/// <summary>
	/// Returns null when the "!" marker for this prefix is absent. int.Parse throws if the value
	/// string is not a valid integer.
	/// </summary>
	public static ClanCoins DeserializeFromStrDictionary (Dictionary<string, string> _dict, string _prefix = "") {
		if (!_dict.ContainsKey (_prefix + "!")) return null;
		ClanCoins r = new ClanCoins ();
		r.type = _dict[_prefix + "type"];
		r.value = int.Parse (_dict[_prefix + "value"]);
		return r;
	}

	public override bool Equals (object other) {
		var o = other as ClanCoins;
		if (o == null) return false;
		return (this.type.Equals (o.type)
			&& this.value.Equals (o.value)
		);
	}

	public override int GetHashCode () {
		int hash = 13;
		hash = (hash * 7) + type.GetHashCode ();
		hash = (hash * 7) + value.GetHashCode ();
		return hash;
	}

	public ClanCoins Copy () {
		Message msg = Message.Create ("ClanCoins");
		this.Serialize (msg);
		ClanCoins r = new ClanCoins ();
		uint i = 0;
		r.ParseFromMessage (msg, ref i);
		return r;
	}

}


}
