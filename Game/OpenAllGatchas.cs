using UnityEngine;
using Lanes;
using ServiceMessages;

/// <summary>
/// Opens a number of the player's boxes at once. Once clicked (bClicked), it takes the lobby's GachaAnswer to
/// the GachaThrow request: the rewards go to the profile, the opened boxes (throws) leave it, and
/// with destroyWhenDone the helper's object is destroyed.
/// </summary>
public class OpenAllGatchas : MonoBehaviour
{
	public bool destroyWhenDone;
	public bool bClicked;
	public int throws;

	void OnEnable()
	{
		if (ClientSession.instance != null)
			ClientSession.instance.OnMessage += OnMessage;
	}

	void OnDisable()
	{
		if (ClientSession.instance != null)
			ClientSession.instance.OnMessage -= OnMessage;
	}

	void OnMessage(Message m)
	{
		if (!bClicked || m.Type != "GachaAnswer")
			return;
		bClicked = false;

		GachaAnswer answer = new GachaAnswer();
		answer.ParseFromMessage(m);

		PlayerProfileData profile = PlayerProfile.Instance.data;
		if (answer.rewards != null)
			Model.Profile.Reward(Bundle.Pack(answer.rewards), profile, Content.Parser, "");

		int opened = Mathf.Min(throws, profile.gachas.Count);
		profile.gachas.RemoveRange(0, opened);
		throws -= opened;

		Messenger.Broadcast(MessengerEventsEnum.REWARD_OBTAINED);

		if (destroyWhenDone)
			Destroy(gameObject);
	}
}
