/*
 * Wraps the Facebook Unity SDK for the game. Start waits for the player profile, initializes the
 * SDK once, then activates the app and checks for an existing login. A logged-in state leads to a
 * /me request, whose name and id are cached and written into the player profile. Login and logout
 * go through FacebookLogin, and each state change is announced with FACEBOOK_STATUS_CHANGED.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Facebook.Unity;

public class SocialManager : MonoBehaviour
{
    public delegate void FacebookGetFriendsDelegate(object result);

	/// <summary>
	/// Bundles a caller's typed callback with the handler that parses the SDK result. FB.API passes
	/// only the result, so HandleResult supplies the callback to the handler.
	/// </summary>
	public struct ReturnHandle<T>
	{
		public delegate void Delegate(T t);
		internal delegate void Handle(IResult result, Delegate returner);
		Delegate returner;
		Handle handle;
		
		internal ReturnHandle(Delegate _returner, Handle _handle) {
			returner = _returner; handle = _handle;
		}
		internal void HandleResult(IResult result) {
			handle (result, returner);
		}
	}

	public static SocialManager Instance { get; private set; }
    public static bool LoginInProgress
    {
        get
        {
            // True only between FacebookLogin requesting permissions and OnFacebookLogin receiving
            // the answer.
            return Instance != null && Instance.IsFacebookLoggingIn;
        }
    }

    public static bool FacebookLoggedIn { get
        {
            return FB.IsLoggedIn;
        }
    }

    public bool IsFacebookLoggedIn { get { return FB.IsLoggedIn; } }
    public bool IsFacebookLoggingIn { get; private set; }
    public string FacebookToken { get; private set; }
    public string FacebookName { get; private set; }
    public string FacebookId { get; private set; }

    public bool IsUserLoginComplete
    {
        get
        {
            // FacebookId is set only after the /me response is parsed, so this stays false for a
            // while after the SDK reports a login.
            return FB.IsLoggedIn && !string.IsNullOrEmpty(FacebookId);
        }
    }

    public TextAsset friendsData;

	private void Awake()
	{
		Instance = this;
	}
	private void OnDestroy()
	{
		// Clears the static reference only if a newer instance has not already replaced it.
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>
	/// Becomes true as soon as Start begins initialization, before the SDK confirms it.
	/// FacebookTrackPurchase also checks it.
	/// </summary>
	private bool isInitialized = false;
    private IEnumerator Start()
    {
        // Start runs as a coroutine, so this loop delays SDK setup one frame at a time until the
        // profile is loaded.
        while (!PlayerProfile.IsLoaded)
        {
            yield return null;
        }

		if(!isInitialized)
		{
			isInitialized = true;
	        if (!FB.IsInitialized)
	        {
	            FB.Init(this.onFacebookInit, this.onFacebookHideUnity);
	        }
	        else
	        {
	            // Already initialized, signal an app activation App Event
	            this.onFacebookInit();
	        }
		}
    }

    private void onFacebookInit()
    {
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
            CheckFacebookLogin();
        } else {
            UnityEngine.Debug.Log("Failed to initialize Facebook SDK");
        }
    }

    private void onFacebookHideUnity(bool isGameShown)
    {
        Debug.Log("SocialManager.onHideUnity : isGameShown=" + isGameShown);
    }

	private void CheckFacebookLogin()
	{
		if(FB.IsLoggedIn)
		{ 
			// The token and permissions come from the SDK's current access token. The name and id
			// arrive later from the /me callback.
			AccessToken token = AccessToken.CurrentAccessToken;
			FacebookToken = token.TokenString;
            Debug.Log("SocialManager.CheckLogin : token.userId=" + token.UserId);
            foreach (string perm in token.Permissions)
            {
                 Debug.Log("SocialManager.CheckLogin : permission=" + perm);
            }
            Messenger.Broadcast(MessengerEventsEnum.FACEBOOK_STATUS_CHANGED);

            FB.API("/me", HttpMethod.GET, OnFacebookGetProfile);
		}
		else
		{	
			Debug.Log("SocialManager.CheckLogin : Facebook not logged in");
		}
	}

	private void HandleProfilePictureURLResult(IResult result, ReturnHandle<string>.Delegate returner)
	{
		// A null result, or one with no error, no cancel and an empty body, returns without
		// calling returner. An error or a cancel calls it with null.
		if (result == null)
		{
			return;
		}
		
		if (!string.IsNullOrEmpty(result.Error))
		{
			Debug.LogError("HandleProfilePictureURLResult: " + result.Error);
            returner(null);
		}
		else if (result.Cancelled)
		{
			Debug.LogError("HandleProfilePictureURLResult: cancelled.");
			returner(null);
		}
		else if (!string.IsNullOrEmpty(result.RawResult))
		{
			Dictionary<string, object> resultDictionary = Facebook.MiniJSON.Json.Deserialize(result.RawResult) as Dictionary<string, object>;
			// A "data" value that is not an object gives null here, and the callback then receives
			// null.
			Dictionary<string, object> data = resultDictionary["data"] as Dictionary<string, object>;
            if (data != null)
            {
                string picture = data["url"].ToString();
                returner(picture);
            }
            else
            {
                Debug.LogError("HandleProfilePictureURLResult: no data.");
                returner(null);
            }
		}
	}

	public void GetProfilePictureURL(string facebookId, int width, int height, ReturnHandle<string>.Delegate callback)
	{
		ReturnHandle<string> returner = new ReturnHandle<string>(callback,HandleProfilePictureURLResult);
		// redirect=false asks the Graph API for JSON that describes the picture, which the handler
		// reads as data.url.
		string url = string.Format("/{0}/picture?width={1}&height={2}&redirect=false", facebookId, width, height);
		FB.API(url, HttpMethod.GET, returner.HandleResult);
	}

    private void OnFacebookLogin(ILoginResult result)
    {
        // Cleared before the result is checked, so the flag drops on cancel as well as on success.
        IsFacebookLoggingIn = false;
        if (result.Cancelled)
        {
            Debug.Log("SocialManager.OnFacebookLogin : Facebook login cancelled");
        }
        else
        {
            CheckFacebookLogin();
        }
    }

    void OnFacebookGetProfile(IResult result)
    {
		if (result == null)
		{
			return;
		}
		
		// Errors and cancellations are ignored, leaving FacebookName and FacebookId unchanged.
		if (!string.IsNullOrEmpty(result.Error))
		{
		}
		else if (result.Cancelled)
		{
		}
		else if (!string.IsNullOrEmpty(result.RawResult))
		{
			Dictionary<string, object> resultDictionary = Facebook.MiniJSON.Json.Deserialize(result.RawResult) as Dictionary<string, object>;
			FacebookName = resultDictionary["name"].ToString();
			FacebookId = resultDictionary["id"].ToString();

            Messenger.Broadcast(MessengerEventsEnum.FACEBOOK_STATUS_CHANGED);
            TrackingClient.trackSocial("facebook", "connect");

            UpdatePlayerProfile();
        }
    }

    void UpdatePlayerProfile()
    {
        if (!PlayerProfile.IsLoaded)
            return;

        // Writes only when the id is new and non-empty, so logging in again with the same account
        // neither saves nor broadcasts.
        if (PlayerProfile.Instance.data.facebook_id != FacebookId &&
            !string.IsNullOrEmpty(FacebookId))
        {
            PlayerProfile.Instance.data.facebook_id = FacebookId;
            PlayerProfile.Instance.Save();
            // Runs after facebook_id is assigned, because the avatar string is built from that
            // field.
            CheckUserAvatar();
            Messenger<string>.Broadcast(MessengerEventsEnum.FACEBOOK_ID_CHANGED, FacebookId);
        }
        
    }

    void CheckUserAvatar()
    {
        if (PlayerProfile.Instance.data.pub.avatar == "empty")
        {
            // An "empty" avatar becomes the "<fb>" prefix followed by the Facebook id. The profile
            // is then saved and the public profile broadcast.
            PlayerProfile.Instance.data.pub.avatar = "<fb>" + PlayerProfile.Instance.data.facebook_id;
            PlayerProfile.Instance.Save();
            Messenger<ServiceMessages.PublicProfile>.Broadcast(MessengerEventsEnum.UPDATE_PROFILE, PlayerProfile.Instance.data.pub);
        }
    }

    public void FacebookLogin()
    {
        if (FB.IsLoggedIn)
        {
            FB.LogOut();
            // Cached identity fields are cleared only once the SDK no longer reports a login,
            // which WaitForLogOut checks every frame.
            StartCoroutine(WaitForLogOut());
        }
        else
        {
            // It is generally good behavior to split asking for read and publish
            // permissions rather than ask for them all at once.
            //
            // In your own game, consider postponing this call until the moment
            // you actually need it.
            var perms = new List<string>() { "public_profile", "email", "user_friends" };
            FB.LogInWithReadPermissions(perms, this.OnFacebookLogin);
            // Set after the login call is issued; OnFacebookLogin clears it.
            IsFacebookLoggingIn = true;
            TrackingClient.trackCustomEvent("login_facebook", Tracking.Parameters("user_level",
            Model.Profile.GetLevel(PlayerProfile.Instance.data, Lanes.Content.Parser).ToString()));
        }
    }

    IEnumerator WaitForLogOut()
    {
        while (FB.IsLoggedIn)
        {
            yield return null;
        }
        FacebookId = string.Empty;
        FacebookName = string.Empty;
        FacebookToken = string.Empty;

        Messenger.Broadcast(MessengerEventsEnum.FACEBOOK_STATUS_CHANGED);
    }

    /// <summary>
    /// Only one handler is held. If FacebookGetFriends is called again before the first response
    /// arrives, both responses go to the newer handler.
    /// </summary>
    private FacebookGetFriendsDelegate getFriendsHandler;

    public void FacebookGetFriends(FacebookGetFriendsDelegate handler)
    {
        getFriendsHandler = handler;
        FB.API("/me/friends", HttpMethod.GET, OnFacebookGetFriends);
    }

    void OnFacebookGetFriends(IResult result)
    {
        var rawResult = result.RawResult;
        Debug.Log("SocialManager.FacebookGetFriends : result.RawResult=" + rawResult);
        var returnedFriends = Facebook.MiniJSON.Json.Deserialize(rawResult) as Dictionary<string, object>;
        // The handler receives the "data" list of friend objects, or null when the response has
        // no "data" list.
        var friends = returnedFriends != null && returnedFriends.ContainsKey("data") ? returnedFriends["data"] as List<object> : null;

        getFriendsHandler(friends);
        TrackingClient.trackSocial("facebook", "scanFriends");
    }

    public void FacebookSendInvites()
    {
        FB.Mobile.AppInvite(new Uri("https://fb.me/APP_LINK_ID"), new Uri("http://press.example/titan_brawl/images/Splash_screenshot_phone.png"), OnFacebookSendInvites);
    }

    void OnFacebookSendInvites(IAppInviteResult result)
    {
        // Only a null Error counts as success, and only then is the invite tracked.
        if (result.Error != null)
        {
            Debug.Log("Facebook send invites error: " + result.Error);
        }
        else
        {
            Debug.Log("Facebook send invites ok: " + result);
            TrackingClient.trackSocial("facebook", "invite");
        }
    }

    public void FacebookTrackPurchase(float amount, string currency)
    {
        // The purchase is sent with an empty parameter dictionary, and only after Start has set
        // isInitialized.
        Dictionary<string, object> parameters = new Dictionary<string, object>();

        if (isInitialized)
        {
            FB.LogPurchase(amount, currency, parameters);
        }
    }
}
