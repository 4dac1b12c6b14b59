namespace ServiceMessages
{
	/// <summary>
	/// The message contract under the service messages' namespace: one thing with the global
	/// IMessage, which holds its members.
	/// </summary>
	public interface IMessage : global::IMessage
	{
	}
}
