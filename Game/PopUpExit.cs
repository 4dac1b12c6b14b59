/*
 * A quit confirmation popup: the back button shows it, and accepting tracks a "gameEnded" event
 * and quits the application. Its first child counts as the visible content. The listener is added
 * in Awake and removed in OnDestroy, so it still reacts while the object is inactive.
 */
using UnityEngine;

public class PopUpExit : MonoBehaviour
{
    GameObject content;
        
    void Awake()
    {
        content = transform.GetChild(0).gameObject;
        Messenger.AddListener(MessengerEventsEnum.BACK_BUTTON_CLICKED, BackButtonClicked);
    }

    void OnDestroy()
    {
        Messenger.RemoveListener(MessengerEventsEnum.BACK_BUTTON_CLICKED, BackButtonClicked);
    }

    void BackButtonClicked()
    {
        Debug.Log("PopupExit.BackButtonClicked");
        Popup popup = GetComponent<Popup>();

        // Turns the colliders on both buttons back on each time the popup is shown.
        popup.accept.GetComponent<BoxCollider>().enabled = true;
        popup.cancel.GetComponent<BoxCollider>().enabled = true;

        gameObject.SetActive(true);
        content.SetActive(true);
    }

    public void OnButtonAcceptPressed()
    {
        TrackingClient.trackEvent("gameEnded", Tracking.Params(), true);
        gameObject.SetActive(true);
        // Hides the content but leaves the object active before calling Application.Quit.
        content.SetActive(false);
        Application.Quit();
    }
}
