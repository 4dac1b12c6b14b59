/*
 * Holds one reward package (an id, lists of tokens, materials, gachas, clan coins, avatar and
 * unlock strings, plus gem and xp counts) and converts it to and from three forms: positional
 * Message fields, a Persistence.DatabaseObject, and a flat string dictionary keyed by prefixed
 * paths. Serialize and ParseFromMessage must visit the fields in the same order because the
 * message is read purely by position. Copy round-trips through a Message, and Add uses that copy
 * so the receiver is left unchanged. AddAssign and Pack merge bundles, while Unpack splits one
 * into single-item bundles.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using InGame.Utils;

namespace ServiceMessages
{
	/// <summary>
	/// The debugger shows a Bundle by its id field alone.
	/// </summary>
	[System.Diagnostics.DebuggerDisplayAttribute("{id}")]
	public class Bundle: IMessage 
	{
		public string id = string.Empty;
		
		public List<Token> tokens = new List<Token>();
		
		/// <summary>
		/// gems and xp are plain counters: AddAssign and Pack sum them, and Unpack emits each as
		/// its own bundle only when it is above zero.
		/// </summary>
		public int gems;
		
		public List<Material> materials = new List<Material>();
		
		public List<Gacha> gachas = new List<Gacha>();
		
		public int xp;
		
		public List<string> avatars = new List<string>();
		
		public List<string> heroUnlocks = new List<string>();
		
		/// <summary>
		/// id, panel_group and collectibleId pass through every conversion but are never merged:
		/// AddAssign keeps the receiver's values and Pack leaves them at their empty defaults.
		/// </summary>
		public string panel_group = string.Empty;
		
		public List<ClanCoins> clanCoins = new List<ClanCoins>();
		
		public List<string> bundleUnlocks = new List<string>();
		
		public string collectibleId = string.Empty;
		
		/// <summary>
		/// Writes the fields in a fixed order. Each list is written as a count followed by its
		/// items, with scalars placed between the lists exactly where ParseFromMessage expects
		/// them.
		/// </summary>
		public void Serialize(Message message)
		{
			message.Add(id);
			// A null list is written as count 0 with no items, so it reads back as an empty list
			// rather than null.
			message.Add(tokens == null ? 0 : tokens.Count());
			if ( tokens != null )
			{
				foreach ( var d in tokens )
				{
					// Each nested item appends its own fields, so the count gives the number of
					// items, not the number of message fields that follow.
					d.Serialize(message);
				} /* endforeach */
			} /* endif */
			message.Add(gems);
			message.Add(materials == null ? 0 : materials.Count());
			if ( materials != null )
			{
				foreach ( var d in materials )
				{
					d.Serialize(message);
				} /* endforeach */
			} /* endif */
			message.Add(gachas == null ? 0 : gachas.Count());
			if ( gachas != null )
			{
				foreach ( var d in gachas )
				{
					d.Serialize(message);
				} /* endforeach */
			} /* endif */
			message.Add(xp);
			message.Add(avatars == null ? 0 : avatars.Count());
			if ( avatars != null )
			{
				foreach ( var d in avatars )
				{
					message.Add(d);
				} /* endforeach */
			} /* endif */
			message.Add(heroUnlocks == null ? 0 : heroUnlocks.Count());
			if ( heroUnlocks != null )
			{
				foreach ( var d in heroUnlocks )
				{
					message.Add(d);
				} /* endforeach */
			} /* endif */
			message.Add(panel_group);
			message.Add(clanCoins == null ? 0 : clanCoins.Count());
			if ( clanCoins != null )
			{
				foreach ( var d in clanCoins )
				{
					d.Serialize(message);
				} /* endforeach */
			} /* endif */
			message.Add(bundleUnlocks == null ? 0 : bundleUnlocks.Count());
			if ( bundleUnlocks != null )
			{
				foreach ( var d in bundleUnlocks )
				{
					message.Add(d);
				} /* endforeach */
			} /* endif */
			message.Add(collectibleId);
		}
		
		/// <summary>
		/// Starts reading at the message's first field, for a bundle that is the whole message.
		/// </summary>
		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}
		
		/// <summary>
		/// The ref offset lets a parent message continue reading right after this bundle's last
		/// field. Each GetX(offset++) consumes exactly one field.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset)
		{
			id = message.GetString(offset++);
			var tokensCount = message.GetInt(offset++);
			// The existing list instance is kept but emptied, so a reread replaces the old
			// contents instead of appending to them.
			if ( tokens == null )
				tokens = new List<Token>();
			else
				tokens.Clear();
			// The comparison of the uint index with the int count is done as long, so a negative
			// count from the message makes the loop run zero times.
			for (uint i = 0; i < tokensCount; ++i)
			{
				Token item = null;
				if ( tokens.Count > i )
				{
					item = tokens[(int)i];
				} else
				{
					item = new Token();
					tokens.Add(item);
				} /* endif */
				// The nested parse advances the shared offset past all of the item's fields before
				// the next item or scalar is read.
				item.ParseFromMessage(message, ref offset);
			}
			gems = message.GetInt(offset++);
			var materialsCount = message.GetInt(offset++);
			if ( materials == null )
				materials = new List<Material>();
			else
				materials.Clear();
			for (uint i = 0; i < materialsCount; ++i)
			{
				Material item = null;
				if ( materials.Count > i )
				{
					item = materials[(int)i];
				} else
				{
					item = new Material();
					materials.Add(item);
				} /* endif */
				item.ParseFromMessage(message, ref offset);
			}
			var gachasCount = message.GetInt(offset++);
			if ( gachas == null )
				gachas = new List<Gacha>();
			else
				gachas.Clear();
			for (uint i = 0; i < gachasCount; ++i)
			{
				Gacha item = null;
				if ( gachas.Count > i )
				{
					item = gachas[(int)i];
				} else
				{
					item = new Gacha();
					gachas.Add(item);
				} /* endif */
				item.ParseFromMessage(message, ref offset);
			}
			// xp sits after the gachas block and before avatars, as in Serialize. Moving it in
			// only one of the two methods misaligns every field read after it.
			xp = message.GetInt(offset++);
			var avatarsCount = message.GetInt(offset++);
			if ( avatars == null )
				avatars = new List<string>();
			else
				avatars.Clear();
			for (uint i = 0; i < avatarsCount; ++i)
			{
				if ( avatars.Count > i )
				{
					avatars[(int)i] = message.GetString(offset++);
				} else
				{
					avatars.Add(message.GetString(offset++));
				} /* endif */
			}
			var heroUnlocksCount = message.GetInt(offset++);
			if ( heroUnlocks == null )
				heroUnlocks = new List<string>();
			else
				heroUnlocks.Clear();
			for (uint i = 0; i < heroUnlocksCount; ++i)
			{
				if ( heroUnlocks.Count > i )
				{
					heroUnlocks[(int)i] = message.GetString(offset++);
				} else
				{
					heroUnlocks.Add(message.GetString(offset++));
				} /* endif */
			}
			panel_group = message.GetString(offset++);
			var clanCoinsCount = message.GetInt(offset++);
			if ( clanCoins == null )
				clanCoins = new List<ClanCoins>();
			else
				clanCoins.Clear();
			for (uint i = 0; i < clanCoinsCount; ++i)
			{
				ClanCoins item = null;
				if ( clanCoins.Count > i )
				{
					item = clanCoins[(int)i];
				} else
				{
					item = new ClanCoins();
					clanCoins.Add(item);
				} /* endif */
				item.ParseFromMessage(message, ref offset);
			}
			var bundleUnlocksCount = message.GetInt(offset++);
			if ( bundleUnlocks == null )
				bundleUnlocks = new List<string>();
			else
				bundleUnlocks.Clear();
			for (uint i = 0; i < bundleUnlocksCount; ++i)
			{
				if ( bundleUnlocks.Count > i )
				{
					bundleUnlocks[(int)i] = message.GetString(offset++);
				} else
				{
					bundleUnlocks.Add(message.GetString(offset++));
				} /* endif */
			}
			collectibleId = message.GetString(offset++);
		}
		
		/// <summary>
		/// Builds a keyed record whose key names match the ones FromDatabaseObject reads. Unlike
		/// Serialize, it calls ForEach on every list, so none of them may be null.
		/// </summary>
		public Persistence.DatabaseObject ToDatabaseObject()
		{
		    Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
		    
		    dbObject.Set("id", id);
		    
		    // The local array shares the field's name, which is why the field is reached through
		    // this.
		    Persistence.DatabaseArray tokens = new Persistence.DatabaseArray();
		    this.tokens.ForEach((System.Action<ServiceMessages.Token>) ((Token o) => { tokens.Add( o.ToDatabaseObject() ); }));
		    dbObject.Set("tokens", tokens);
		    
		    dbObject.Set("gems", gems);
		    
		    Persistence.DatabaseArray materials = new Persistence.DatabaseArray();
		    this.materials.ForEach((System.Action<ServiceMessages.Material>) ((Material o) => { materials.Add( o.ToDatabaseObject() ); }));
		    dbObject.Set("materials", materials);
		    
		    Persistence.DatabaseArray gachas = new Persistence.DatabaseArray();
		    this.gachas.ForEach((System.Action<ServiceMessages.Gacha>) ((Gacha o) => { gachas.Add( o.ToDatabaseObject() ); }));
		    dbObject.Set("gachas", gachas);
		    
		    dbObject.Set("xp", xp);
		    
		    Persistence.DatabaseArray avatars = new Persistence.DatabaseArray();
		    this.avatars.ForEach((System.Action<string>) ((string o) => { avatars.Add(o); }));
		    dbObject.Set("avatars", avatars);
		    
		    Persistence.DatabaseArray heroUnlocks = new Persistence.DatabaseArray();
		    this.heroUnlocks.ForEach((System.Action<string>) ((string o) => { heroUnlocks.Add(o); }));
		    dbObject.Set("heroUnlocks", heroUnlocks);
		    
		    dbObject.Set("panel_group", panel_group);
		    
		    Persistence.DatabaseArray clanCoins = new Persistence.DatabaseArray();
		    this.clanCoins.ForEach((System.Action<ServiceMessages.ClanCoins>) ((ClanCoins o) => { clanCoins.Add( o.ToDatabaseObject() ); }));
		    dbObject.Set("clanCoins", clanCoins);
		    
		    Persistence.DatabaseArray bundleUnlocks = new Persistence.DatabaseArray();
		    this.bundleUnlocks.ForEach((System.Action<string>) ((string o) => { bundleUnlocks.Add(o); }));
		    dbObject.Set("bundleUnlocks", bundleUnlocks);
		    
		    dbObject.Set("collectibleId", collectibleId);
		    
		    return dbObject;
		}
		
		/// <summary>
		/// Reads each key back into this instance. Scalars get the given default (empty string or
		/// 0) when the key is absent, and a missing array leaves that list untouched.
		/// </summary>
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
		    id = dbObject.GetString("id", string.Empty);
		    Persistence.DatabaseArray tokens = dbObject.GetArray("tokens");
		    if (tokens != null)
		    {
		        for (int i = 0; i < tokens.Count(); ++i)
		        {
		            Token tokens_ = new Token();
		            tokens_.FromDatabaseObject(tokens.GetObject(i));
		            // Items are appended without clearing first, so loading into a Bundle that
		            // already has entries keeps the old ones ahead of the loaded ones.
		            this.tokens.Add(tokens_);
		        }
		    }
		    
		    gems = dbObject.GetInt("gems", 0);
		    Persistence.DatabaseArray materials = dbObject.GetArray("materials");
		    if (materials != null)
		    {
		        for (int i = 0; i < materials.Count(); ++i)
		        {
		            Material materials_ = new Material();
		            materials_.FromDatabaseObject(materials.GetObject(i));
		            this.materials.Add(materials_);
		        }
		    }
		    
		    Persistence.DatabaseArray gachas = dbObject.GetArray("gachas");
		    if (gachas != null)
		    {
		        for (int i = 0; i < gachas.Count(); ++i)
		        {
		            Gacha gachas_ = new Gacha();
		            gachas_.FromDatabaseObject(gachas.GetObject(i));
		            this.gachas.Add(gachas_);
		        }
		    }
		    
		    xp = dbObject.GetInt("xp", 0);
		    Persistence.DatabaseArray avatars = dbObject.GetArray("avatars");
		    if (avatars != null)
		    {
		        for (int i = 0; i < avatars.Count(); ++i)
		        {
		            this.avatars.Add(avatars.GetString(i));
		        }
		    }
		    
		    Persistence.DatabaseArray heroUnlocks = dbObject.GetArray("heroUnlocks");
		    if (heroUnlocks != null)
		    {
		        for (int i = 0; i < heroUnlocks.Count(); ++i)
		        {
		            this.heroUnlocks.Add(heroUnlocks.GetString(i));
		        }
		    }
		    
		    panel_group = dbObject.GetString("panel_group", string.Empty);
		    Persistence.DatabaseArray clanCoins = dbObject.GetArray("clanCoins");
		    if (clanCoins != null)
		    {
		        for (int i = 0; i < clanCoins.Count(); ++i)
		        {
		            ClanCoins clanCoins_ = new ClanCoins();
		            clanCoins_.FromDatabaseObject(clanCoins.GetObject(i));
		            this.clanCoins.Add(clanCoins_);
		        }
		    }
		    
		    Persistence.DatabaseArray bundleUnlocks = dbObject.GetArray("bundleUnlocks");
		    if (bundleUnlocks != null)
		    {
		        for (int i = 0; i < bundleUnlocks.Count(); ++i)
		        {
		            this.bundleUnlocks.Add(bundleUnlocks.GetString(i));
		        }
		    }
		    
		    collectibleId = dbObject.GetString("collectibleId", string.Empty);
		}
		
		/// <summary>
		/// Flattens the bundle into string pairs under _prefix. Dictionary.Add throws on a
		/// duplicate key, so a given prefix can be written only once per dictionary.
		/// </summary>
		public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix="")
		{
		    // The "!" key with a null value marks that a bundle exists at this prefix.
		    // DeserializeFromStrDictionary checks for it first.
		    _dict.Add(_prefix + "!", null);
		    _dict.Add(_prefix + "id", id);
		    
		    // Each list gets a "name@n" count, and its object items get the sub-prefix "name@i.".
		    // For example, with prefix "r." and two tokens, this writes "r.tokens@n" = "2" and
		    // hands "r.tokens@0." and "r.tokens@1." to Token.
		    _dict.Add(_prefix + "tokens@n", tokens.Count.ToString());
		    for (int i = 0; i < tokens.Count; ++i)
		    {
		        var tokens_ = tokens[i];
		        // A null element still counts in "@n", but no keys at all, not even its "!"
		        // marker, are written for that index.
		        if (tokens_ != null)
		        {
		            tokens_.SerializeIntoStrDictionary(_dict, _prefix + "tokens@" + i.ToString() + ".");
		        }
		    }
		    
		    _dict.Add(_prefix + "gems", gems.ToString());
		    _dict.Add(_prefix + "materials@n", materials.Count.ToString());
		    for (int i = 0; i < materials.Count; ++i)
		    {
		        var materials_ = materials[i];
		        if (materials_ != null)
		        {
		            materials_.SerializeIntoStrDictionary(_dict, _prefix + "materials@" + i.ToString() + ".");
		        }
		    }
		    
		    _dict.Add(_prefix + "gachas@n", gachas.Count.ToString());
		    for (int i = 0; i < gachas.Count; ++i)
		    {
		        var gachas_ = gachas[i];
		        if (gachas_ != null)
		        {
		            gachas_.SerializeIntoStrDictionary(_dict, _prefix + "gachas@" + i.ToString() + ".");
		        }
		    }
		    
		    _dict.Add(_prefix + "xp", xp.ToString());
		    _dict.Add(_prefix + "avatars@n", avatars.Count.ToString());
		    for (int i = 0; i < avatars.Count; ++i)
		    {
		        // String items are stored directly under "name@i", with no trailing dot because
		        // nothing nests beneath them.
		        _dict.Add(_prefix + "avatars@" + i.ToString(), avatars[i]);
		    }
		    
		    _dict.Add(_prefix + "heroUnlocks@n", heroUnlocks.Count.ToString());
		    for (int i = 0; i < heroUnlocks.Count; ++i)
		    {
		        _dict.Add(_prefix + "heroUnlocks@" + i.ToString(), heroUnlocks[i]);
		    }
		    
		    _dict.Add(_prefix + "panel_group", panel_group);
		    _dict.Add(_prefix + "clanCoins@n", clanCoins.Count.ToString());
		    for (int i = 0; i < clanCoins.Count; ++i)
		    {
		        var clanCoins_ = clanCoins[i];
		        if (clanCoins_ != null)
		        {
		            clanCoins_.SerializeIntoStrDictionary(_dict, _prefix + "clanCoins@" + i.ToString() + ".");
		        }
		    }
		    
		    _dict.Add(_prefix + "bundleUnlocks@n", bundleUnlocks.Count.ToString());
		    for (int i = 0; i < bundleUnlocks.Count; ++i)
		    {
		        _dict.Add(_prefix + "bundleUnlocks@" + i.ToString(), bundleUnlocks[i]);
		    }
		    
		    _dict.Add(_prefix + "collectibleId", collectibleId);
		}
		
		/// <summary>
		/// Rebuilds a Bundle from the keys written by SerializeIntoStrDictionary under the same
		/// prefix.
		/// </summary>
		public static Bundle DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix="")
		{
		    // A missing marker yields null rather than an empty Bundle, which lets a parent tell
		    // an absent bundle from an empty one.
		    if ( !_dict.ContainsKey(_prefix + "!"))
		    {
		        return null;
		    }
		    
		    var o = new Bundle();
		    // Once the marker is present every key must exist: the indexer throws
		    // KeyNotFoundException for a missing one.
		    o.id = _dict[_prefix + "id"];
		    // The count drives the loop. A non-numeric value throws FormatException, and a zero or
		    // negative count leaves the list empty.
		    var tokens_cnt = int.Parse(_dict[_prefix + "tokens@n"]);
		    o.tokens = new List<Token>();
		    for (int i = 0; i < tokens_cnt; ++i)
		    {
		        o.tokens.Add(Token.DeserializeFromStrDictionary(_dict, _prefix + "tokens@" + i.ToString() + "."));
		    }
		    
		    o.gems = int.Parse(_dict[_prefix + "gems"]);
		    var materials_cnt = int.Parse(_dict[_prefix + "materials@n"]);
		    o.materials = new List<Material>();
		    for (int i = 0; i < materials_cnt; ++i)
		    {
		        o.materials.Add(Material.DeserializeFromStrDictionary(_dict, _prefix + "materials@" + i.ToString() + "."));
		    }
		    
		    var gachas_cnt = int.Parse(_dict[_prefix + "gachas@n"]);
		    o.gachas = new List<Gacha>();
		    for (int i = 0; i < gachas_cnt; ++i)
		    {
		        o.gachas.Add(Gacha.DeserializeFromStrDictionary(_dict, _prefix + "gachas@" + i.ToString() + "."));
		    }
		    
		    o.xp = int.Parse(_dict[_prefix + "xp"]);
		    var avatars_cnt = int.Parse(_dict[_prefix + "avatars@n"]);
		    o.avatars = new List<string>();
		    for (int i = 0; i < avatars_cnt; ++i)
		    {
		        o.avatars.Add(_dict[_prefix + "avatars@" + i.ToString()]);
		    }
		    
		    var heroUnlocks_cnt = int.Parse(_dict[_prefix + "heroUnlocks@n"]);
		    o.heroUnlocks = new List<string>();
		    for (int i = 0; i < heroUnlocks_cnt; ++i)
		    {
		        o.heroUnlocks.Add(_dict[_prefix + "heroUnlocks@" + i.ToString()]);
		    }
		    
		    o.panel_group = _dict[_prefix + "panel_group"];
		    var clanCoins_cnt = int.Parse(_dict[_prefix + "clanCoins@n"]);
		    o.clanCoins = new List<ClanCoins>();
		    for (int i = 0; i < clanCoins_cnt; ++i)
		    {
		        o.clanCoins.Add(ClanCoins.DeserializeFromStrDictionary(_dict, _prefix + "clanCoins@" + i.ToString() + "."));
		    }
		    
		    var bundleUnlocks_cnt = int.Parse(_dict[_prefix + "bundleUnlocks@n"]);
		    o.bundleUnlocks = new List<string>();
		    for (int i = 0; i < bundleUnlocks_cnt; ++i)
		    {
		        o.bundleUnlocks.Add(_dict[_prefix + "bundleUnlocks@" + i.ToString()]);
		    }
		    
		    o.collectibleId = _dict[_prefix + "collectibleId"];
		    return o;
		}
		
		/// <summary>
		/// Two bundles are equal when all twelve fields match, with lists compared element by
		/// element and in order, so the same tokens in a different order are not equal.
		/// </summary>
		public override bool Equals(object other)
		{
			var o = other as Bundle;
			if (o == null)
				return false;
			// Calls Equals on id, panel_group and collectibleId and passes every list to
			// SequenceEqual, so a null in any of these on either side throws instead of returning
			// false.
			return
				id.Equals(o.id) &&
				Enumerable.SequenceEqual(tokens, o.tokens) &&
				gems.Equals(o.gems) &&
				Enumerable.SequenceEqual(materials, o.materials) &&
				Enumerable.SequenceEqual(gachas, o.gachas) &&
				xp.Equals(o.xp) &&
				Enumerable.SequenceEqual(avatars, o.avatars) &&
				Enumerable.SequenceEqual(heroUnlocks, o.heroUnlocks) &&
				panel_group.Equals(o.panel_group) &&
				Enumerable.SequenceEqual(clanCoins, o.clanCoins) &&
				Enumerable.SequenceEqual(bundleUnlocks, o.bundleUnlocks) &&
				collectibleId.Equals(o.collectibleId);
		}
		
		/// <summary>
		/// Folds the same twelve fields that Equals compares, starting at 13 and multiplying by 7
		/// before each addition. In the default unchecked context any overflow wraps around.
		/// </summary>
		public override int GetHashCode()
		{
			var h = 13;
			h = (h * 7) + id.GetHashCode();
			h = (h * 7) + tokens.ItemsHash();
			h = (h * 7) + gems.GetHashCode();
			h = (h * 7) + materials.ItemsHash();
			h = (h * 7) + gachas.ItemsHash();
			h = (h * 7) + xp.GetHashCode();
			h = (h * 7) + avatars.ItemsHash();
			h = (h * 7) + heroUnlocks.ItemsHash();
			h = (h * 7) + panel_group.GetHashCode();
			h = (h * 7) + clanCoins.ItemsHash();
			h = (h * 7) + bundleUnlocks.ItemsHash();
			h = (h * 7) + collectibleId.GetHashCode();
			return h;
		}
		
		/// <summary>
		/// Serializes into a fresh Message and parses it into a new Bundle. The copy's lists are
		/// new List instances filled with items built by the parse.
		/// </summary>
		public Bundle Copy()
		{
			var m = Message.Create("Bundle");
			Serialize(m);
			var o = new Bundle();
			uint offset = 0;
			o.ParseFromMessage(m, ref offset);
			return o;
		}
		
		/// <summary>
		/// Merges b into a copy, leaving this bundle unchanged.
		/// </summary>
		public Bundle Add(Bundle b)
		{
			var o = Copy() as Bundle;
			o.AddAssign(b);
			return o;
		}
		/// <summary>
		/// Merges b into this bundle in place: the lists are appended without collapsing
		/// duplicates, and gems and xp are summed. A null b is ignored and this is returned for
		/// chaining.
		/// </summary>
		public Bundle AddAssign(Bundle b)
		{
			if (b != null) {
				// AddRange appends b's element references, so this bundle and b then share those
				// Token, Material, Gacha and ClanCoins objects.
				avatars.AddRange(b.avatars);
				bundleUnlocks.AddRange(b.bundleUnlocks);
				clanCoins.AddRange(b.clanCoins);
				gachas.AddRange(b.gachas);
				gems += b.gems;
				heroUnlocks.AddRange(b.heroUnlocks);
				materials.AddRange(b.materials);
				tokens.AddRange(b.tokens);
				xp += b.xp;
			}
			return this;
		}
		
		/// <summary>
		/// Gathers gachas, tokens, materials, avatars, hero unlocks, clan coins, xp and gems from
		/// every reward into one new Bundle, then collapses duplicates. A null list or a null
		/// element makes it throw.
		/// </summary>
		public static Bundle Pack(List<Bundle> rewards)
		{
			var b = new Bundle();
			foreach (var r in rewards) {
				b.gachas.AddRange(r.gachas);
				b.tokens.AddRange(r.tokens);
				b.materials.AddRange(r.materials);
				b.avatars.AddRange(r.avatars);
				b.heroUnlocks.AddRange(r.heroUnlocks);
				b.clanCoins.AddRange(r.clanCoins);
				b.xp += r.xp;
				b.gems += r.gems;
			}

			//stack token with same id/type
			b.tokens = (from t in b.tokens
				group t by t.id into g 
				select g
			).Select(g => { 
				// Each group becomes one new Token carrying only the shared id and the summed
				// quantity. For example, A×2, B×1, A×3 packs to A×5 then B×1, because groups keep
				// the order of first appearance.
				var tr = new Token ();
				tr.id = g.Key;
				tr.quantity = g.Sum (t => t.quantity);
				return tr;
			}).ToList();

			//stack materials with same id
			b.materials = (from m in b.materials
				group m by m.id into g 
				select g
			).Select(g => { 
				// Materials with the same id collapse in the same way. Only id and the summed
				// quantity carry over.
				var mr = new Material ();
				mr.id = g.Key;
				mr.quantity = g.Sum (m => m.quantity);
				return mr;
			}).ToList();

			// Clan coins are grouped by type rather than id, and their value fields are summed.
			b.clanCoins = (from c in b.clanCoins
				group c by c.type into g 
				select g 
			).Select(g => {
				var ccr = new ClanCoins();
				ccr.type = g.Key;
				ccr.value = g.Sum(m => m.value);
				return ccr;
			}).ToList();

			// Hero unlocks and avatars are deduplicated, keeping the first occurrence of each
			// string. Gachas are not grouped, so each one stays separate.
			b.heroUnlocks = b.heroUnlocks.Distinct().ToList();
			b.avatars = b.avatars.Distinct().ToList();
			return b;
		}

		/// <summary>
		/// Splits the bundle into one single-entry Bundle per gacha, token, material, avatar, hero
		/// unlock and clan coin, in that type order, with xp and gems each as one bundle between
		/// materials and avatars.
		/// </summary>
		public List<Bundle> Unpack()
		{
			var rewards = new List<Bundle>();
			foreach (var g in gachas) {
				rewards.Add(new Bundle () { gachas = new List<Gacha> { g } });
			}
			foreach (var t in tokens) {
				rewards.Add(new Bundle () { tokens = new List<Token> { t } });
			}
			foreach (var m in materials) {
				rewards.Add(new Bundle () { materials = new List<Material> { m } });
			}
			// Only a positive xp or gems produces a bundle. For example, two tokens with xp 10 and
			// gems 0 unpack to three bundles, and a negative value is dropped.
			if (xp > 0) {
				rewards.Add(new Bundle() { xp = xp });
			}
			if (gems > 0)
				rewards.Add(new Bundle() { gems = gems });
			foreach (var a in avatars) {
				rewards.Add(new Bundle () { avatars = new List<string> { a } });
			}
			foreach (var h in heroUnlocks) {
				rewards.Add(new Bundle () { heroUnlocks = new List<string> { h } });
			}
			foreach (var c in clanCoins)
				rewards.Add(new Bundle { clanCoins = new List<ClanCoins>() { c } });
			// id, panel_group, collectibleId and bundleUnlocks are not carried into any of the
			// returned bundles.
			return rewards;
		}

	}
}
