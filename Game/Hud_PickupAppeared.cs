/*
 * Shows a hidden pickup panel when the pickup-control event arrives, and sets every assigned icon
 * sprite to the sprite name the event carries.
 */
using UnityEngine;
using System.Linq;
using InGame;

public class Hud_PickupAppeared : MonoBehaviour
{

    public GameObject pickupAppeared;
    public UISprite[] icons;

    public UILabel label;

    private void OnEnable()
    {
        Messenger<string>.AddListener(MessengerEventsEnum.PICKUP_CONTROL_START, Setup);
        // Hidden on every enable, so the panel appears only after an event.
        if (pickupAppeared) pickupAppeared.SetActive(false);
    }

    private void OnDisable()
    {
        Messenger<string>.RemoveListener(MessengerEventsEnum.PICKUP_CONTROL_START, Setup);
    }

    private void Setup(string iconName)
    {
        if (pickupAppeared) pickupAppeared.SetActive(true);
        SetIcon(iconName);
    }

    public void SetIcon(string pickupIcon)
    {
        // A null or empty name leaves the icons unchanged, and null entries in icons are skipped.
        if (!string.IsNullOrEmpty(pickupIcon))
        {
            foreach (UISprite image in icons.Where(o => o))
            {
                image.spriteName = pickupIcon;
            }
        }
    }
    
}
