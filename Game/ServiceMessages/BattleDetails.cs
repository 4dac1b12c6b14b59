/*
 * Carries a battle's room id, scene id and server address between four forms: a positional
 * Message, a DatabaseObject, a flat string dictionary and a copy of itself. Serialize and
 * ParseFromMessage must list the three fields in the same order, because reading goes by position,
 * not by name. Copy relies on that pairing by writing into a new Message and reading it back.
 */
using System.Collections.Generic;
using Persistence;


namespace ServiceMessages {
public class BattleDetails : IMessage {

	public string roomId = string.Empty;
	public string sceneId = string.Empty;
	public string serverAddress = string.Empty;

	public BattleDetails () {}
	public void Serialize (Message message) {
		message.Add (roomId);
		message.Add (sceneId);
		message.Add (serverAddress);
	}

	public void ParseFromMessage (Message message) {
		uint offset = 0;
		ParseFromMessage (message, ref offset);
	}

	/// <summary>
	/// Reads three consecutive strings starting at offset and leaves offset just past them, so a
	/// caller can parse further values from the same message.
	/// </summary>
	public void ParseFromMessage (Message message, ref uint offset) {
		this.roomId = message.GetString (offset++);
		this.sceneId = message.GetString (offset++);
		this.serverAddress = message.GetString (offset++);
	}

	public Persistence.DatabaseObject ToDatabaseObject () {
		var dbObject = new Persistence.DatabaseObject ();
		dbObject.Set ("roomId", roomId);
		dbObject.Set ("sceneId", sceneId);
		dbObject.Set ("serverAddress", serverAddress);
		return dbObject;
	}

	public void FromDatabaseObject (Persistence.DatabaseObject dbObject) {
		roomId = dbObject.GetString ("roomId", string.Empty);
		sceneId = dbObject.GetString ("sceneId", string.Empty);
		serverAddress = dbObject.GetString ("serverAddress", string.Empty);
	}

	/// <summary>
	/// The "!" key marks that an instance was written under this prefix;
	/// DeserializeFromStrDictionary returns null when it is absent.
	/// </summary>
	public void SerializeIntoStrDictionary (Dictionary<string, string> _dict, string _prefix = "") {
		_dict.Add (_prefix + "!", null);
		_dict.Add (_prefix + "roomId", roomId);
		_dict.Add (_prefix + "sceneId", sceneId);
		_dict.Add (_prefix + "serverAddress", serverAddress);
	}

	public static BattleDetails DeserializeFromStrDictionary (Dictionary<string, string> _dict, string _prefix = "") {
		if (!_dict.ContainsKey (_prefix + "!")) return null;
		BattleDetails r = new BattleDetails ();
		r.roomId = _dict[_prefix + "roomId"];
		r.sceneId = _dict[_prefix + "sceneId"];
		r.serverAddress = _dict[_prefix + "serverAddress"];
		return r;
	}

	public override bool Equals (object other) {
		var o = other as BattleDetails;
		if (o == null) return false;
		return (this.roomId.Equals (o.roomId)
			&& this.sceneId.Equals (o.sceneId)
			&& this.serverAddress.Equals (o.serverAddress)
		);
	}

	/// <summary>
	/// Folds each field into the running value as hash * 7 + field hash, starting from 13, so the
	/// result is ((13*7 + roomId)*7 + sceneId)*7 + serverAddress.
	/// </summary>
	public override int GetHashCode () {
		int hash = 13;
		hash = (hash * 7) + roomId.GetHashCode ();
		hash = (hash * 7) + sceneId.GetHashCode ();
		hash = (hash * 7) + serverAddress.GetHashCode ();
		return hash;
	}

	public BattleDetails Copy () {
		Message msg = Message.Create ("BattleDetails");
		this.Serialize (msg);
		BattleDetails r = new BattleDetails ();
		uint i = 0;
		r.ParseFromMessage (msg, ref i);
		return r;
	}

}


}
