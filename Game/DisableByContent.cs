/*
 * Enables a button or a whole object when a content value is positive. It waits for the
 * content-loaded event if the content has not arrived yet.
 */
using UnityEngine;

public class DisableByContent : MonoBehaviour{

    public enum Element {BUTTON, GAME_OBJECT}

    [Tooltip("The identifier in MetaGameContent.Globals to enable/disable this GameObject")]
	public string contentId;
	public Element GameObject;
	
	void Start () {
        if (Lanes.Content.Downloaded)
        {
		    DisableIfRequired();
        } else {
            Messenger.AddListener(MessengerEventsEnum.CONTENT_LOADED, OnContentLoaded);
        }
	}
    
    void OnContentLoaded()
    {
        // Unsubscribes on the first event, so the check runs only once.
        Messenger.RemoveListener(MessengerEventsEnum.CONTENT_LOADED, OnContentLoaded);
        DisableIfRequired();
    }

    void DisableIfRequired()
    {
        switch (GameObject)
        {
            // A missing key reads as 0, which disables the button or object.
            case Element.BUTTON: gameObject.GetComponent<UIButton>().isEnabled = (Lanes.Content.Globals.GetInt(contentId, 0) > 0); break;
            case Element.GAME_OBJECT: gameObject.SetActive((Lanes.Content.Globals.GetInt(contentId, 0) > 0)); break;
        }
    }
}
