/*
 * Holds a list of ChatMessage entries and converts it to and from a Message, a DatabaseObject and
 * a flat string dictionary. Each entry converts itself, and the log only adds the list length and
 * the order. On the wire a count comes first and the entries follow in list order. Copy serializes
 * the log and parses it back into a new instance.
 */
using System.Collections.Generic;
using System.Linq;
using Persistence;
using InGame.Utils;


namespace ServiceMessages {


public class ChatLog : IMessage {

	public List<ChatMessage> msgs = new List<ChatMessage> ();

	public ChatLog () {}
	/// <summary>
	/// A null list is written as a count of 0 with no entries, so the reader gets an empty list.
	/// </summary>
	public void Serialize (Message message) {
		message.Add ((msgs == null)? 0 : msgs.Count ());
		if (msgs != null) {
			foreach (ChatMessage i_ in msgs) {
				i_.Serialize (message);
			}
		}
	}

	public void ParseFromMessage (Message message) {
		uint offset = 0;
		ParseFromMessage (message, ref offset);
	}

	/// <summary>
	/// Reads the count and then lets each new ChatMessage read its own values from the shared
	/// offset, so entries must be parsed in the order they were written.
	/// </summary>
	public void ParseFromMessage (Message message, ref uint offset) {
		int msgsLength = message.GetInt (offset++);
		if (msgs == null) msgs = new List<ChatMessage> ();
		else msgs.Clear ();
		for (int i_ = 0; i_ < msgsLength; i_++) {
			ChatMessage msgs_item_ = null;
			if (msgs.Count > i_) {
				msgs_item_ = msgs[i_];
			} else {
				msgs_item_ = new ChatMessage ();
				msgs.Add (msgs_item_);
			}
			msgs_item_.ParseFromMessage (message, ref offset);
		}
	}

	public Persistence.DatabaseObject ToDatabaseObject () {
		var dbObject = new Persistence.DatabaseObject ();
		var pmsgs = new Persistence.DatabaseArray ();
		msgs.ForEach (o => {
			pmsgs.Add (o.ToDatabaseObject ());
		});
		dbObject.Set ("msgs", pmsgs);
		return dbObject;
	}

	/// <summary>
	/// Entries are appended to whatever msgs already holds, so calling this on a log that already
	/// has entries keeps them. A missing "msgs" array leaves the list unchanged.
	/// </summary>
	public void FromDatabaseObject (Persistence.DatabaseObject dbObject) {
		var pmsgs = dbObject.GetArray ("msgs");
		if (pmsgs != null) {
			for (int reg_ = 0; reg_ < pmsgs.Count (); reg_++) {
				var e_ = new ChatMessage ();
				e_.FromDatabaseObject (pmsgs.GetObject (reg_));
				msgs.Add (e_);
			}
		}
	}

	/// <summary>
	/// The list is stored as a count under "msgs@n" plus one entry per index under its own prefix;
	/// with an empty _prefix, item 0 is written under "msgs@0.".
	/// </summary>
	public void SerializeIntoStrDictionary (Dictionary<string, string> _dict, string _prefix = "") {
		_dict.Add (_prefix + "!", null);
		_dict.Add (_prefix + "msgs@n", msgs.Count.ToString ());
		for (int __i = 0; __i < msgs.Count; __i++) {
			ChatMessage __item = msgs[__i];
			if (__item != null) __item.SerializeIntoStrDictionary (_dict, _prefix + "msgs@" + __i + ".");
		}
	}

	public static ChatLog DeserializeFromStrDictionary (Dictionary<string, string> _dict, string _prefix = "") {
		if (!_dict.ContainsKey (_prefix + "!")) return null;
		ChatLog r = new ChatLog ();
		int msgsLength = int.Parse (_dict[_prefix + "msgs@n"]);
		r.msgs = new List<ChatMessage> ();
		for (int __i = 0; __i < msgsLength; __i++) {
			r.msgs.Add (ChatMessage.DeserializeFromStrDictionary (_dict, _prefix + "msgs@" + __i + "."));
		}
		return r;
	}

	public override bool Equals (object other) {
		var o = other as ChatLog;
		if (o == null) return false;
		return (this.msgs.SequenceEqual (o.msgs));
	}

	public override int GetHashCode () {
		int hash = 13;
		hash = (hash * 7) + msgs.ItemsHash ();
		return hash;
	}

	public ChatLog Copy () {
		Message msg = Message.Create ("ChatLog");
		this.Serialize (msg);
		ChatLog r = new ChatLog ();
		uint i = 0;
		r.ParseFromMessage (msg, ref i);
		return r;
	}

}


}
