using System.Collections.Generic;

using ProtoBuf;

namespace game
{
	/// <summary>
	/// A message from the client to the lobby: its type and its values in order.
	/// </summary>
	[ProtoContract]
	public class GameRequest : IExtensible
	{
		private IExtension extensionObject;

		[ProtoMember(1)] public string type;
		[ProtoMember(2)] public List<GameValue> values = new List<GameValue>();

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
		}
	}
}
