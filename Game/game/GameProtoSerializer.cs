using System;
using System.IO;

using ProtoBuf.Meta;

namespace game
{
	/// <summary>
	/// Writes and reads the protocol classes (GameRequest, GameReply) as protocol buffers on
	/// protobuf-net's type model.
	/// </summary>
	public class GameProtoSerializer
	{
		private static readonly RuntimeTypeModel model = RuntimeTypeModel.Create();

		public void Serialize(Stream destination, object value)
		{
			model.Serialize(destination, value);
		}

		public object Deserialize(Stream source, object value, Type type)
		{
			return model.Deserialize(source, value, type);
		}
	}
}
