using System;
using System.Collections.Generic;
using System.Globalization;

using ExitGames.Client.Photon;

namespace ServiceMessages
{
	/// <summary>
	/// A typed message: its type name and an ordered list of values, each keeping its kind. The
	/// data classes write themselves into one with Add and read themselves back by position; the
	/// lobby carries it as a game.GameRequest / game.GameReply, Photon as a Hashtable.
	/// </summary>
	public class Message
	{
		/// <summary>The Photon event parameter that holds the event's content.</summary>
		private const byte CustomEventContent = 245;

		private readonly List<object> values = new List<object>();

		public string Type { get; private set; }

		public Message(string type)
		{
			Type = type;
		}

		public Message(game.GameReply reply)
		{
			Type = reply.type;
			if (reply.values != null)
				foreach (var value in reply.values)
					values.Add(value.ToObject());
		}

		public static Message Create(string type, params object[] parameters)
		{
			var message = new Message(type);
			foreach (var parameter in parameters)
				message.Add(parameter);
			return message;
		}

		/// <summary>
		/// A message from a Photon event's parameters: the content is the Hashtable that
		/// ToHashtable made, the type under key 0 and the values under keys 1, 2 ... (int keys)
		/// </summary>
		public static Message Create(Dictionary<byte, object> parameters)
		{
			object content;
			var table = parameters.TryGetValue(CustomEventContent, out content) ? content as Hashtable : null;
			if (table == null)
				return new Message(string.Empty);
			var message = new Message(table[0] as string);
			for (int i = 1; table.ContainsKey(i); i++)
				message.values.Add(table[i]);
			return message;
		}

		/// <summary>A message of the given type holding what the data object writes into it.</summary>
		public static Message Build(string type, IMessage data)
		{
			var message = new Message(type);
			data.Serialize(message);
			return message;
		}

		public uint Count
		{
			get { return (uint)values.Count; }
		}

		public void Add(string value) { values.Add(value); }
		public void Add(int value) { values.Add(value); }
		public void Add(uint value) { values.Add(value); }
		public void Add(long value) { values.Add(value); }
		public void Add(ulong value) { values.Add(value); }
		public void Add(float value) { values.Add(value); }
		public void Add(double value) { values.Add(value); }
		public void Add(bool value) { values.Add(value); }
		public void Add(byte[] value) { values.Add(value); }

		/// <summary>
		/// Adds a value of any supported kind; an enum goes as its int value.
		/// </summary>
		public void Add(object value)
		{
			if (value is Enum)
				value = Convert.ToInt32(value, CultureInfo.InvariantCulture);
			if (value != null && !(value is string || value is int || value is uint || value is long || value is ulong
				|| value is float || value is double || value is bool || value is byte[]))
				throw new ArgumentException("Message " + Type + " can't carry a value of type " + value.GetType());
			values.Add(value);
		}

		public object this[uint index]
		{
			get { return values[(int)index]; }
		}

		public string GetString(uint index) { var value = values[(int)index]; return value == null ? null : value as string ?? Convert.ToString(value, CultureInfo.InvariantCulture); }
		public int GetInt(uint index) { return Convert.ToInt32(values[(int)index], CultureInfo.InvariantCulture); }
		public uint GetUInt(uint index) { return Convert.ToUInt32(values[(int)index], CultureInfo.InvariantCulture); }
		public long GetLong(uint index) { return Convert.ToInt64(values[(int)index], CultureInfo.InvariantCulture); }
		public ulong GetULong(uint index) { return Convert.ToUInt64(values[(int)index], CultureInfo.InvariantCulture); }
		public float GetFloat(uint index) { return Convert.ToSingle(values[(int)index], CultureInfo.InvariantCulture); }
		public double GetDouble(uint index) { return Convert.ToDouble(values[(int)index], CultureInfo.InvariantCulture); }
		public bool GetBoolean(uint index) { return Convert.ToBoolean(values[(int)index], CultureInfo.InvariantCulture); }
		public byte[] GetByteArray(uint index) { return (byte[])values[(int)index]; }

		public game.GameRequest ToGameRequest()
		{
			var request = new game.GameRequest { type = Type };
			foreach (var value in values)
				request.values.Add(game.GameValue.From(value));
			return request;
		}

		public Hashtable ToHashtable()
		{
			var table = new Hashtable();
			table[0] = Type;
			for (int i = 0; i < values.Count; i++)
				table[i + 1] = values[i];
			return table;
		}

		public override string ToString()
		{
			return Type + "[" + string.Join(", ", values.ConvertAll(v => v == null ? "null" : Convert.ToString(v, CultureInfo.InvariantCulture)).ToArray()) + "]";
		}
	}
}
