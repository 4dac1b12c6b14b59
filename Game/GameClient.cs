using ServiceMessages;

/// <summary>
/// The battle's connection as GameManager sees it: a local simulation, a Photon room, a spectated
/// or a replayed match. Messages from the match arrive through OnMessage.
/// </summary>
public interface GameClient
{
	event MessageHandler OnMessage;

	void Send(string type, params object[] parameters);
	void Send(Message m);
	void Disconnect();
	bool IsLocal();
}
