/*
 * Keeps named values boxed in a dictionary; each Set overwrites the key and returns the object for
 * chaining. Every typed getter goes through TryGet, which treats a missing key and a stored null
 * alike, and then converts with the invariant culture. The getters without a default return null
 * in that case, and those with a default replace that null with ?? so the two forms stay in step;
 * GetUInt alone takes only a default. The indexer returns the raw value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Persistence
{
	/// <summary>
	/// A stored object: named values of the kinds the data classes keep (text, numbers, booleans,
	/// dates, bytes, nested objects and arrays). A getter given a default returns it when the key
	/// is missing; one without returns null (or the type's nullable) instead.
	/// </summary>
	public class DatabaseObject
	{
		private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

		public int Count
		{
			get { return properties.Count; }
		}

		public IEnumerable<string> Properties
		{
			// This is the dictionary's own key collection, so later Set and Remove calls show
			// through it.
			get { return properties.Keys; }
		}

		public bool Contains(string key)
		{
			return properties.ContainsKey(key);
		}

		public bool Remove(string key)
		{
			return properties.Remove(key);
		}

		public object this[string key]
		{
			// The value comes back unconverted, and null when the key is missing, so a stored null
			// cannot be told from a missing key here; Contains can tell them apart.
			get { object value; return properties.TryGetValue(key, out value) ? value : null; }
		}

		/// <summary>
		/// Set replaces whatever the key held, of any kind: Set("a", 1).Set("a", "x") leaves a
		/// string under "a".
		/// </summary>
		public DatabaseObject Set(string key, string value) { properties[key] = value; return this; }
		public DatabaseObject Set(string key, int value) { properties[key] = value; return this; }
		public DatabaseObject Set(string key, uint value) { properties[key] = value; return this; }
		public DatabaseObject Set(string key, long value) { properties[key] = value; return this; }
		public DatabaseObject Set(string key, float value) { properties[key] = value; return this; }
		public DatabaseObject Set(string key, double value) { properties[key] = value; return this; }
		public DatabaseObject Set(string key, bool value) { properties[key] = value; return this; }
		public DatabaseObject Set(string key, DateTime value) { properties[key] = value; return this; }
		public DatabaseObject Set(string key, byte[] value) { properties[key] = value; return this; }
		public DatabaseObject Set(string key, DatabaseObject value) { properties[key] = value; return this; }
		public DatabaseObject Set(string key, DatabaseArray value) { properties[key] = value; return this; }

		private bool TryGet(string key, out object value)
		{
			// A stored null counts as missing, so every getter answers it with null or its
			// default.
			return properties.TryGetValue(key, out value) && value != null;
		}

		public string GetString(string key)
		{
			object value;
			return TryGet(key, out value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
		}

		public string GetString(string key, string defaultValue)
		{
			// The default is used only when the key is missing or null; a stored empty string is
			// returned as it is.
			return GetString(key) ?? defaultValue;
		}

		public int? GetInt(string key)
		{
			object value;
			// Convert throws on text that is not a number, and on a number out of range, such as a
			// stored long 3000000000.
			return TryGet(key, out value) ? Convert.ToInt32(value, CultureInfo.InvariantCulture) : (int?)null;
		}

		public int GetInt(string key, int defaultValue)
		{
			return GetInt(key) ?? defaultValue;
		}

		public uint GetUInt(string key, uint defaultValue)
		{
			object value;
			// A stored -1 throws OverflowException here instead of giving the default.
			return TryGet(key, out value) ? Convert.ToUInt32(value, CultureInfo.InvariantCulture) : defaultValue;
		}

		public long? GetLong(string key)
		{
			object value;
			return TryGet(key, out value) ? Convert.ToInt64(value, CultureInfo.InvariantCulture) : (long?)null;
		}

		public long GetLong(string key, long defaultValue)
		{
			return GetLong(key) ?? defaultValue;
		}

		public float? GetFloat(string key)
		{
			object value;
			return TryGet(key, out value) ? Convert.ToSingle(value, CultureInfo.InvariantCulture) : (float?)null;
		}

		public float GetFloat(string key, float defaultValue)
		{
			return GetFloat(key) ?? defaultValue;
		}

		public double? GetDouble(string key)
		{
			object value;
			return TryGet(key, out value) ? Convert.ToDouble(value, CultureInfo.InvariantCulture) : (double?)null;
		}

		public double GetDouble(string key, double defaultValue)
		{
			return GetDouble(key) ?? defaultValue;
		}

		public bool? GetBool(string key)
		{
			object value;
			return TryGet(key, out value) ? Convert.ToBoolean(value, CultureInfo.InvariantCulture) : (bool?)null;
		}

		public bool GetBool(string key, bool defaultValue)
		{
			return GetBool(key) ?? defaultValue;
		}

		public DateTime? GetDateTime(string key)
		{
			object value;
			if (!TryGet(key, out value)) return null;
			// A stored DateTime is returned as it is. Any other value becomes text and is parsed
			// with the invariant culture; text it cannot read throws FormatException.
			return value is DateTime ? (DateTime)value : DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
		}

		public DateTime GetDateTime(string key, DateTime defaultValue)
		{
			return GetDateTime(key) ?? defaultValue;
		}

		public byte[] GetBytes(string key)
		{
			object value;
			// A value of another kind gives null, as GetObject and GetArray do, instead of
			// throwing.
			return TryGet(key, out value) ? value as byte[] : null;
		}

		public DatabaseObject GetObject(string key)
		{
			object value;
			return TryGet(key, out value) ? value as DatabaseObject : null;
		}

		public DatabaseArray GetArray(string key)
		{
			object value;
			return TryGet(key, out value) ? value as DatabaseArray : null;
		}
	}
}
