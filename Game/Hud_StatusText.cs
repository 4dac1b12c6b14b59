/*
 * Shows each game status string sent through the messenger on this object's UILabel.
 */
using UnityEngine;

public class Hud_StatusText : MonoBehaviour {
    private UILabel label;



	#region Unity Functions

	private void Awake()
	{
	    Messenger<string>.AddListener(MessengerEventsEnum.GAME_STATUS_UPDATED, StatusUpdatedEventCallback);
	}

	private void Start()
	{
		
	}

	private void StatusUpdatedEventCallback(string newText)
	{
	    // The label is fetched on the first event instead of in Awake, then reused.
	    if (label == null)
	    {
	        label = GetComponent<UILabel>();
	    }
        label.text = newText;
	}

    private void OnDestroy()
    {
        Messenger<string>.RemoveListener(MessengerEventsEnum.GAME_STATUS_UPDATED, StatusUpdatedEventCallback);
    }
    #endregion
}
