using UnityEngine;

/// <summary>
/// A connection step that must end in time: Begin starts the count with the error it stands for,
/// End stops it. When timeoutSeconds pass first (in real frames, not slowed by the time scale) the
/// error becomes ConnectionError.lastError and GAME_ON_ERROR is broadcast, once per Begin.
/// </summary>
public class TimeOut : MonoBehaviour
{
	public float timeoutSeconds = 10f;

	private string error;
	private float elapsed;
	private bool running;

	public void Begin(string error)
	{
		this.error = error;
		elapsed = 0f;
		running = true;
	}

	public void End()
	{
		running = false;
	}

	void Update()
	{
		if (!running)
			return;

		elapsed += Time.unscaledDeltaTime;
		if (elapsed < timeoutSeconds)
			return;

		running = false;
		Debug.LogWarning("TimeOut : " + error + " after " + timeoutSeconds + " s");
		ConnectionError.lastError = error;
		Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_ERROR, error);
	}
}
