/*
 * Holds a tournament's id, round count and lists of scenes, players and battles, and converts it
 * between a positional Message, a DatabaseObject and a flat string dictionary. Each list is
 * written as a count followed by its items. Every item delegates to its own type's methods,
 * passing the same message offset or a longer key prefix, so nested objects are handled by
 * recursion. Readers rely on the writers' exact order: id, num_rounds, scenes, players, battles.
 * Copy builds an independent instance by serializing into a Message and parsing it back.
 */
using System.Collections.Generic;
using Persistence;
using System.Linq;
using System;

namespace ServiceMessages
{
	public class Tournament : IMessage
	{
		 public string id = string.Empty;
		 public int num_rounds;
		 public List<TournamentScene> scenes = new List<TournamentScene>();
		 public List<TournamentPlayer> players = new List<TournamentPlayer>();
		 public List<TournamentBattle> battles = new List<TournamentBattle>();

		public Tournament ()
		{
		}

		public void Serialize (Message message)
		{
			message.Add(this.id);
			message.Add(this.num_rounds);
			// A null list is written as a zero count, so it reads back as an empty list rather
			// than null.
			message.Add(this.scenes == null ? 0 : this.scenes.Count());
			if (this.scenes != null)
			{
				foreach (TournamentScene item in scenes)
				{
					item.Serialize(message);
				}
			}
			message.Add(this.players == null ? 0 : this.players.Count());
			if (this.players != null)
			{
				foreach (TournamentPlayer item in players)
				{
					item.Serialize(message);
				}
			}
			message.Add(this.battles == null ? 0 : this.battles.Count());
			if (this.battles != null)
			{
				foreach (TournamentBattle item in battles)
				{
					item.Serialize(message);
				}
			}

		}

		public void ParseFromMessage (Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		/// <summary>
		/// Offset is shared with the caller and with every nested item parse, so on return it
		/// points just past this tournament's last field.
		/// </summary>
		public void ParseFromMessage (Message message, ref uint offset)
		{
			this.id = message.GetString(offset++);
			this.num_rounds = message.GetInt(offset++);

			// The count is an int compared against a uint index, and both widen to long, so a
			// negative count reads no items.
			int n_scenes = message.GetInt(offset++);
			// Existing items are removed before reading, so parsing into a used instance replaces
			// its lists rather than appending to them.
			if (scenes != null)
				scenes.Clear();
			else
				scenes = new List<TournamentScene>();
			for (uint i = 0; i < n_scenes; i++)
			{
				TournamentScene scenesVal = null;

				if (scenes.Count > i)
				{
					scenesVal = scenes[(int)i];
				} else {
					scenesVal = new TournamentScene();
					scenes.Add(scenesVal);
				}
				scenesVal.ParseFromMessage(message, ref offset);
			}

			int n_players = message.GetInt(offset++);
			if (players != null)
				players.Clear();
			else
				players = new List<TournamentPlayer>();
			for (uint i = 0; i < n_players; i++)
			{
				TournamentPlayer playersVal = null;

				if (players.Count > i)
				{
					playersVal = players[(int)i];
				} else {
					playersVal = new TournamentPlayer();
					players.Add(playersVal);
				}
				playersVal.ParseFromMessage(message, ref offset);
			}

			int n_battles = message.GetInt(offset++);
			if (battles != null)
				battles.Clear();
			else
				battles = new List<TournamentBattle>();
			for (uint i = 0; i < n_battles; i++)
			{
				TournamentBattle battlesVal = null;

				if (battles.Count > i)
				{
					battlesVal = battles[(int)i];
				} else {
					battlesVal = new TournamentBattle();
					battles.Add(battlesVal);
				}
				battlesVal.ParseFromMessage(message, ref offset);
			}

		}

		public DatabaseObject ToDatabaseObject ()
		{ 	
			DatabaseObject dbObject = new DatabaseObject();
			dbObject.Set("id", this.id);
			dbObject.Set("num_rounds", this.num_rounds);
			DatabaseArray dbObject_scenes = new DatabaseArray();
			this.scenes.ForEach(o=>dbObject_scenes.Add(o.ToDatabaseObject()));
			dbObject.Set("scenes", dbObject_scenes);
			DatabaseArray dbObject_players = new DatabaseArray();
			this.players.ForEach(o=>dbObject_players.Add(o.ToDatabaseObject()));
			dbObject.Set("players", dbObject_players);
			DatabaseArray dbObject_battles = new DatabaseArray();
			this.battles.ForEach(o=>dbObject_battles.Add(o.ToDatabaseObject()));
			dbObject.Set("battles", dbObject_battles);
			return dbObject;
		}
		
		/// <summary>
		/// Items are appended to whatever the lists already hold, and a missing array leaves its
		/// list untouched; the scalar fields fall back to an empty string and 0.
		/// </summary>
		public void FromDatabaseObject (DatabaseObject dbObject)
		{	
			this.id = dbObject.GetString("id", string.Empty);
			this.num_rounds = dbObject.GetInt("num_rounds", 0);
			DatabaseArray scenesArray = dbObject.GetArray("scenes");
			if (scenesArray != null)
			{
				for (int i = 0; i < scenesArray.Count(); i++)
				{
					TournamentScene val = new TournamentScene();
					val.FromDatabaseObject(scenesArray.GetObject(i));
					this.scenes.Add(val);
				}
			}
			DatabaseArray playersArray = dbObject.GetArray("players");
			if (playersArray != null)
			{
				for (int i = 0; i < playersArray.Count(); i++)
				{
					TournamentPlayer val = new TournamentPlayer();
					val.FromDatabaseObject(playersArray.GetObject(i));
					this.players.Add(val);
				}
			}
			DatabaseArray battlesArray = dbObject.GetArray("battles");
			if (battlesArray != null)
			{
				for (int i = 0; i < battlesArray.Count(); i++)
				{
					TournamentBattle val = new TournamentBattle();
					val.FromDatabaseObject(battlesArray.GetObject(i));
					this.battles.Add(val);
				}
			}
		}

		public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			_dict.Add(_prefix + "!", null);
			_dict.Add(_prefix + "id", this.id);
			_dict.Add(_prefix + "num_rounds", this.num_rounds.ToString());
			int scenes_i;
			_dict.Add(_prefix+"scenes@n", this.scenes.Count.ToString());
			for (scenes_i = 0; scenes_i < scenes.Count; scenes_i++)
			{
				TournamentScene obj = scenes[scenes_i];
				// A null item is skipped but still counted, so its index has no "!" marker and the
				// reader puts null back in that position.
				if (obj != null)
					obj.SerializeIntoStrDictionary(_dict, _prefix+"scenes@"+scenes_i.ToString()+ ".");
			}
			int players_i;
			_dict.Add(_prefix+"players@n", this.players.Count.ToString());
			for (players_i = 0; players_i < players.Count; players_i++)
			{
				TournamentPlayer obj = players[players_i];
				if (obj != null)
					obj.SerializeIntoStrDictionary(_dict, _prefix+"players@"+players_i.ToString()+ ".");
			}
			int battles_i;
			_dict.Add(_prefix+"battles@n", this.battles.Count.ToString());
			for (battles_i = 0; battles_i < battles.Count; battles_i++)
			{
				TournamentBattle obj = battles[battles_i];
				if (obj != null)
					obj.SerializeIntoStrDictionary(_dict, _prefix+"battles@"+battles_i.ToString()+ ".");
			}

		}
		
		public static Tournament DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
		{
			// Keys other than the marker are read with the indexer and int.Parse, so a present
			// marker with a missing or non-numeric field throws.
			if (!_dict.ContainsKey(_prefix + "!"))
				return null;
			Tournament result = new Tournament();
			result.id = (_dict[_prefix + "id"]);
			result.num_rounds = int.Parse(_dict[_prefix + "num_rounds"]);
			int scenes_i;
			int scenes_n = int.Parse(_dict[_prefix + "scenes@n"]);
			// Fresh lists replace the constructor's lists, and each element comes from its own
			// type's reader using the same index prefixes the writer used.
			result.scenes = new List<TournamentScene>();
			for (scenes_i = 0; scenes_i < scenes_n; scenes_i++)
			{
				result.scenes.Add(TournamentScene.DeserializeFromStrDictionary(_dict, _prefix + "scenes@" + scenes_i.ToString() + "."));
			}
			int players_i;
			int players_n = int.Parse(_dict[_prefix + "players@n"]);
			result.players = new List<TournamentPlayer>();
			for (players_i = 0; players_i < players_n; players_i++)
			{
				result.players.Add(TournamentPlayer.DeserializeFromStrDictionary(_dict, _prefix + "players@" + players_i.ToString() + "."));
			}
			int battles_i;
			int battles_n = int.Parse(_dict[_prefix + "battles@n"]);
			result.battles = new List<TournamentBattle>();
			for (battles_i = 0; battles_i < battles_n; battles_i++)
			{
				result.battles.Add(TournamentBattle.DeserializeFromStrDictionary(_dict, _prefix + "battles@" + battles_i.ToString() + "."));
			}

			return result;
		}

		public override bool Equals (object other)
		{
			Tournament message = other as Tournament;
			if (message == null)
				return false;
			// Lists are compared element by element in order using each element's Equals, so the
			// same items in a different order are unequal.
			return 
				this.id.Equals(message.id) && 
				this.num_rounds.Equals(message.num_rounds) && 
				this.scenes.SequenceEqual(message.scenes) && 
				this.players.SequenceEqual(message.players) && 
				this.battles.SequenceEqual(message.battles);

		}

		public override int GetHashCode ()
		{
			unchecked
			{
				// Arithmetic wraps silently inside unchecked; for example, id and num_rounds
				// contribute as ((13 * 7) + idHash) * 7 + num_rounds.
				int hash = 13;
				hash = (hash * 7) + this.id.GetHashCode();
				hash = (hash * 7) + this.num_rounds.GetHashCode();
				// The hash uses the list lengths, which Equal Tournaments always share.
				hash = (hash * 7) + this.scenes.Count;
				hash = (hash * 7) + this.players.Count;
				hash = (hash * 7) + this.battles.Count;

				return hash;
			}
		}

		public Tournament Copy ()
		{
			// The new instance starts with empty lists, so parsing creates new item objects and
			// the copy shares no list or item with this one.
			Message message = Message.Create("Tournament");
			this.Serialize(message);
			Tournament val = new Tournament();
			uint offset = 0;
			val.ParseFromMessage(message, ref offset);
			return val;
		}
	}
}
