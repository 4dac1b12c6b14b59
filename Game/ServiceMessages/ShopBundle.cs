/*
 * Describes a shop bundle: identifiers, an end time, a hero to unlock, a token count and an
 * availability flag. It converts these to and from a Message, a DatabaseObject and a flat string
 * dictionary. On the wire and in the dictionary, finished travels as a string produced by
 * Common.StringDate and is parsed back with the same helper. The database form stores the DateTime
 * directly. Copy round-trips through a Message, so its finished value passes through that string
 * form.
 */
using System.Collections.Generic;
using Persistence;


namespace ServiceMessages {
public class ShopBundle : IMessage {

	public string sku = string.Empty;
	public string bundle_id = string.Empty;
	/// <summary>
	/// Defaults to the UTC time when the instance is created, so a bundle that is never filled in
	/// ends at its own creation time.
	/// </summary>
	public System.DateTime finished = System.DateTime.UtcNow;
	public string unlock_hero = string.Empty;
	public int tokens;
	public bool is_available;

	public ShopBundle () {}
	public void Serialize (Message message) {
		message.Add (sku);
		message.Add (bundle_id);
		message.Add (Common.StringDate.String (finished));
		message.Add (unlock_hero);
		message.Add (tokens);
		message.Add (is_available);
	}

	public void ParseFromMessage (Message message) {
		uint offset = 0;
		ParseFromMessage (message, ref offset);
	}

	/// <summary>
	/// Reads six consecutive values in the order Serialize writes them and advances offset by six,
	/// so the two methods must be changed together.
	/// </summary>
	public void ParseFromMessage (Message message, ref uint offset) {
		this.sku = message.GetString (offset++);
		this.bundle_id = message.GetString (offset++);
		this.finished = Common.StringDate.DateTime (message.GetString (offset++));
		this.unlock_hero = message.GetString (offset++);
		this.tokens = message.GetInt (offset++);
		this.is_available = message.GetBoolean (offset++);
	}

	public Persistence.DatabaseObject ToDatabaseObject () {
		var dbObject = new Persistence.DatabaseObject ();
		dbObject.Set ("sku", sku);
		dbObject.Set ("bundle_id", bundle_id);
		dbObject.Set ("finished", finished);
		dbObject.Set ("unlock_hero", unlock_hero);
		dbObject.Set ("tokens", tokens);
		dbObject.Set ("is_available", is_available);
		return dbObject;
	}

	/// <summary>
	/// A record without "finished" gets the current UTC time, not a fixed value, so loading the
	/// same record twice can give different end times.
	/// </summary>
	public void FromDatabaseObject (Persistence.DatabaseObject dbObject) {
		sku = dbObject.GetString ("sku", string.Empty);
		bundle_id = dbObject.GetString ("bundle_id", string.Empty);
		finished = dbObject.GetDateTime ("finished", System.DateTime.UtcNow);
		unlock_hero = dbObject.GetString ("unlock_hero", string.Empty);
		tokens = dbObject.GetInt ("tokens", 0);
		is_available = dbObject.GetBool ("is_available", false);
	}

	public void SerializeIntoStrDictionary (Dictionary<string, string> _dict, string _prefix = "") {
		_dict.Add (_prefix + "!", null);
		_dict.Add (_prefix + "sku", sku);
		_dict.Add (_prefix + "bundle_id", bundle_id);
		_dict.Add (_prefix + "finished", Common.StringDate.String (finished));
		_dict.Add (_prefix + "unlock_hero", unlock_hero);
		_dict.Add (_prefix + "tokens", tokens.ToString ());
		// The flag is stored as "1" or "0", and on reading any string other than "1" becomes
		// false.
		_dict.Add (_prefix + "is_available", is_available ? "1" : "0");
	}

	public static ShopBundle DeserializeFromStrDictionary (Dictionary<string, string> _dict, string _prefix = "") {
		if (!_dict.ContainsKey (_prefix + "!")) return null;
		ShopBundle r = new ShopBundle ();
		r.sku = _dict[_prefix + "sku"];
		r.bundle_id = _dict[_prefix + "bundle_id"];
		r.finished = Common.StringDate.DateTime (_dict[_prefix + "finished"]);
		r.unlock_hero = _dict[_prefix + "unlock_hero"];
		r.tokens = int.Parse (_dict[_prefix + "tokens"]);
		r.is_available = _dict[_prefix + "is_available"] == "1";
		return r;
	}

	public override bool Equals (object other) {
		var o = other as ShopBundle;
		if (o == null) return false;
		return (this.sku.Equals (o.sku)
			&& this.bundle_id.Equals (o.bundle_id)
			&& this.finished.Equals (o.finished)
			&& this.unlock_hero.Equals (o.unlock_hero)
			&& this.tokens.Equals (o.tokens)
			&& this.is_available.Equals (o.is_available)
		);
	}

	/// <summary>
	/// Uses the same 13-then-times-7 folding as the other messages, over all six fields in
	/// declaration order.
	/// </summary>
	public override int GetHashCode () {
		int hash = 13;
		hash = (hash * 7) + sku.GetHashCode ();
		hash = (hash * 7) + bundle_id.GetHashCode ();
		hash = (hash * 7) + finished.GetHashCode ();
		hash = (hash * 7) + unlock_hero.GetHashCode ();
		hash = (hash * 7) + tokens.GetHashCode ();
		hash = (hash * 7) + is_available.GetHashCode ();
		return hash;
	}

	public ShopBundle Copy () {
		Message msg = Message.Create ("ShopBundle");
		this.Serialize (msg);
		ShopBundle r = new ShopBundle ();
		uint i = 0;
		r.ParseFromMessage (msg, ref i);
		return r;
	}

}


}
