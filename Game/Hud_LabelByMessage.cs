/*
 * Copies the string carried by a chosen messenger event into the UILabel on the same object,
 * subscribing in Awake and unsubscribing on destroy.
 */
using UnityEngine;

public class Hud_LabelByMessage : MonoBehaviour {

	[Lanes.EnumByString]
	public MessengerEventsEnum message;

	private UILabel label;

	/// <summary>
	/// Set only when a listener was added, so OnDestroy removes nothing when message is NONE.
	/// </summary>
	private bool isInitialized;



	#region Unity Functions

	private void Awake()
	{
		if (message != MessengerEventsEnum.NONE)
		{
			isInitialized = true;
			Messenger<string>.AddListener(message, SetTextEventCallback);
		}
		else
		{
			Debug.LogError("Hud_LabelByMessage : missing type on object name: " + name);
		}

        label = gameObject.GetComponent<UILabel>();
	}

    private void OnDestroy()
    {
        if (isInitialized)
        {
            Messenger<string>.RemoveListener(message, SetTextEventCallback);
        }
    }

	#endregion



	#region Local Functions

	private void SetTextEventCallback(string text)
	{
		if (label) label.text = text;
	}

	#endregion
}
