/*
 * Keeps a Facebook button in step with the login state. It shows either the login object or the
 * logged-in object with a localized connection label, and a click starts a login when the user is
 * logged out or allowLogout is set.
 */
using UnityEngine;
using InGame.Utils;

public class FacebookButton : MonoBehaviour
{
    public GameObject LoginFacebook;
    public GameObject LoggedFacebook;
    public UILabel LabelFacebook;
    public bool allowLogout;

    void OnEnable()
    {
        // Refreshing before subscribing picks up any change that happened while the button was
        // disabled.
        OnFacebookStatusChanged();
        Messenger.AddListener(MessengerEventsEnum.FACEBOOK_STATUS_CHANGED, OnFacebookStatusChanged);
    }

    void OnDisable()
    {
        Messenger.RemoveListener(MessengerEventsEnum.FACEBOOK_STATUS_CHANGED, OnFacebookStatusChanged);
    }

    void OnClick()
    {
        if (!SocialManager.Instance.IsFacebookLoggedIn || allowLogout)
        {
            SocialManager.Instance.FacebookLogin();
        }
    }

    void OnFacebookStatusChanged()
    {
        bool isConnected = SocialManager.Instance.IsFacebookLoggedIn;
        if (LoginFacebook)
            LoginFacebook.SetActive(!isConnected);

        if (LoggedFacebook)
            LoggedFacebook.SetActive(isConnected);

        if (isConnected)
        {
            // The Facebook name appears only once the user login is complete; until then the label
            // just says connected.
            if (SocialManager.Instance.IsUserLoginComplete)
                LabelFacebook.text = LocUtils.Localize("TID_CONNECTED_FACEBOOK_AS", SocialManager.Instance.FacebookName);
            else
                LabelFacebook.text = LocUtils.Localize("TID_CONNECTED");

        }
    }


}
