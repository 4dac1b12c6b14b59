/*
 * Keeps values boxed in a list in the order they were added, each Add returning the array so calls
 * chain. Each getter reads the value at an index and converts it to the asked type with the
 * invariant culture, so the result does not depend on the device's culture settings. Indexes are
 * not checked: one outside the list throws from the list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Persistence
{
	/// <summary>
	/// A stored array: values in order, of the kinds a DatabaseObject keeps, read back by index.
	/// </summary>
	public class DatabaseArray
	{
		private readonly List<object> values = new List<object>();

		public int Count()
		{
			return values.Count;
		}

		/// <summary>
		/// Chaining works like this: new DatabaseArray().Add(1).Add("a") holds two values, and
		/// Count() returns 2.
		/// </summary>
		public DatabaseArray Add(string value) { values.Add(value); return this; }
		public DatabaseArray Add(int value) { values.Add(value); return this; }
		public DatabaseArray Add(uint value) { values.Add(value); return this; }
		public DatabaseArray Add(long value) { values.Add(value); return this; }
		public DatabaseArray Add(float value) { values.Add(value); return this; }
		public DatabaseArray Add(double value) { values.Add(value); return this; }
		public DatabaseArray Add(bool value) { values.Add(value); return this; }
		public DatabaseArray Add(DateTime value) { values.Add(value); return this; }
		public DatabaseArray Add(DatabaseObject value) { values.Add(value); return this; }
		public DatabaseArray Add(DatabaseArray value) { values.Add(value); return this; }

		/// <summary>
		/// A stored null gives null here. A stored 1.5f gives "1.5", never "1,5".
		/// </summary>
		public string GetString(int index) { return values[index] == null ? null : Convert.ToString(values[index], CultureInfo.InvariantCulture); }
		/// <summary>
		/// Convert turns a stored "12" into 12 and a stored 2.5 into 2, because it rounds half to
		/// even. It throws on text that is not a number.
		/// </summary>
		public int GetInt(int index) { return Convert.ToInt32(values[index], CultureInfo.InvariantCulture); }
		public long GetLong(int index) { return Convert.ToInt64(values[index], CultureInfo.InvariantCulture); }
		public float GetFloat(int index) { return Convert.ToSingle(values[index], CultureInfo.InvariantCulture); }
		public double GetDouble(int index) { return Convert.ToDouble(values[index], CultureInfo.InvariantCulture); }
		public bool GetBool(int index) { return Convert.ToBoolean(values[index], CultureInfo.InvariantCulture); }
		/// <summary>
		/// This is a cast, not a conversion, so a value of any other kind throws
		/// InvalidCastException.
		/// </summary>
		public DateTime GetDateTime(int index) { return (DateTime)values[index]; }
		/// <summary>
		/// A value of another kind gives null rather than an exception; GetArray does the same.
		/// </summary>
		public DatabaseObject GetObject(int index) { return values[index] as DatabaseObject; }
		public DatabaseArray GetArray(int index) { return values[index] as DatabaseArray; }
	}
}
