/*
 * Defines clan quest message types: a progress record that holds per-user contribution entries and
 * reward events, and an update record that carries at most one of each. Each type converts to and
 * from three forms: a positional Message, a DatabaseObject keyed by field name, and a flat string
 * dictionary keyed by prefixed paths. Parent types hand nested items to the child's own methods.
 * In the positional form they pass the shared offset along, and in the dictionary form they pass
 * an extended prefix, so the child reads or writes its fields in place. Positional reads must
 * follow the write order exactly. Copy makes a new instance by writing to a Message and reading it
 * back.
 */
using System;
using System.Linq;

using Persistence;
using ProtoSerializerStructure = ServiceMessages;

namespace ServiceMessages
{
	/// <summary>
	/// The record keeps scalar counters, two health floats, four timestamps and two lists.
	/// DateTime.MinValue is the default for every timestamp, and the lists start empty rather than
	/// null.
	/// </summary>
	public class ClanQuestProgress : ProtoSerializerStructure.IMessage
	{
		public string id = string.Empty;
		public int repeat = 0;
		public float bossHealthMax = 0f;
		public float bossHealth = 0f;
		public DateTime started = DateTime.MinValue;
		public DateTime finished = DateTime.MinValue;
		public DateTime lastUpdated = DateTime.MinValue;
		/// <summary>
		/// Serialize and ParseFromMessage accept a null list. ToDatabaseObject,
		/// SerializeIntoStrDictionary and Equals use the list without a null check, so it must be
		/// non-null when they are called.
		/// </summary>
		public System.Collections.Generic.List<ServiceMessages.ClanQuestContribution> contribution = new System.Collections.Generic.List<ServiceMessages.ClanQuestContribution>();
		public System.Collections.Generic.List<ServiceMessages.ClanQuestRewardEvent> rewardEvents = new System.Collections.Generic.List<ServiceMessages.ClanQuestRewardEvent>();
		public DateTime levelStarted = DateTime.MinValue;
		
		/// <summary>
		/// Writes one slot per scalar in a fixed order and turns dates into strings through
		/// Common.StringDate. Each list goes out as a count slot followed by its elements.
		/// levelStarted comes last, after both lists, so a reader must consume every nested element
		/// before it reaches that slot.
		/// </summary>
		public void Serialize( ProtoSerializerStructure.Message message )
		{
			message.Add( id );
			message.Add( repeat );
			message.Add( bossHealthMax );
			message.Add( bossHealth );
			message.Add( Common.StringDate.String( started ) );
			message.Add( Common.StringDate.String( finished ) );
			message.Add( Common.StringDate.String( lastUpdated ) );
			// The count goes before the elements so the reader knows how many nested records
			// follow. A null list is written as a count of 0 with no elements.
			message.Add( contribution == null ? 0 : contribution.Count() );
			
			if ( contribution != null )
			{
				foreach ( var obj in contribution )
				{
					obj.Serialize( message );
				}
			}
			
			message.Add( rewardEvents == null ? 0 : rewardEvents.Count() );
			
			if ( rewardEvents != null )
			{
				foreach ( var obj in rewardEvents )
				{
					obj.Serialize( message );
				}
			}
			
			message.Add( Common.StringDate.String( levelStarted ) );
			
		}
		
		/// <summary>
		/// Starts reading at slot 0 for a message that holds only this record.
		/// </summary>
		public void ParseFromMessage ( ProtoSerializerStructure.Message message )
		{
			uint offset = 0;
			ParseFromMessage( message, ref offset );
		}
		
		/// <summary>
		/// Reads slots in the same order Serialize wrote them, and nested elements advance the same
		/// offset. With one contribution and no reward events, slots 0 to 6 hold the scalars, 7
		/// holds the count, 8 and 9 hold the contribution, 10 holds a count of 0 and 11 holds
		/// levelStarted, so the offset ends at 12.
		/// </summary>
		public void ParseFromMessage ( ProtoSerializerStructure.Message message, ref uint offset )
		{
			id = message.GetString( offset++ );
			repeat = message.GetInt( offset++ );
			bossHealthMax = message.GetFloat( offset++ );
			bossHealth = message.GetFloat( offset++ );
			started = Common.StringDate.DateTime( message.GetString( offset++ ) );
			finished = Common.StringDate.DateTime( message.GetString( offset++ ) );
			lastUpdated = Common.StringDate.DateTime( message.GetString( offset++ ) );
			
			int cnt_contribution = message.GetInt( offset++ );
			// The existing list instance is kept when there is one. It is emptied so that
			// afterwards it holds exactly the number of elements read from the message.
			if ( contribution == null )
			{
				contribution = new System.Collections.Generic.List<ServiceMessages.ClanQuestContribution>();
			}
			else
			{
				contribution.Clear();
			}
			// The comparison of a uint with an int is done as long, so a negative count read from
			// the message runs zero passes instead of wrapping to a huge number.
			for ( uint i = 0; i < cnt_contribution; i++ )
			{
				ServiceMessages.ClanQuestContribution obj = null;
				if ( contribution.Count > i )
				{
					obj = contribution[(int)i];
				}
				else
				{
					obj = new ServiceMessages.ClanQuestContribution();
					contribution.Add(obj);
				}
				
				// The element consumes its own slots and moves the shared offset past them, ready
				// for the next element or for the reward event count.
				obj.ParseFromMessage( message, ref offset );
			}
			
			// Reward events follow the same pattern: a count, then that many elements, each read
			// into a new object appended to the emptied list.
			int cnt_rewardEvents = message.GetInt( offset++ );
			if ( rewardEvents == null )
			{
				rewardEvents = new System.Collections.Generic.List<ServiceMessages.ClanQuestRewardEvent>();
			}
			else
			{
				rewardEvents.Clear();
			}
			for ( uint i = 0; i < cnt_rewardEvents; i++ )
			{
				ServiceMessages.ClanQuestRewardEvent obj = null;
				if ( rewardEvents.Count > i )
				{
					obj = rewardEvents[(int)i];
				}
				else
				{
					obj = new ServiceMessages.ClanQuestRewardEvent();
					rewardEvents.Add(obj);
				}
				
				obj.ParseFromMessage( message, ref offset );
			}
			
			levelStarted = Common.StringDate.DateTime( message.GetString( offset++ ) );
			
		}
		
		/// <summary>
		/// Stores fields under their own names. Unlike the Message form, dates stay as DateTime
		/// values, and each list becomes a DatabaseArray of the children's DatabaseObjects.
		/// </summary>
		public DatabaseObject ToDatabaseObject()
		{
			var dbObject = new DatabaseObject();
			
			dbObject.Set("id", id);
			dbObject.Set("repeat", repeat);
			dbObject.Set("bossHealthMax", bossHealthMax);
			dbObject.Set("bossHealth", bossHealth);
			dbObject.Set("started", started);
			dbObject.Set("finished", finished);
			dbObject.Set("lastUpdated", lastUpdated);
			DatabaseArray dbObj_contribution = new DatabaseArray();
			contribution.ForEach( o => dbObj_contribution.Add( o.ToDatabaseObject()));
			dbObject.Set("contribution", dbObj_contribution);
			DatabaseArray dbObj_rewardEvents = new DatabaseArray();
			rewardEvents.ForEach( o => dbObj_rewardEvents.Add( o.ToDatabaseObject()));
			dbObject.Set("rewardEvents", dbObj_rewardEvents);
			dbObject.Set("levelStarted", levelStarted);
			
			return dbObject;
		}
		
		/// <summary>
		/// A missing scalar key falls back to the default given in each call. A missing array
		/// leaves its list as it is. Stored entries are appended to the lists as they stand, and a
		/// newly constructed instance starts with empty lists.
		/// </summary>
		public void FromDatabaseObject( DatabaseObject dbObject )
		{
			id = dbObject.GetString("id", string.Empty);
			repeat = dbObject.GetInt("repeat", 0);
			bossHealthMax = dbObject.GetFloat("bossHealthMax", 0f);
			bossHealth = dbObject.GetFloat("bossHealth", 0f);
			started = dbObject.GetDateTime("started", DateTime.MinValue);
			finished = dbObject.GetDateTime("finished", DateTime.MinValue);
			lastUpdated = dbObject.GetDateTime("lastUpdated", DateTime.MinValue);
			var dbObj_contribution = dbObject.GetArray("contribution");
			if ( dbObj_contribution != null )
			{
				for ( int i = 0; i < dbObj_contribution.Count(); i++ )
				{
					var obj = new ServiceMessages.ClanQuestContribution();
					obj.FromDatabaseObject(dbObj_contribution.GetObject(i));
					contribution.Add(obj);
				}
			}
			var dbObj_rewardEvents = dbObject.GetArray("rewardEvents");
			if ( dbObj_rewardEvents != null )
			{
				for ( int i = 0; i < dbObj_rewardEvents.Count(); i++ )
				{
					var obj = new ServiceMessages.ClanQuestRewardEvent();
					obj.FromDatabaseObject(dbObj_rewardEvents.GetObject(i));
					rewardEvents.Add(obj);
				}
			}
			levelStarted = dbObject.GetDateTime("levelStarted", DateTime.MinValue);
		}
		
		public void SerializeIntoStrDictionary( System.Collections.Generic.Dictionary<string, string> _dict, string _prefix = "" )
		{
			_dict.Add( _prefix + "!", null );
			
			_dict.Add( _prefix + "id", id );
			_dict.Add( _prefix + "repeat", repeat.ToString() );
			// The "R" round-trip format with the invariant culture yields text that Single.Parse
			// in DeserializeFromStrDictionary turns back into the same float, whatever the
			// machine's locale.
			_dict.Add( _prefix + "bossHealthMax", bossHealthMax.ToString( "R", System.Globalization.CultureInfo.InvariantCulture ) );
			_dict.Add( _prefix + "bossHealth", bossHealth.ToString( "R", System.Globalization.CultureInfo.InvariantCulture ) );
			_dict.Add( _prefix + "started", Common.StringDate.String( started ) );
			_dict.Add( _prefix + "finished", Common.StringDate.String( finished ) );
			_dict.Add( _prefix + "lastUpdated", Common.StringDate.String( lastUpdated ) );
			// The count covers every slot, including null entries, so indices stay aligned with
			// the list.
			_dict.Add( _prefix + "contribution@n", contribution.Count.ToString() );
			for ( int i = 0; i < contribution.Count; i++ )
			{
				var obj = contribution[ i ];
				// A null entry writes no keys, so its "!" marker is missing. Deserializing then
				// gets null for that index, and the null comes back at the same position.
				if ( obj != null )
				{
					obj.SerializeIntoStrDictionary( _dict, _prefix + "contribution@" + i.ToString() + "." );
				}
			}
			_dict.Add( _prefix + "rewardEvents@n", rewardEvents.Count.ToString() );
			for ( int i = 0; i < rewardEvents.Count; i++ )
			{
				var obj = rewardEvents[ i ];
				if ( obj != null )
				{
					obj.SerializeIntoStrDictionary( _dict, _prefix + "rewardEvents@" + i.ToString() + "." );
				}
			}
			_dict.Add( _prefix + "levelStarted", Common.StringDate.String( levelStarted ) );
		}
		
		/// <summary>
		/// Returns null when no "!" marker exists at the prefix. Otherwise every field key must be
		/// present: a missing key makes the indexer throw KeyNotFoundException, and a malformed
		/// number makes Parse throw FormatException.
		/// </summary>
		public static ServiceMessages.ClanQuestProgress DeserializeFromStrDictionary ( System.Collections.Generic.Dictionary<string, string> _dict, string _prefix = "" )
		{
			if ( !_dict.ContainsKey( _prefix + "!" ) ) return null;
			
			var obj = new ServiceMessages.ClanQuestProgress();
			
			obj.id = _dict[ _prefix + "id" ];
			obj.repeat = System.Int32.Parse( _dict[ _prefix + "repeat" ] );
			obj.bossHealthMax = System.Single.Parse( _dict[ _prefix + "bossHealthMax" ], System.Globalization.CultureInfo.InvariantCulture );
			obj.bossHealth = System.Single.Parse( _dict[ _prefix + "bossHealth" ], System.Globalization.CultureInfo.InvariantCulture );
			obj.started = Common.StringDate.DateTime( _dict[ _prefix + "started" ] );
			obj.finished = Common.StringDate.DateTime( _dict[ _prefix + "finished" ] );
			obj.lastUpdated = Common.StringDate.DateTime( _dict[ _prefix + "lastUpdated" ] );
			int cnt_contribution = System.Int32.Parse( _dict[ _prefix + "contribution@n" ] );
			// A new list is built each time, and each index is rebuilt from its own "@i." prefix.
			// Entries whose marker is absent become null.
			obj.contribution = new System.Collections.Generic.List<ServiceMessages.ClanQuestContribution> ();
			for ( int i = 0; i < cnt_contribution; i++ )
			{
				obj.contribution.Add( ServiceMessages.ClanQuestContribution.DeserializeFromStrDictionary( _dict, _prefix + "contribution@" + i.ToString() + "." ) );
			}
			int cnt_rewardEvents = System.Int32.Parse( _dict[ _prefix + "rewardEvents@n" ] );
			obj.rewardEvents = new System.Collections.Generic.List<ServiceMessages.ClanQuestRewardEvent> ();
			for ( int i = 0; i < cnt_rewardEvents; i++ )
			{
				obj.rewardEvents.Add( ServiceMessages.ClanQuestRewardEvent.DeserializeFromStrDictionary( _dict, _prefix + "rewardEvents@" + i.ToString() + "." ) );
			}
			obj.levelStarted = Common.StringDate.DateTime( _dict[ _prefix + "levelStarted" ] );
			
			return obj;
		}
		
		/// <summary>
		/// Compares field by field. The lists go through SequenceEqual, which calls each element's
		/// Equals in order, so equal elements in a different order do not match. float.Equals
		/// counts NaN as equal to NaN.
		/// </summary>
		public override bool Equals(object other)
		{
			var o = other as ServiceMessages.ClanQuestProgress;
			if ( o == null ) return false;
			return
				this.id.Equals(o.id) &&
				this.repeat.Equals(o.repeat) &&
				this.bossHealthMax.Equals(o.bossHealthMax) &&
				this.bossHealth.Equals(o.bossHealth) &&
				this.started.Equals(o.started) &&
				this.finished.Equals(o.finished) &&
				this.lastUpdated.Equals(o.lastUpdated) &&
				this.contribution.SequenceEqual(o.contribution) &&
				this.rewardEvents.SequenceEqual(o.rewardEvents) &&
				this.levelStarted.Equals(o.levelStarted) &&
			true;
		}
		
		/// <summary>
		/// Starts at 13 and, for each field, multiplies by 7 and adds the field's hash. Unchecked
		/// arithmetic lets overflow wrap instead of throwing. With an id hash of h, the first step
		/// gives 91 + h.
		/// </summary>
		public override int GetHashCode()
		{
			var hashCode = 13;
			unchecked
			{
				hashCode = hashCode * 7 + this.id.GetHashCode();
				hashCode = hashCode * 7 + this.repeat.GetHashCode();
				hashCode = hashCode * 7 + this.bossHealthMax.GetHashCode();
				hashCode = hashCode * 7 + this.bossHealth.GetHashCode();
				hashCode = hashCode * 7 + this.started.GetHashCode();
				hashCode = hashCode * 7 + this.finished.GetHashCode();
				hashCode = hashCode * 7 + this.lastUpdated.GetHashCode();
				hashCode = hashCode * 7 + this.contribution.GetHashCode();
				hashCode = hashCode * 7 + this.rewardEvents.GetHashCode();
				hashCode = hashCode * 7 + this.levelStarted.GetHashCode();
			}
			return hashCode;
		}
		
		/// <summary>
		/// Builds the copy by writing this record to a Message and reading it back. The result
		/// therefore gets new lists and new nested objects, and its dates match the originals only
		/// as far as the StringDate text form preserves them.
		/// </summary>
		public ServiceMessages.ClanQuestProgress Copy ()
		{
			ProtoSerializerStructure.Message message = ProtoSerializerStructure.Message.Create( "ClanQuestProgress" );
			this.Serialize( message );
			
			var newObj = new ServiceMessages.ClanQuestProgress();
			uint offset = 0;
			newObj.ParseFromMessage ( message, ref offset );
			return newObj;
		}
	}
}

namespace ServiceMessages
{
	/// <summary>
	/// Four fields, written and read as four consecutive slots in the order id, repeat, milestone,
	/// timestamp.
	/// </summary>
	public class ClanQuestRewardEvent : ProtoSerializerStructure.IMessage
	{
		public string id = string.Empty;
		public int repeat = 0;
		public int milestone = 0;
		public DateTime timestamp = DateTime.MinValue;
		
		public void Serialize( ProtoSerializerStructure.Message message )
		{
			message.Add( id );
			message.Add( repeat );
			message.Add( milestone );
			message.Add( Common.StringDate.String( timestamp ) );
			
		}
		
		public void ParseFromMessage ( ProtoSerializerStructure.Message message )
		{
			uint offset = 0;
			ParseFromMessage( message, ref offset );
		}
		
		/// <summary>
		/// Advances the caller's offset by exactly four, which keeps the parent's reading in step.
		/// </summary>
		public void ParseFromMessage ( ProtoSerializerStructure.Message message, ref uint offset )
		{
			id = message.GetString( offset++ );
			repeat = message.GetInt( offset++ );
			milestone = message.GetInt( offset++ );
			timestamp = Common.StringDate.DateTime( message.GetString( offset++ ) );
			
		}
		
		/// <summary>
		/// The timestamp is stored as a DateTime here, while the Message and dictionary forms store
		/// it as StringDate text.
		/// </summary>
		public DatabaseObject ToDatabaseObject()
		{
			var dbObject = new DatabaseObject();
			
			dbObject.Set("id", id);
			dbObject.Set("repeat", repeat);
			dbObject.Set("milestone", milestone);
			dbObject.Set("timestamp", timestamp);
			
			return dbObject;
		}
		
		public void FromDatabaseObject( DatabaseObject dbObject )
		{
			id = dbObject.GetString("id", string.Empty);
			repeat = dbObject.GetInt("repeat", 0);
			milestone = dbObject.GetInt("milestone", 0);
			timestamp = dbObject.GetDateTime("timestamp", DateTime.MinValue);
		}
		
		public void SerializeIntoStrDictionary( System.Collections.Generic.Dictionary<string, string> _dict, string _prefix = "" )
		{
			_dict.Add( _prefix + "!", null );
			
			_dict.Add( _prefix + "id", id );
			_dict.Add( _prefix + "repeat", repeat.ToString() );
			_dict.Add( _prefix + "milestone", milestone.ToString() );
			_dict.Add( _prefix + "timestamp", Common.StringDate.String( timestamp ) );
		}
		
		/// <summary>
		/// Returns null when the marker is missing, which is how a null entry written by a parent
		/// is restored. If the marker is present, all four keys must exist.
		/// </summary>
		public static ServiceMessages.ClanQuestRewardEvent DeserializeFromStrDictionary ( System.Collections.Generic.Dictionary<string, string> _dict, string _prefix = "" )
		{
			if ( !_dict.ContainsKey( _prefix + "!" ) ) return null;
			
			var obj = new ServiceMessages.ClanQuestRewardEvent();
			
			obj.id = _dict[ _prefix + "id" ];
			obj.repeat = System.Int32.Parse( _dict[ _prefix + "repeat" ] );
			obj.milestone = System.Int32.Parse( _dict[ _prefix + "milestone" ] );
			obj.timestamp = Common.StringDate.DateTime( _dict[ _prefix + "timestamp" ] );
			
			return obj;
		}
		
		/// <summary>
		/// Compares all four fields. The id is compared with string.Equals, so the comparison is
		/// ordinal and case-sensitive.
		/// </summary>
		public override bool Equals(object other)
		{
			var o = other as ServiceMessages.ClanQuestRewardEvent;
			if ( o == null ) return false;
			return
				this.id.Equals(o.id) &&
				this.repeat.Equals(o.repeat) &&
				this.milestone.Equals(o.milestone) &&
				this.timestamp.Equals(o.timestamp) &&
			true;
		}
		
		/// <summary>
		/// Uses the same 13 and 7 scheme as the other types, over the four fields in declaration
		/// order.
		/// </summary>
		public override int GetHashCode()
		{
			var hashCode = 13;
			unchecked
			{
				hashCode = hashCode * 7 + this.id.GetHashCode();
				hashCode = hashCode * 7 + this.repeat.GetHashCode();
				hashCode = hashCode * 7 + this.milestone.GetHashCode();
				hashCode = hashCode * 7 + this.timestamp.GetHashCode();
			}
			return hashCode;
		}
		
		/// <summary>
		/// Round-trips through a Message named after this type to produce an independent instance.
		/// </summary>
		public ServiceMessages.ClanQuestRewardEvent Copy ()
		{
			ProtoSerializerStructure.Message message = ProtoSerializerStructure.Message.Create( "ClanQuestRewardEvent" );
			this.Serialize( message );
			
			var newObj = new ServiceMessages.ClanQuestRewardEvent();
			uint offset = 0;
			newObj.ParseFromMessage ( message, ref offset );
			return newObj;
		}
	}
}

namespace ServiceMessages
{
	/// <summary>
	/// A pair of a user id and a float amount, written and read as two consecutive slots.
	/// </summary>
	public class ClanQuestContribution : ProtoSerializerStructure.IMessage
	{
		public string userId = string.Empty;
		public float contribution = 0f;
		
		public void Serialize( ProtoSerializerStructure.Message message )
		{
			message.Add( userId );
			message.Add( contribution );
			
		}
		
		public void ParseFromMessage ( ProtoSerializerStructure.Message message )
		{
			uint offset = 0;
			ParseFromMessage( message, ref offset );
		}
		
		/// <summary>
		/// Advances the caller's offset by exactly two.
		/// </summary>
		public void ParseFromMessage ( ProtoSerializerStructure.Message message, ref uint offset )
		{
			userId = message.GetString( offset++ );
			contribution = message.GetFloat( offset++ );
			
		}
		
		public DatabaseObject ToDatabaseObject()
		{
			var dbObject = new DatabaseObject();
			
			dbObject.Set("userId", userId);
			dbObject.Set("contribution", contribution);
			
			return dbObject;
		}
		
		public void FromDatabaseObject( DatabaseObject dbObject )
		{
			userId = dbObject.GetString("userId", string.Empty);
			contribution = dbObject.GetFloat("contribution", 0f);
		}
		
		public void SerializeIntoStrDictionary( System.Collections.Generic.Dictionary<string, string> _dict, string _prefix = "" )
		{
			_dict.Add( _prefix + "!", null );
			
			_dict.Add( _prefix + "userId", userId );
			// Uses the "R" format with the invariant culture so the dictionary text parses back to
			// the same float.
			_dict.Add( _prefix + "contribution", contribution.ToString( "R", System.Globalization.CultureInfo.InvariantCulture ) );
		}
		
		/// <summary>
		/// Returns null when the "!" marker is missing at the prefix. If the marker is present,
		/// both keys must exist.
		/// </summary>
		public static ServiceMessages.ClanQuestContribution DeserializeFromStrDictionary ( System.Collections.Generic.Dictionary<string, string> _dict, string _prefix = "" )
		{
			if ( !_dict.ContainsKey( _prefix + "!" ) ) return null;
			
			var obj = new ServiceMessages.ClanQuestContribution();
			
			obj.userId = _dict[ _prefix + "userId" ];
			obj.contribution = System.Single.Parse( _dict[ _prefix + "contribution" ], System.Globalization.CultureInfo.InvariantCulture );
			
			return obj;
		}
		
		/// <summary>
		/// The float is compared with float.Equals, which treats NaN as equal to itself, unlike the
		/// == operator.
		/// </summary>
		public override bool Equals(object other)
		{
			var o = other as ServiceMessages.ClanQuestContribution;
			if ( o == null ) return false;
			return
				this.userId.Equals(o.userId) &&
				this.contribution.Equals(o.contribution) &&
			true;
		}
		
		public override int GetHashCode()
		{
			var hashCode = 13;
			unchecked
			{
				hashCode = hashCode * 7 + this.userId.GetHashCode();
				hashCode = hashCode * 7 + this.contribution.GetHashCode();
			}
			return hashCode;
		}
		
		/// <summary>
		/// Round-trips through a Message to produce an independent instance.
		/// </summary>
		public ServiceMessages.ClanQuestContribution Copy ()
		{
			ProtoSerializerStructure.Message message = ProtoSerializerStructure.Message.Create( "ClanQuestContribution" );
			this.Serialize( message );
			
			var newObj = new ServiceMessages.ClanQuestContribution();
			uint offset = 0;
			newObj.ParseFromMessage ( message, ref offset );
			return newObj;
		}
	}
}

namespace ServiceMessages
{
	/// <summary>
	/// Unlike ClanQuestProgress, each nested item here is a single optional field, and null is a
	/// valid value in every form.
	/// </summary>
	public class ClanQuestUpdate : ProtoSerializerStructure.IMessage
	{
		public string id = string.Empty;
		public float bossHealth = 0f;
		public DateTime lastUpdated = DateTime.MinValue;
		/// <summary>
		/// This field has no initializer, so it is null until it is set or parsed.
		/// </summary>
		public ServiceMessages.ClanQuestContribution contribution;
		public ServiceMessages.ClanQuestRewardEvent rewardEvent;
		
		/// <summary>
		/// Writes a boolean presence slot before each nested item. The nested slots follow only
		/// when the flag is true, so a null item takes one slot and a present contribution takes
		/// three.
		/// </summary>
		public void Serialize( ProtoSerializerStructure.Message message )
		{
			message.Add( id );
			message.Add( bossHealth );
			message.Add( Common.StringDate.String( lastUpdated ) );
			if ( contribution != null )
			{
				message.Add( true );
				contribution.Serialize( message );
			}
			else
			{
				message.Add(false);
			}

			if ( rewardEvent != null )
			{
				message.Add( true );
				rewardEvent.Serialize( message );
			}
			else
			{
				message.Add(false);
			}
						
		}
		
		public void ParseFromMessage ( ProtoSerializerStructure.Message message )
		{
			uint offset = 0;
			ParseFromMessage( message, ref offset );
		}
		
		/// <summary>
		/// When a presence flag is false, no nested slots are read and the field keeps whatever it
		/// already held. A reused instance can therefore keep an earlier nested object. When the
		/// flag is true, the existing object is filled in place, or a new one is created.
		/// </summary>
		public void ParseFromMessage ( ProtoSerializerStructure.Message message, ref uint offset )
		{
			id = message.GetString( offset++ );
			bossHealth = message.GetFloat( offset++ );
			lastUpdated = Common.StringDate.DateTime( message.GetString( offset++ ) );
			if ( message.GetBoolean( offset++ ) )
			{
				if ( contribution == null )
				{
					contribution = new ServiceMessages.ClanQuestContribution ();
				}
				contribution.ParseFromMessage( message, ref offset );
			}
			if ( message.GetBoolean( offset++ ) )
			{
				if ( rewardEvent == null )
				{
					rewardEvent = new ServiceMessages.ClanQuestRewardEvent ();
				}
				rewardEvent.ParseFromMessage( message, ref offset );
			}
		}
		
		/// <summary>
		/// Stores an explicit "_is_null" boolean next to each nested object, so a reader can tell a
		/// deliberate null apart from a missing key.
		/// </summary>
		public DatabaseObject ToDatabaseObject()
		{
			var dbObject = new DatabaseObject();
			
			dbObject.Set("id", id);
			dbObject.Set("bossHealth", bossHealth);
			dbObject.Set("lastUpdated", lastUpdated);
			dbObject.Set("contribution_is_null", contribution == null);
			if ( contribution != null )
			{
				dbObject.Set("contribution", contribution.ToDatabaseObject());
			}
			dbObject.Set("rewardEvent_is_null", rewardEvent == null);
			if ( rewardEvent != null )
			{
				dbObject.Set("rewardEvent", rewardEvent.ToDatabaseObject());
			}
			
			return dbObject;
		}
		
		/// <summary>
		/// Handles three cases for each nested item. If the flag is true, the field is set to null.
		/// Otherwise, if the nested key exists, the data is loaded into the existing object or a
		/// new one. If neither holds, the field is left unchanged.
		/// </summary>
		public void FromDatabaseObject( DatabaseObject dbObject )
		{
			id = dbObject.GetString("id", string.Empty);
			bossHealth = dbObject.GetFloat("bossHealth", 0f);
			lastUpdated = dbObject.GetDateTime("lastUpdated", DateTime.MinValue);
			var nullie_contribution = dbObject.GetBool( "contribution_is_null" );
			if ( nullie_contribution == true && nullie_contribution != null )
			{
				if ( contribution != null )
				{
					contribution = null;
				}
			}
			else if ( dbObject.Contains("contribution") )
			{
				if ( contribution == null )
				{
					contribution = new ServiceMessages.ClanQuestContribution();
				}
				contribution.FromDatabaseObject(dbObject.GetObject("contribution"));
			}
			var nullie_rewardEvent = dbObject.GetBool( "rewardEvent_is_null" );
			if ( nullie_rewardEvent == true && nullie_rewardEvent != null )
			{
				if ( rewardEvent != null )
				{
					rewardEvent = null;
				}
			}
			else if ( dbObject.Contains("rewardEvent") )
			{
				if ( rewardEvent == null )
				{
					rewardEvent = new ServiceMessages.ClanQuestRewardEvent();
				}
				rewardEvent.FromDatabaseObject(dbObject.GetObject("rewardEvent"));
			}
		}
		
		/// <summary>
		/// Writes no null flag. A null nested item simply writes no keys under "contribution." or
		/// "rewardEvent.".
		/// </summary>
		public void SerializeIntoStrDictionary( System.Collections.Generic.Dictionary<string, string> _dict, string _prefix = "" )
		{
			_dict.Add( _prefix + "!", null );
			
			_dict.Add( _prefix + "id", id );
			_dict.Add( _prefix + "bossHealth", bossHealth.ToString( "R", System.Globalization.CultureInfo.InvariantCulture ) );
			_dict.Add( _prefix + "lastUpdated", Common.StringDate.String( lastUpdated ) );
			if ( contribution != null )
			{
				contribution.SerializeIntoStrDictionary( _dict, _prefix + "contribution." );
			}
			if ( rewardEvent != null )
			{
				rewardEvent.SerializeIntoStrDictionary( _dict, _prefix + "rewardEvent." );
			}
		}
		
		/// <summary>
		/// Each nested item is rebuilt from its own prefix and becomes null when its "!" marker is
		/// absent, which matches how SerializeIntoStrDictionary writes a null item.
		/// </summary>
		public static ServiceMessages.ClanQuestUpdate DeserializeFromStrDictionary ( System.Collections.Generic.Dictionary<string, string> _dict, string _prefix = "" )
		{
			if ( !_dict.ContainsKey( _prefix + "!" ) ) return null;
			
			var obj = new ServiceMessages.ClanQuestUpdate();
			
			obj.id = _dict[ _prefix + "id" ];
			obj.bossHealth = System.Single.Parse( _dict[ _prefix + "bossHealth" ], System.Globalization.CultureInfo.InvariantCulture );
			obj.lastUpdated = Common.StringDate.DateTime( _dict[ _prefix + "lastUpdated" ] );
			obj.contribution = ServiceMessages.ClanQuestContribution.DeserializeFromStrDictionary( _dict, _prefix + "contribution." );
			obj.rewardEvent = ServiceMessages.ClanQuestRewardEvent.DeserializeFromStrDictionary( _dict, _prefix + "rewardEvent." );
			
			return obj;
		}
		
		/// <summary>
		/// object.Equals handles the nested nulls: two nulls are equal, one null against one value
		/// is not, and otherwise the nested Equals is called.
		/// </summary>
		public override bool Equals(object other)
		{
			var o = other as ServiceMessages.ClanQuestUpdate;
			if ( o == null ) return false;
			return
				this.id.Equals(o.id) &&
				this.bossHealth.Equals(o.bossHealth) &&
				this.lastUpdated.Equals(o.lastUpdated) &&
				object.Equals(this.contribution, o.contribution) &&
				object.Equals(this.rewardEvent, o.rewardEvent) &&
			true;
		}
		
		public override int GetHashCode()
		{
			var hashCode = 13;
			unchecked
			{
				hashCode = hashCode * 7 + this.id.GetHashCode();
				hashCode = hashCode * 7 + this.bossHealth.GetHashCode();
				hashCode = hashCode * 7 + this.lastUpdated.GetHashCode();
				// A null nested item adds 0, so the hash never dereferences a null.
				hashCode = hashCode * 7 + (this.contribution == null ? 0 : this.contribution.GetHashCode());
				hashCode = hashCode * 7 + (this.rewardEvent == null ? 0 : this.rewardEvent.GetHashCode());
			}
			return hashCode;
		}
		
		/// <summary>
		/// Round-trips through a Message, so the presence flags decide which nested objects the
		/// copy receives.
		/// </summary>
		public ServiceMessages.ClanQuestUpdate Copy ()
		{
			ProtoSerializerStructure.Message message = ProtoSerializerStructure.Message.Create( "ClanQuestUpdate" );
			this.Serialize( message );
			
			var newObj = new ServiceMessages.ClanQuestUpdate();
			uint offset = 0;
			newObj.ParseFromMessage ( message, ref offset );
			return newObj;
		}
	}
}
