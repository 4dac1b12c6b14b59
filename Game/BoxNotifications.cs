/*
 * Shows a badge with the number of free shop items whose cooldown has run out, recalculated every
 * frame from server time and the profile's last free gacha time. A FREE_GACHA_READY message sets
 * that timestamp to now. Because every free item shares it, this restarts all their countdowns.
 */
using UnityEngine;
using System;
using Lanes;
using ServiceMessages;

public class BoxNotifications : MonoBehaviour
{
	public UILabel notification;
	public UISprite icon;

    private int freeGachas = 0;
	
	void Start ()
	{
        freeGachas = 0;
        notification.text = freeGachas.ToString ();
		bool active = (freeGachas > 0);
		icon.enabled = active;
		notification.enabled = active;
        UpdateValue();
	}

    void Awake()
    {
        Messenger.AddListener(MessengerEventsEnum.FREE_GACHA_READY, reloadPlayerProfile);
    }

    void OnDestroy()
    {
        Messenger.RemoveListener(MessengerEventsEnum.FREE_GACHA_READY, reloadPlayerProfile);
    }
	
	void Update ()
	{
        UpdateValue();
	}

    void UpdateValue()
    {
        if (PlayerProfile.Instance == null || PlayerProfile.Instance.data == null)
        {
            return;
        }
        
        DateTime now = CurrentServerTime.Instance.now();
        // When the server time is DateTime.MinValue the frame is skipped and the previous badge
        // stays as it was.
        if (now == DateTime.MinValue)
        {
            return;
        }

        freeGachas = 0;
        foreach (var p in Content.Shop)
        {
            if(p.Value.isActive && p.Value.type == Lanes.ShopItem.Type.free)
            {
                // Remaining seconds are the item timer minus the seconds elapsed since the last
                // free gacha. Example: a timer of 3600 with 4000 seconds elapsed gives -400, so
                // the item counts.
                double seconds = p.Value.timer - (now - PlayerProfile.Instance.data.last_free_gacha).TotalSeconds;
				if( seconds <= 0 )
				{
                	freeGachas += 1;
				}
            } 
        }
        
        bool active = (freeGachas > 0);
        icon.enabled = active;
        notification.enabled = active;
        notification.text = freeGachas.ToString();
    }

    void reloadPlayerProfile()
    {
        PlayerProfile.Instance.data.last_free_gacha = CurrentServerTime.Instance.now();
    }
}
