/*
 * Keeps the player's shop bundle current. Whenever the profile loads, it checks whether the stored
 * bundle is active at server time and requests the next one if it is not. A ShopNextBundle reply
 * is stored in the profile and broadcast as SHOP_BUNDLE_REFRESH, and while a bundle is active
 * Update rechecks it every frame.
 */
using UnityEngine;
using System.Collections;
using System;

public class ShopManager : MonoBehaviour
{
    private bool hasCurrentBundle;

    private bool isInitialized;
    private bool isStarted;

    private void Awake()
    {
        // Called directly, so a profile that finished loading before this listener was added is
        // still checked.
        OnProfileLoaded();
        isInitialized = true;

        Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, OnProfileLoaded);
    }

    private IEnumerator Start()
    {
        // Server messages are handled only after the session connects; isStarted and isInitialized
        // let OnDestroy remove only what was actually added.
        while (!Lanes.ClientSession.IsConnected)
            yield return null;

        isStarted = true;
        Lanes.ClientSession.instance.OnMessage += OnMessage;
    }

    private void OnDestroy()
    {
        if (isInitialized)
            Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, OnProfileLoaded);

        if (isStarted)
            Lanes.ClientSession.instance.OnMessage -= OnMessage;
    }

    private void Update()
    {
        var profile = PlayerProfile.Instance.data;

        if(hasCurrentBundle)
        {
            hasCurrentBundle = Model.Shop.IsBundleActive(profile.current_bundle, CurrentServerTime.Instance.now(), Lanes.Content.Parser);

            // Once the flag turns false the per-frame check stops until a reply sets it again, so
            // one request is sent per expiry.
            if(!hasCurrentBundle)
            {
                Lanes.ClientSession.instance.Send("ShopNextBundle");
                Messenger.Broadcast(MessengerEventsEnum.SHOP_BUNDLE_REFRESH);
            }
        }
    }

    private void OnProfileLoaded()
    {
        if (PlayerProfile.IsLoaded)
            CheckBundleAvailable();
    }

    private void OnMessage(ServiceMessages.Message msg)
    {
        if(msg.Type == "ShopNextBundle")
        {
            var bundle = new ServiceMessages.ShopBundle();
            bundle.ParseFromMessage(msg);

            PlayerProfile.Instance.data.current_bundle = bundle;
            hasCurrentBundle = true;
            Messenger.Broadcast(MessengerEventsEnum.SHOP_BUNDLE_REFRESH);
        }
    }

    private void CheckBundleAvailable()
    {
        var profile = PlayerProfile.Instance.data;
        hasCurrentBundle = Model.Shop.IsBundleActive(profile.current_bundle, CurrentServerTime.Instance.now(), Lanes.Content.Parser);

        if (!hasCurrentBundle)
        {
            Lanes.ClientSession.instance.Send("ShopNextBundle");
            hasCurrentBundle = false;
        }
    }
}
