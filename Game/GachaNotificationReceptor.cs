using UnityEngine;

/// <summary>
/// The box counter of the shop that a bought box flies into. init shows it with the boxes held
/// before the purchase (the profile already holds the bought box while it is still on its way);
/// each GATCHA_BOX_COLLECTED counts one arrived box and plays the group-101 tweens.
/// </summary>
public class GachaNotificationReceptor : MonoBehaviour
{
	public UILabel counter;

	private int boxes;

	void OnEnable()
	{
		Messenger.AddListener(MessengerEventsEnum.GATCHA_BOX_COLLECTED, receivedBox);
	}

	void OnDisable()
	{
		Messenger.RemoveListener(MessengerEventsEnum.GATCHA_BOX_COLLECTED, receivedBox);
	}

	/// <summary>
	/// Called right after a box was bought and sent flying.
	/// </summary>
	public void init()
	{
		gameObject.SetActive(true);
		boxes = Mathf.Max(0, PlayerProfile.Instance.data.gachas.Count - 1);
		counter.text = boxes.ToString();
	}

	void receivedBox()
	{
		boxes++;
		counter.text = boxes.ToString();
		PlayTweens.ResetAndPlay(gameObject, 101);
	}
}
