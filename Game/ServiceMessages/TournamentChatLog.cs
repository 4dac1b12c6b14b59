/*
 * Carries the tournament chat history between three forms: the wire Message, a DatabaseObject and
 * a flat string dictionary. On the wire it is an int count followed by each entry's own fields.
 * ParseFromMessage reads the count, then lets each TournamentChatMessageBroadcast move the shared
 * offset past its four strings. TournamentChatManager parses the lobby's reply into it and appends
 * broadcast lines to messages, and TournamentChatController compares its rows against that list.
 */
using System.Collections.Generic;
using Persistence;

namespace ServiceMessages
{
	/// <summary>
	/// The tournament chat history as the lobby sends it ("Tournament.ChatLog"): a count followed by
	/// each TournamentChatMessageBroadcast in list order.
	/// </summary>
	public class TournamentChatLog : IMessage
	{
		/// <summary>
		/// Entries keep list order: Serialize writes them in this order and ParseFromMessage
		/// rebuilds them in the same order.
		/// </summary>
		public List<TournamentChatMessageBroadcast> messages = new List<TournamentChatMessageBroadcast>();

		public TournamentChatLog()
		{
		}

		public void Serialize(Message message)
		{
			// A null list is written as count 0, so a reader gets an empty log rather than a
			// broken stream.
			message.Add(messages == null ? 0 : messages.Count);
			if (messages != null)
			{
				foreach (TournamentChatMessageBroadcast item in messages)
				{
					item.Serialize(message);
				}
			}
		}

		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		public void ParseFromMessage(Message message, ref uint offset)
		{
			// With a count of 2 read at offset 0, the loop reads two entries of four strings each
			// and leaves offset at 9.
			int count = message.GetInt(offset++);
			// The existing list is cleared and reused, so parsing into an old log replaces its
			// entries instead of adding to them.
			if (messages == null)
				messages = new List<TournamentChatMessageBroadcast>();
			else
				messages.Clear();
			for (int i = 0; i < count; i++)
			{
				var item = new TournamentChatMessageBroadcast();
				item.ParseFromMessage(message, ref offset);
				messages.Add(item);
			}
		}

		public DatabaseObject ToDatabaseObject()
		{
			var dbObject = new DatabaseObject();
			var array = new DatabaseArray();
			messages.ForEach(o => array.Add(o.ToDatabaseObject()));
			dbObject.Set("messages", array);
			return dbObject;
		}

		public void FromDatabaseObject(DatabaseObject dbObject)
		{
			// A missing "messages" array leaves an empty list, not null.
			messages = new List<TournamentChatMessageBroadcast>();
			var array = dbObject.GetArray("messages");
			if (array != null)
			{
				for (int i = 0; i < array.Count(); i++)
				{
					var item = new TournamentChatMessageBroadcast();
					item.FromDatabaseObject(array.GetObject(i));
					messages.Add(item);
				}
			}
		}

		public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			// Dictionary.Add throws on a key that is already present, so each nested prefix must
			// be distinct.
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "messages@n", messages.Count.ToString());
			for (int i = 0; i < messages.Count; i++)
			{
				// A null entry writes no keys at all, so its index shows only in the count.
				if (messages[i] != null) messages[i].SerializeIntoStrDictionary(_dict, _prefix + "messages@" + i + ".");
			}
		}
	}
}
