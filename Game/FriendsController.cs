/*
 * Drives the friends screen: it switches between the friends and search panels, sends friend
 * requests and actions to the server, and reports friend and gift events to tracking. Awake
 * publishes the component as the static Instance. OnEnable resets the tabs and caches the
 * PanelFriendsManager from the friends panel, which most request methods then use to mark a row as
 * processing. Each request method stores the target id in RequestFriendId before sending, so the
 * last id acted on stays readable. The static Track methods need no instance but read the current
 * player through PlayerProfile.Instance.
 */
using UnityEngine;
using ServiceMessages;
using Lanes;
using Model;

public class FriendsController : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awakened controller.
    /// </summary>
    public static FriendsController Instance { get; private set; }

    public GameObject panelFriends;
    public GameObject panelSearch;
    public UIToggle friendsBtn;
    public UIToggle searchBtn;
    public GameObject panelHelp;

    private PanelFriendsManager friendsManager;

    private void Awake() {
        Instance = this;
    }

    /// <summary>
    /// Each time the screen opens it starts on the friends tab with search hidden and the help
    /// panel shown, and the toggles are set to match the panels.
    /// </summary>
    void OnEnable()
    {
        panelSearch.SetActive(false);
        panelFriends.SetActive(true);

        friendsBtn.Set(true);
        searchBtn.Set(false);
        panelHelp.SetActive(true);

        // friendsManager is assigned only here, so AcceptRequest, DeclineRequest, Unfriend,
        // SetBlocked, ShowProcessing and SetGiftRequest need the component to have been enabled at
        // least once first.
        friendsManager = panelFriends.GetComponent<PanelFriendsManager>();
    }

    void OnDisable()
    {
       
    }

    public string RequestFriendId { get; set; }

    /// <summary>
    /// Unlike the other request methods, this does not call ShowProcessing, so no row is marked
    /// while the request is pending.
    /// </summary>
    public void RequestFriend(string friendId)
    {
        RequestFriendId = friendId;
        ClientSession.instance.Send("FriendsRequest",
           friendId);        
    }

    public void AcceptRequest(string friendId)
    {
        RequestFriendId = friendId;
        ClientSession.instance.Send("FriendsAcceptRequest",
           friendId);
        friendsManager.ShowProcessing(friendId, true);
    }

    public void DeclineRequest(string friendId)
    {
        RequestFriendId = friendId;
        ClientSession.instance.Send("FriendsDeclineRequest",
           friendId);
        friendsManager.ShowProcessing(friendId, true);
    }

    public void Unfriend(string friendId)
    {
        RequestFriendId = friendId;
        ClientSession.instance.Send("FriendsUnfriend",
            friendId);
        friendsManager.ShowProcessing(friendId, true);
    }

    /// <summary>
    /// The blocked flag is sent alongside the id, so the same FriendsBlock message can carry either
    /// a block or an unblock.
    /// </summary>
    public void SetBlocked(string friendId, bool blocked)
    {
        RequestFriendId = friendId;
        ClientSession.instance.Send("FriendsBlock",
            friendId, blocked );
        friendsManager.ShowProcessing(friendId, true);
    }

    public void ShowProfile(PublicProfile profile, bool isFriend = true)
    {
        DynamicPanelsController.Instance.showPlayerProfile(profile);
    }

    // called back by the friend manager when the user request a gift
    public void SetGiftRequest(string tokenId)
    {
        friendsManager.GetComponent<PanelFriendsManager>().OnGiftRequested(tokenId);
    }

    public void ShowProcessing(string friendId)
    {
        friendsManager.ShowProcessing(friendId, true);
    }

    public void ChallengeNotification(string friendId)
    {
        ChallengeClient.Instance.ChallengeNotification(friendId);
    }

    // Tracking code to track events

    public static void TrackSearchFriend(string query, string source)
    {
        TrackingClient.trackCustomEvent("search_friend", Tracking.Parameters(
            "search_query", query, "source_id", source));
    }

    public static void TrackRequestFriend(PublicProfile friendProfile, string source)
    {
        PlayerProfile myProfile = PlayerProfile.Instance;

        // Levels for both players come from Profile.GetLevel with Content.Parser and are sent as
        // strings.
        TrackingClient.trackCustomEvent("request_friend", Tracking.Parameters(
            "friend_id", friendProfile.id,
            "user_level", Profile.GetLevel(myProfile.data, Content.Parser).ToString(),
            "friend_level", Profile.GetLevel(friendProfile, Content.Parser).ToString(),
            "search_source", source));

        // Each friend event is reported twice: once as a named custom event with level details,
        // and once through TrackFriendAction under the shared friendAction event with an action
        // id.
        TrackFriendAction(friendProfile, "request");
    }

    public static void TrackAcceptFriend(PublicProfile friendProfile)
    {
        PlayerProfileData userProfile = PlayerProfile.Instance.data;

        TrackingClient.trackCustomEvent("accept_friend", Tracking.Parameters(
            "friend_id", friendProfile.id,
            "user_level", Profile.GetLevel(userProfile, Content.Parser).ToString(),
            "friend_level", Profile.GetLevel(friendProfile, Content.Parser).ToString()));

        TrackFriendAction(friendProfile, "accept");
    }

    public static void TrackRejectFriend(PublicProfile friendProfile)
    {
        PlayerProfile myProfile = PlayerProfile.Instance;

        TrackingClient.trackCustomEvent("reject_friend", Tracking.Parameters(
            "friend_id", friendProfile.id,
            "user_level", Profile.GetLevel(myProfile.data, Content.Parser).ToString(),
            "friend_level", Profile.GetLevel(friendProfile, Content.Parser).ToString()));

        TrackFriendAction(friendProfile, "reject");
    }

    public static void TrackUnfriend(PublicProfile profile)
    {
        PlayerProfile myProfile = PlayerProfile.Instance;

        TrackingClient.trackCustomEvent("unfriend", Tracking.Parameters(
            "friend_id", profile.id,
            "user_level", Profile.GetLevel(myProfile.data, Content.Parser).ToString(),
            "friend_level", Profile.GetLevel(profile, Content.Parser).ToString()));

        TrackFriendAction(profile, "remove");
    }

    public void TrackBlock(PublicProfile profile)
    {
        PlayerProfile myProfile = PlayerProfile.Instance;
        // Two parameter sets with the same three keys are built and passed as separate arguments
        // to the three-argument trackCustomEvent overload.
        var adjustParams = Tracking.Parameters("friend_id", profile.id,
            "user_level", Profile.GetLevel(myProfile.data, Content.Parser).ToString(),
            "friend_level", Profile.GetLevel(profile, Content.Parser).ToString());

        var firebaseParams = Tracking.Parameters("friend_id", profile.id,
            "user_level", Profile.GetLevel(myProfile.data, Content.Parser).ToString(),
            "friend_level", Profile.GetLevel(profile, Content.Parser).ToString());

        TrackingClient.trackCustomEvent("block_player", adjustParams, firebaseParams);

        TrackFriendAction(profile, "block");
    }

    public void TrackChallengeFriend(PublicProfile profile, bool isOnline)
    {
        PlayerProfile myProfile = PlayerProfile.Instance;

        // is_online is sent as bool.TrueString or bool.FalseString, that is "True" or "False".
        TrackingClient.trackCustomEvent("challenge_friend", Tracking.Parameters(
            "friend_id", profile.id,
            "user_level", Profile.GetLevel(myProfile.data, Content.Parser).ToString(),
            "friend_level", Profile.GetLevel(profile, Content.Parser).ToString(),
            "user_elo", myProfile.data.pub.elo.ToString(),
            "friend_elo", profile.elo.ToString(),
            "is_online", isOnline ? bool.TrueString: bool.FalseString));

        TrackFriendAction(profile, "challenge");
    }

    /// <summary>
    /// Shared by the request, accept, reject, unfriend, block and challenge trackers; it uses
    /// trackEvent with Tracking.Params, unlike the trackCustomEvent and Tracking.Parameters pairs
    /// above.
    /// </summary>
    private static void TrackFriendAction(PublicProfile profile, string action)
    {
        TrackingClient.trackEvent("friendAction", Tracking.Params(
            "friendID", profile.id,
            "actionID", action));
    }

    public static void TrackGiftRequested(GiftStatus status)
    {
        PlayerProfile myProfile = PlayerProfile.Instance;

        TrackingClient.trackCustomEvent("gift_requested", Tracking.Parameters(
            "user_level", Profile.GetLevel(myProfile.data, Content.Parser).ToString(),
            "item_id", status.gift_request,
            "quantity_asked", status.gift_request_total.ToString()));

        // This second event passes gift_request_total to Tracking.Params as the raw value rather
        // than as a string.
        TrackingClient.trackEvent("giftRequest", Tracking.Params(
            "itemID", status.gift_request,
            "qtyAsked", status.gift_request_total));
    }

    public static void TrackGiftSent(PublicProfile profile, GiftStatus status, int quantity)
    {
        PlayerProfile myProfile = PlayerProfile.Instance;

        TrackingClient.trackCustomEvent("gift_sent", Tracking.Parameters(
            "friend_id", profile.id,
            "user_level", Profile.GetLevel(myProfile.data, Content.Parser).ToString(),
            "friend_level", Profile.GetLevel(profile, Content.Parser).ToString(),            
            "item_id", status.gift_request,
            "quantity_sent", quantity.ToString(),
            "quantity_received", status.gift_request_received.ToString()));

        // Tracking.GiftFromTokens packs the requested item id and the quantity actually sent, and
        // senderID is the id of the profile passed in.
        TrackingClient.trackEvent("giftSent", Tracking.Params(
            "gift", Tracking.GiftFromTokens("gift_sent", status.gift_request, quantity),
            "qtyReceived", status.gift_request_received,
            "qtyAsked", status.gift_request_total,
            "senderID", profile.id));
    }

    public void TrackGiftsReceived(GiftStatus status, GiftReceivedList list)
    {
        // One giftReceived event is sent per entry in list.gifts, each with giftAccepted set to
        // true and the quantity from that gift's token; an empty list sends nothing.
        foreach (var gift in list.gifts)
        {
            TrackingClient.trackEvent("giftReceived", Tracking.Params(
                "gift", Tracking.GiftFromTokens("gift_received", status.gift_request, gift.token.quantity),
                "giftAccepted", true,
                "senderID", gift.profile.id));
        }
    }

   
}
