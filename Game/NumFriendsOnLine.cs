/*
 * Keeps this object's UILabel showing the number of online friends. It refreshes on Start and on
 * every friends refresh or online-change broadcast, and it unsubscribes in OnDestroy.
 */
using UnityEngine;


public class NumFriendsOnLine: MonoBehaviour
{
    UILabel label;

	void Start() {
        label = GetComponent<UILabel>();
        UpdateValue();

        Messenger.AddListener(MessengerEventsEnum.FRIENDS_REFRESH, UpdateValue);
        Messenger.AddListener(MessengerEventsEnum.FRIENDS_ONLINE_CHANGED, UpdateValue);
    }

    private void OnDestroy() {
        Messenger.RemoveListener(MessengerEventsEnum.FRIENDS_REFRESH, UpdateValue);
        Messenger.RemoveListener(MessengerEventsEnum.FRIENDS_ONLINE_CHANGED, UpdateValue);
    }

    void UpdateValue() {
        int n = 0;
        // Shows 0 until the friends list has loaded.
        if(FriendsManager.Instance.FriendsLoaded)
            n = FriendsManager.Instance.FriendsOnline;

        label.text = n.ToString();
    }
}
