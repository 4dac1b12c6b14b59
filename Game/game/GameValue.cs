/*
 * Converts one message value between a plain .NET object and a protobuf record with one nullable
 * field per kind. From sets the field matching the object's runtime type, and ToObject returns the
 * first set field in declaration order, so a From result round-trips to its type.
 */
using System;
using System.Collections.Generic;

using ProtoBuf;

namespace game
{
	/// <summary>
	/// One value of a message on the wire: exactly one of the fields is set, and which one tells
	/// the value's kind. None set is a null.
	/// </summary>
	[ProtoContract]
	public class GameValue : IExtensible
	{
		/// <summary>
		/// Keeps fields the contract does not know, as protobuf-net's IExtensible support requires.
		/// </summary>
		private IExtension extensionObject;

		/// <summary>
		/// Nullable fields let ToObject tell an unset field from zero or false.
		/// </summary>
		[ProtoMember(1)] public string stringValue;
		[ProtoMember(2)] public int? intValue;
		[ProtoMember(3)] public uint? uintValue;
		[ProtoMember(4)] public long? longValue;
		[ProtoMember(5)] public ulong? ulongValue;
		[ProtoMember(6)] public float? floatValue;
		[ProtoMember(7)] public double? doubleValue;
		[ProtoMember(8)] public bool? boolValue;
		[ProtoMember(9)] public byte[] bytesValue;

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
		}

		public static GameValue From(object value)
		{
			var v = new GameValue();
			// Only exact runtime types match: a boxed short throws, while null leaves every field
			// unset.
			if (value is string) v.stringValue = (string)value;
			else if (value is int) v.intValue = (int)value;
			else if (value is uint) v.uintValue = (uint)value;
			else if (value is long) v.longValue = (long)value;
			else if (value is ulong) v.ulongValue = (ulong)value;
			else if (value is float) v.floatValue = (float)value;
			else if (value is double) v.doubleValue = (double)value;
			else if (value is bool) v.boolValue = (bool)value;
			else if (value is byte[]) v.bytesValue = (byte[])value;
			else if (value != null) throw new ArgumentException("No wire kind for " + value.GetType());
			return v;
		}

		public object ToObject()
		{
			if (stringValue != null) return stringValue;
			if (intValue.HasValue) return intValue.Value;
			if (uintValue.HasValue) return uintValue.Value;
			if (longValue.HasValue) return longValue.Value;
			if (ulongValue.HasValue) return ulongValue.Value;
			if (floatValue.HasValue) return floatValue.Value;
			if (doubleValue.HasValue) return doubleValue.Value;
			if (boolValue.HasValue) return boolValue.Value;
			// Reached when nothing else is set, giving a byte array or null.
			return bytesValue;
		}
	}
}
