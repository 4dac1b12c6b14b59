using UnityEngine;
using ServiceMessages;

/// <summary>
/// Watches the battle connection of its GameObject: while the client is in a room the game server
/// sends messages (at least its "Ping"); when none has come for timeoutSeconds, the battle is
/// reported lost with "game_ping_timeout", once. A finished battle is no longer watched.
/// </summary>
public class WatchDog : MonoBehaviour
{
	public float timeoutSeconds = 10f;

	private PhotonBaseClient client;
	private float silence;
	private bool reported;

	void Start()
	{
		client = GetComponent<PhotonBaseClient>();
		if (client != null)
			client.OnMessage += OnClientMessage;
	}

	void OnDestroy()
	{
		if (client != null)
			client.OnMessage -= OnClientMessage;
	}

	void OnClientMessage(object sender, Message m)
	{
		silence = 0f;
	}

	void Update()
	{
		if (client == null || !client.IsConnected || reported)
		{
			silence = 0f;
			return;
		}

		if (GameManager.Instance != null && GameManager.Instance.IsFinished)
			return;

		silence += Time.unscaledDeltaTime;
		if (silence < timeoutSeconds)
			return;

		reported = true;
		ConnectionError.lastError = "game_ping_timeout";
		Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_ERROR, "Ping was too high");
	}
}
