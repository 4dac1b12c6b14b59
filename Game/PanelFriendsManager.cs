/*
 * Drives the friends screen. It pages the player's friend requests, friends and blocked players
 * from FriendsManager into three grids, fetches public profiles for the rows on the current page,
 * and runs the gift request button, its countdown and the received-gift panel. Each enable waits
 * for FriendsManager to finish loading, then rebuilds the page, asks the server for gift data and
 * subscribes to Messenger events; disabling drops the profile cache and returns to the first page.
 * Server answers arrive through OnMessage, which stays subscribed from the first enable until
 * destroy, so replies that land while the panel is hidden still update its state. Friend actions
 * are matched to rows through FriendsController.RequestFriendId, and list edits go back to
 * FriendsManager followed by NotifyRefresh.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanes;
using System;
using ServiceMessages;
using Model;
using InGame.Utils;

public class PanelFriendsManager : MonoBehaviour
{
    /// <summary>
    /// Set in Start, so it stays null until the panel's first Start has run.
    /// </summary>
    public static PanelFriendsManager Instance { get; private set; }

    public GameObject grid_request;
    public GameObject grid_friends;
    public GameObject grid_blocked;
    public GameObject request_label;
    public GameObject friends_label;
    public GameObject blocked_label;
    public GameObject rowPrefab;
    public UIScrollView scrollView;
    public UITable table;

    public GameObject panelFriends;
    public GameObject panelLoading;
    public GameObject panelConfirmation;
    public GameObject slotLoadMore;
    public GameObject labelRequestAccepted;
    public GameObject labelFriendRemoved;
    public GameObject labelFriendBlocked;
    public GameObject labelFriendUnblocked;
    public GameObject labelGiftSent;

    public UIButton buttonGiftRequest;
    public UISprite iconGiftRequest;
	public UILabel labelGiftRequest;
	public UILabel labelGiftTimer;

    public GameObject panelGiftsRequest;
    public GameObject panelGiftsCollect;

    /// <summary>
    /// The player's own gift request state from the latest GiftsStatusAnswer; while null,
    /// GiftsRefresh treats requesting as not enabled and just shows the button.
    /// </summary>
    GiftStatus giftStatus;
    /// <summary>
    /// List from the last GiftsListAnswer, held until CheckGiftsReceived shows it; it survives a
    /// disable so the next OnEnable can still show it.
    /// </summary>
    GiftReceivedList receivedGifts;
    /// <summary>
    /// Per-friend gift states accumulated over GiftsFriendsStatusAnswer replies; FriendsRefresh
    /// nulls it before asking again so a new round replaces the old one.
    /// </summary>
    public List<GiftStatus> giftStatusFriends;

    /// <summary>
    /// Public profiles fetched for rows, searched linearly by id; null after each disable until the
    /// next FriendsListProfiles answer, so every row of the next rebuild queues its id for a fetch.
    /// </summary>
    List<PublicProfile> cachedProfiles;

    /// <summary>
    /// Rows on the current page keyed by friend id; an id gets one row per rebuild even if it
    /// appears in more than one list.
    /// </summary>
    Dictionary<string, FriendSlot> rows = new Dictionary<string, FriendSlot>();

    /// <summary>
    /// Rows placed on the current page per section; UpdateLabels hides a section header when its
    /// count is zero.
    /// </summary>
    int n_friends = 0;
    int n_blocked = 0;
    int n_requests = 0;
    /// <summary>
    /// Total entries over all three lists, counted whether or not they fall on the current page;
    /// numPages is derived from it.
    /// </summary>
    int numResults = 0;
    int numPages = 0;
    int curPage = 0;
    /// <summary>
    /// Ids on the current page with no cached profile, sent together in one FriendsListProfiles
    /// request.
    /// </summary>
    List<string> requestIds = new List<string>();
    [SerializeField] public int resultsPerPage = 5;

	enum ConfirmationType
	{
		None,
		RequestAccepted,
		FriendRemoved,
		FriendBlocked,
		FriendUnblocked,
        GiftSent
	}

    /// <summary>
    /// First and last grid that received a row in this rebuild; the page navigation slot goes under
    /// the last one.
    /// </summary>
    UIGrid firstGridPage = null;
    UIGrid lastGridPage = null;
    GameObject slotLoadMoreObj = null;
    /// <summary>
    /// Scroll drag amounts captured in Start and restored by ResetScroll to return to the top.
    /// </summary>
    float dragX, dragY;
    /// <summary>
    /// Scroll reset held back until the FriendsListProfiles answer when a rebuild had to fetch
    /// profiles.
    /// </summary>
    bool resetScroll = false;

    object locker = new object();
    bool listening = false;
    /// <summary>
    /// False on the first enable so the initial build keeps the scroll position as laid out; true
    /// on every later enable.
    /// </summary>
    bool resetScrollOnEnable = false;
    /// <summary>
    /// Guards the one-time OnMessage subscription and its removal in OnDestroy.
    /// </summary>
    bool isInitialized = false;

    /// <summary>
    /// Request on/off and countdown state, set by GiftsRefresh and ticked down by GiftsUpdate.
    /// </summary>
    bool giftRequestEnabled;
	bool giftRequestTimerEnabled;
    DateTime giftRequestEndTime;

    void Start()
    {
        Instance = this;
        // scroll view components aren't ready on Awake(), but are available in Start()
        UnityUtils.GetDragAmount(scrollView, out dragX, out dragY);
    }

    /// <summary>
    /// Runs the gift request countdown every frame while the component is enabled.
    /// </summary>
    void Update()
    {
        GiftsUpdate();
    }

    /// <summary>
    /// Hides every sub-panel so nothing stale shows while the coroutine waits for FriendsManager.
    /// </summary>
    void OnEnable()
    {
        panelFriends.SetActive(false);
        panelLoading.SetActive(false);
        panelGiftsRequest.SetActive(false);
        panelGiftsCollect.SetActive(false);
        ShowConfirmationPopup(ConfirmationType.None);
        StartCoroutine(OnEnableAfterFriendsLoaded());
    }

    IEnumerator OnEnableAfterFriendsLoaded()
    {
        // ensure that we have loaded player's friend list before starting up
        yield return new WaitUntil(() => { return FriendsManager.Instance && FriendsManager.Instance.FriendsLoaded; });
        // Setup starts only after the wait, so the first build reads loaded lists.
        Initialize();
        GiftsRefresh();
        // The first enable passes false; the flag is then set so later enables scroll back to the
        // top.
        FriendsRefresh(resetScrollOnEnable);
        resetScrollOnEnable = true;
        // Shows gifts whose list arrived while the panel was hidden.
        CheckGiftsReceived();
        // Listeners are added after the first build and flagged so OnDisable removes them only
        // after they were added.
        Messenger.AddListener(MessengerEventsEnum.FRIENDS_REFRESH, OnFriendsRefresh);
        Messenger.AddListener(MessengerEventsEnum.FRIENDS_ONLINE_CHANGED, OnlineChanged);
        Messenger<string>.AddListener(MessengerEventsEnum.FRIEND_PROFILE_REFRESH, FriendProfileRefresh);
        Messenger<string>.AddListener(MessengerEventsEnum.FRIEND_CLAN_REFRESH, FriendClanRefresh);
        listening = true;
    }

    void OnDisable()
    {
        // Dropping the cache makes the next page build fetch fresh profiles; the page also goes
        // back to the first one.
        cachedProfiles = null;
        curPage = 0;
        if (listening) {
            Messenger.RemoveListener(MessengerEventsEnum.FRIENDS_REFRESH, OnFriendsRefresh);
            Messenger.RemoveListener(MessengerEventsEnum.FRIENDS_ONLINE_CHANGED, OnlineChanged);
            Messenger<string>.RemoveListener(MessengerEventsEnum.FRIEND_PROFILE_REFRESH, FriendProfileRefresh);
            Messenger<string>.RemoveListener(MessengerEventsEnum.FRIEND_CLAN_REFRESH, FriendClanRefresh);
            listening = false;
        }
    }

    void Initialize()
    {
        if (!isInitialized)
        {
            // Subscribed once and only removed in OnDestroy, so server answers are still processed
            // while the panel is disabled.
            ClientSession.instance.OnMessage += OnMessage;
            isInitialized = true;
        }
    }

    void OnDestroy()
    {
        if (isInitialized)
        {
            ClientSession.instance.OnMessage -= OnMessage;
        }
    }

    void ResetScroll()
    {
        // setting the drag amount makes the elements jump back to the top; but resetting the scroll fixes that
        UnityUtils.SetDragAmount(scrollView, dragX, dragY, true, true);
        scrollView.ResetPosition(false);
    }

    void OnFriendsRefresh()
    {
        FriendsRefresh(false);
    }

    /// <summary>
    /// Hides the section headers until UpdateLabels decides, rebuilds the page if FriendsManager
    /// has data, and asks for own status, friends' statuses and received gifts; giftStatusFriends
    /// is cleared so the coming answer replaces rather than extends it.
    /// </summary>
    void FriendsRefresh( bool resetScroll )
    {
        request_label.SetActive(false);
        friends_label.SetActive(false);
        blocked_label.SetActive(false);
        
        if (FriendsManager.Instance.FriendsLoaded)
        {
            RefreshPage( resetScroll );
        }
        
        giftStatusFriends = null;
        ClientSession.instance.Send("GiftsStatus");
        ClientSession.instance.Send("GiftsFriendsStatus");
        ClientSession.instance.Send("GiftsList");
    }

    /// <summary>
    /// Replaces the cached copy with the manager's updated profile. While cachedProfiles is null,
    /// before a FriendsListProfiles answer since the last disable, only the slot is updated.
    /// </summary>
    void FriendProfileRefresh( string publicId )
    {
        PublicProfile cachedProfile = cachedProfiles == null ? null : cachedProfiles.FirstOrDefault( p => p.id == publicId );
        if( cachedProfile != null )
            cachedProfiles.Remove( cachedProfile );
        PublicProfile profile = FriendsManager.Instance.UpdatedProfile;
        if( cachedProfiles != null )
            cachedProfiles.Add( profile );
        FriendSlot slot = findFriendSlot(publicId);
        if (slot) {
            slot.SetProfile(profile);
        }
    }
    
    /// <summary>
    /// Only acts when the friend's profile is already cached; otherwise the clan update is ignored
    /// here.
    /// </summary>
    void FriendClanRefresh(string publicId)
    {
        PublicProfile cachedProfile = cachedProfiles == null ? null : cachedProfiles.FirstOrDefault(p => p.id == publicId);
        if (cachedProfile != null)
        {
            cachedProfile.clan = FriendsManager.Instance.UpdatedClan;
            FriendSlot slot = findFriendSlot(publicId);
            if (slot)
            {
                slot.RefreshProfile();
            }
        }
    }

    /// <summary>
    /// Rebuilds the visible page from scratch. Entries from Requests, Friends and Blocked are
    /// numbered by one shared running offset, so a page can span two sections, and only offsets in
    /// [curPage*resultsPerPage, that plus resultsPerPage) become rows.
    /// </summary>
    void RefreshPage( bool resetScroll )
    {
	    // All per-page state is reset here because OnUpdateList only adds to it.
	    lock (locker) {
	        rows.Clear();
	        NGUITools.DestroyChildren(grid_request.transform);
	        NGUITools.DestroyChildren(grid_friends.transform);
	        NGUITools.DestroyChildren(grid_blocked.transform);

	        int start = curPage * resultsPerPage;
	        int offset = 0;

	        requestIds.Clear();
	        numResults = 0;
	        n_friends = 0;
	        n_requests = 0;
	        n_blocked = 0;
	        firstGridPage = null;
	        lastGridPage = null;
	        slotLoadMoreObj = null;

	        // This order sets the page layout: requests first, then friends, then blocked.
	        OnUpdateList(FriendsManager.ProfileType.Request, start, ref offset);
	        OnUpdateList(FriendsManager.ProfileType.Friend, start, ref offset);
	        OnUpdateList(FriendsManager.ProfileType.Blocked, start, ref offset);
	        // Applies gift states already known to the freshly built slots.
	        RefreshGiftStatusFriends();

		    // Scroll is reset now only when no profile fetch is pending; otherwise the reset is
		    // stored and applied when FriendsListProfiles answers. The coroutine yields before
		    // reading numPages, so the UpdateLabels call below has already recomputed it.
		    StartCoroutine(OnPanelUpdated(resetScroll && requestIds.Count == 0));
		    UpdateLabels();

	        // Profiles missing from the cache are fetched in one request while the loading panel
	        // replaces the list.
	        if (requestIds.Count > 0)
	        {
	            Message msg = Message.Create("FriendsListProfiles");
	            PublicIdList pIdListMessage = new PublicIdList();
	            pIdListMessage.ids = requestIds;
	            pIdListMessage.Serialize(msg);
	            ClientSession.instance.Send(msg);

	            panelFriends.SetActive(false);
				panelLoading.SetActive(true);
	            this.resetScroll = resetScroll;
	        }
	    }
    }

    void RefreshGiftStatusFriends()
    {
        // Nothing to apply until a GiftsFriendsStatusAnswer has arrived; statuses for friends not
        // on the current page find no slot and are skipped.
        if (giftStatusFriends == null) return;
        foreach (GiftStatus status in giftStatusFriends)
        {
            FriendSlot friendSlot = findFriendSlot(status.user_id);
            if (friendSlot) {
                friendSlot.SetGiftStatus(status);
            }
        }
    }

    void OnlineChanged()
    {
        // Online changes are ignored while hidden, since the next enable rebuilds anyway; cached
        // profiles survive, so only uncached ids on the page trigger a fetch.
        if( !gameObject.activeInHierarchy ) return;
        RefreshPage(false);
    }

    // Gifts Refresh

    void GiftsRefresh()
    {
        // A request counts as enabled when the status names a requested token; its countdown ends
        // GIFT_REQUEST_TIME seconds after last_gift_request. Example: a last request at 12:00:00
        // and a value of 3600 give an end time of 13:00:00.
        giftRequestEnabled = giftStatus != null && !string.IsNullOrEmpty(giftStatus.gift_request);
        giftRequestTimerEnabled = giftRequestEnabled;
        if( giftRequestEnabled )
        {
            TimeSpan delaySpan = TimeSpan.FromSeconds( Content.Parser.Globals.GetInt( "GIFT_REQUEST_TIME" ) );
            giftRequestEndTime = giftStatus.last_gift_request + delaySpan;
        }

        labelGiftTimer.gameObject.SetActive(giftRequestEnabled);
        iconGiftRequest.gameObject.SetActive(giftRequestEnabled);
        // When a request can be made the button shows; otherwise the token icon and the countdown
        // take its place. The label shows received over total, such as 2/5.
        if( giftRequestEnabled )
        {
            bool canRequest = Gifts.CanRequestGift( Content.Parser, giftStatus, CurrentServerTime.Instance.now() );
            buttonGiftRequest.gameObject.SetActive(canRequest);
            iconGiftRequest.gameObject.SetActive(!canRequest);
            labelGiftTimer.gameObject.SetActive(!canRequest);

            iconGiftRequest.spriteName = giftStatus.gift_request + "_token2d";
            labelGiftRequest.text = string.Format("{0}/{1}", giftStatus.gift_request_received, giftStatus.gift_request_total );
        }
        else
        {
            // With no active request the button shows and the timer stays hidden from the line
            // above.
            buttonGiftRequest.gameObject.SetActive(true);
            iconGiftRequest.gameObject.SetActive(false);
        }
    }
    
    // Gifts Update

    void GiftsUpdate()
    {
        // While a countdown runs it shows the time left; once that reaches zero it shows the
        // button, hides the timer and stops ticking. Example: 90 seconds left is passed to
        // countDownDHMS, and at zero or below the else branch fires once.
        if( giftRequestTimerEnabled )
        {
            TimeSpan delaySpan = giftRequestEndTime - CurrentServerTime.Instance.now();
            if( delaySpan.TotalSeconds > 0 )
            {
                labelGiftTimer.text = DateTimeTools.countDownDHMS( delaySpan );
            }
            else
            {
                buttonGiftRequest.gameObject.SetActive(true);
                labelGiftTimer.gameObject.SetActive(false);
                giftRequestTimerEnabled = false;
            }
        }
    }

    /// <summary>
    /// Checks again against current server time before opening the token picker.
    /// </summary>
    public void OnGiftRequestClick()
    {
        if( Model.Gifts.CanRequestGift( Content.Parser, giftStatus, CurrentServerTime.Instance.now() ) )
        {
            panelGiftsRequest.SetActive(true);
        }
    }

    /// <summary>
    /// Called with the token chosen in the request panel: passes it to Model.Gifts.SetRequestGift
    /// with the current status, sends the request, closes the picker and redraws the request
    /// controls from giftStatus.
    /// </summary>
    public void OnGiftRequested(string tokenId )
    {
        Model.Gifts.SetRequestGift( Content.Parser, PlayerProfile.Instance.data, giftStatus, tokenId, CurrentServerTime.Instance.now() );
        ClientSession.instance.Send("GiftsRequest", tokenId );
        panelGiftsRequest.SetActive(false);
        GiftsRefresh();
    }

    /// <summary>
    /// Shows received gifts once: the list is cleared whether or not it was empty, and a non-empty
    /// list opens the collect panel and sends GiftsClaim plus ProfileRequest.
    /// </summary>
    public void CheckGiftsReceived()
    {
        if( receivedGifts != null )
        {
            if( receivedGifts.gifts.Count > 0 )
            {
                panelGiftsCollect.GetComponent<PanelGiftsReceived>().GiftList = receivedGifts;
                panelGiftsCollect.SetActive(true);
                ClientSession.instance.Send("GiftsClaim");
                ClientSession.instance.Send("ProfileRequest");

                FriendsController.Instance.TrackGiftsReceived( giftStatus, receivedGifts );
            }
            receivedGifts = null;
        }
    }

	/// <summary>
	/// None hides the popup; any other type shows its one matching label and schedules a hide after
	/// 3 seconds.
	/// </summary>
	void ShowConfirmationPopup(ConfirmationType type)
	{
		if (type == ConfirmationType.None)
		{
			panelConfirmation.SetActive(false);
		}
		else
		{
			panelConfirmation.SetActive(true);
			labelRequestAccepted.SetActive(type == ConfirmationType.RequestAccepted);
			labelFriendRemoved.SetActive(type == ConfirmationType.FriendRemoved);
			labelFriendBlocked.SetActive(type == ConfirmationType.FriendBlocked);
			labelFriendUnblocked.SetActive(type == ConfirmationType.FriendUnblocked);
            labelGiftSent.SetActive(type == ConfirmationType.GiftSent);
			Invoke("HideConfirmationPopup", 3);
		}
	}

	void HideConfirmationPopup()
	{
		ShowConfirmationPopup(ConfirmationType.None);
	}

    /// <summary>
    /// No effect when the friend has no row on the current page.
    /// </summary>
    public void ShowProcessing(string friendId, bool value = true) {
        FriendSlot slot = findFriendSlot(friendId);
        if( slot ) {
            slot.ShowProcessing(value);
        }
    }

    /// <summary>
    /// Only friends shown on the current page can return true.
    /// </summary>
    public bool IsFriend(string friendId) {
        FriendSlot slot = findFriendSlot(friendId);
        return slot && slot.CurrentMode == FriendSlot.PanelMode.Friend;
    }

    /// <summary>
    /// Looks only at rows of the current page; null or empty ids and ids not on the page give null.
    /// </summary>
    FriendSlot findFriendSlot(string friendId)
    {
        if( !string.IsNullOrEmpty(friendId) && rows.ContainsKey( friendId ) ) {
            return rows[ friendId ].GetComponent<FriendSlot>();
        }
        return null;
    }

    /// <summary>
    /// Adds rows for the entries of one list that fall on the current page and moves the shared
    /// offset past the whole list. Example: resultsPerPage 5 and curPage 1 give start 5; with 3
    /// requests, 10 friends and 2 blocked, requests skip to offset 3, friends at offsets 5 to 9
    /// become rows and the offset ends at 13, and blocked is skipped.
    /// </summary>
    void OnUpdateList(FriendsManager.ProfileType type, int start, ref int offset)
    {
        List<FriendProfile> friends = null;
        UIGrid gridTarget = null;

        switch (type) {
            case FriendsManager.ProfileType.Friend: {
                gridTarget = grid_friends.GetComponent<UIGrid>();
                friends = FriendsManager.Instance.Friends;
                break;
            }
            case FriendsManager.ProfileType.Request: {
                gridTarget = grid_request.GetComponent<UIGrid>();
                friends = FriendsManager.Instance.Requests;
                break;
            }
            case FriendsManager.ProfileType.Blocked: {
                gridTarget = grid_blocked.GetComponent<UIGrid>();
                friends = FriendsManager.Instance.Blocked;
                break;
            }
            default: {
                Debug.LogWarning("PanelFriendsManager.OnUpdateList : unhandled type : " + type);
                return;
            }
        }

        if (friends == null) {
            Debug.LogWarning("PanelFriendsManager.OnUpdateList : profiles are null ");
            return;
        }

        // Counted before the page check so numPages covers every entry.
        numResults += friends.Count;

        // Shortcut for lists lying wholly outside the page; a list touching the page edge falls
        // through to the loop, whose own check decides placement.
        if (offset + friends.Count < start || offset > start + resultsPerPage) {
            offset += friends.Count;
            return;
        }

        foreach (FriendProfile friend in friends) {          
            if (offset >= start && offset < start + resultsPerPage) {
                // 1. Add slot
                if (findFriendSlot(friend.id) == null) {
                    // An id already placed in this rebuild gets no second row, but is still
                    // counted below.
                    GameObject row = NGUITools.AddChild(gridTarget.gameObject, rowPrefab);
                    // Rows are named by friend id, and their drag events go to the shared scroll
                    // view.
                    row.name = friend.id;
                    row.GetComponent<UIDragScrollView>().scrollView = scrollView;

                    if (firstGridPage == null) {
                        firstGridPage = gridTarget;
                    }
                    lastGridPage = gridTarget;

                    FriendSlot slot = row.GetComponent<FriendSlot>();
                    slot.InitWithFriend(friend);

                    // 2. Update status
                    PublicProfile profile = null;
                    if (cachedProfiles != null) {
                        profile = cachedProfiles.FirstOrDefault(p => p.id == friend.id);
                    }

                    // A cached profile fills the slot at once; otherwise the id waits for the
                    // FriendsListProfiles request sent by RefreshPage.
                    if (profile != null) {
                        slot.SetOnline(friend.is_online);
                        slot.SetProfile(profile);
                    } else {
                        requestIds.Add(friend.id);
                    }

                    if (FriendsManager.Instance.IsFriendBusy(friend.id)) {
                        slot.SetBusy(true);
                    }

                    if (type == FriendsManager.ProfileType.Friend) {
                        slot.EnableMode(FriendSlot.PanelMode.Friend);
                    }
                    if (type == FriendsManager.ProfileType.Blocked) {
                        slot.EnableMode(FriendSlot.PanelMode.Blocked);
                    }
                    if (type == FriendsManager.ProfileType.Request) {
                        slot.EnableMode(FriendSlot.PanelMode.FriendRequest);
                    }

                    rows.Add(friend.id, slot);
                }
                switch( type ) {
                    case FriendsManager.ProfileType.Friend: n_friends++; break;
                    case FriendsManager.ProfileType.Request: n_requests++; break;
                    case FriendsManager.ProfileType.Blocked: n_blocked++; break;
                }
                
                offset++;
            } else {
                offset++;
            }
        }

        gridTarget.Reposition();
    }

    /// <summary>
    /// Runs at end of frame, after the rebuild: repositions the first grid, adds the page
    /// navigation slot under the last grid when there is more than one page, applies an immediate
    /// scroll reset, and tells the help panel whether the page is empty.
    /// </summary>
    IEnumerator OnPanelUpdated(bool resetScroll)
    {
        yield return new WaitForEndOfFrame();

        if (firstGridPage != null) {
            firstGridPage.repositionNow = true;
        }

        // slotLoadMoreObj is cleared on each rebuild, so one navigation slot is added per rebuild;
        // the prev and next flags are copied as values at this point.
        if (numPages > 1 && lastGridPage != null && slotLoadMoreObj == null)
        {
            slotLoadMoreObj = NGUITools.AddChild(lastGridPage.gameObject, slotLoadMore);
            FriendSlotMore slotMore = slotLoadMoreObj.GetComponent<FriendSlotMore>();
            slotMore.PrevPageEnabled = PrevPageEnabled;
            slotMore.NextPageEnabled = NextPageEnabled;
            slotMore.OnNextPage += NextPage;
            slotMore.OnPrevPage += PrevPage;
            lastGridPage.Reposition();
        }

        if( resetScroll ) {
            ResetScroll();
        }

        string action = rows.Count == 0 ? "show_nofriends" : "disable_panel";
        Messenger<string>.Broadcast(MessengerEventsEnum.FRIENDS_LIST_HELP_PANEL, action);
    }

    /// <summary>
    /// Pages run from 0 to numPages-1.
    /// </summary>
    public bool PrevPageEnabled { get { return curPage > 0; } }
    public bool NextPageEnabled { get { return curPage < (numPages - 1); } }

    /// <summary>
    /// Each page change rebuilds and scrolls to the top.
    /// </summary>
    public void PrevPage()
    {
        if (PrevPageEnabled) {
            curPage--;
            RefreshPage(true);
        }
    }

    public void NextPage()
    {
        if (NextPageEnabled) {
            curPage++;
            RefreshPage(true);
        }
    }

    /// <summary>
    /// Handles every server message for this panel, visible or not, and ends by recomputing the
    /// page count and section headers.
    /// </summary>
    private void OnMessage(ServiceMessages.Message m)
    {
        if (m.Type == "FriendsListProfiles")
        {
            PublicProfileList pList = new PublicProfileList();
            pList.ParseFromMessage(m);
            // Profiles are appended, so the cache grows across pages; the first answer after a
            // disable starts it.
            if (cachedProfiles == null) {
                cachedProfiles = pList.profiles;
            } else {
                cachedProfiles.AddRange(pList.profiles);
            }

            foreach (PublicProfile profile in pList.profiles) {
                FriendSlot slot = findFriendSlot(profile.id);
                if (slot) {
                    slot.SetProfile(profile);
                }
                // Also copies the username into FriendsManager's contact entry.
                FriendProfile contactProfile = FriendsManager.Instance.FindContact( profile.id );
                if( contactProfile != null ) {
                    contactProfile.username = profile.username;
                }
            }

            // Loading ends here; the list shows only if the page has rows, and a scroll reset held
            // back by RefreshPage is applied.
            panelFriends.SetActive( rows.Count > 0 );
			panelLoading.SetActive(false);
            if( resetScroll ) {
                ResetScroll();
            }
            resetScroll = false;
        }
        else if (m.Type == "FriendsRequestAnswer")
        {
            if (m.GetBoolean(0)) {

            } else {
                Debug.LogWarning("PanelFriendsManager.OnMessage : type=" + m.Type + ", error=" + m.GetString(1));
            }
            // The pending friend id is cleared on both success and failure.
            FriendsController.Instance.RequestFriendId = string.Empty;
        }
        else if (m.Type == "FriendsAcceptRequestAnswer" || m.Type == "FriendsBlock")
        {
            // The pending id from FriendsController tells which row this answer belongs to; it is
            // cleared before use so a later answer cannot reuse it.
            string id = FriendsController.Instance.RequestFriendId;
            FriendsController.Instance.RequestFriendId = string.Empty;

            if (!string.IsNullOrEmpty(id)) {
                FriendSlot slot = findFriendSlot(id);
                slot.ShowProcessing(false);

                // Accepting moves the profile from Requests to Friends and asks FriendsManager to
                // refresh.
                if (m.Type == "FriendsAcceptRequestAnswer") {
                    ShowConfirmationPopup(ConfirmationType.RequestAccepted);
                    FriendsManager.Instance.Requests.Remove(slot.friendProfile);
                    FriendsManager.Instance.Friends.Add(slot.friendProfile);
                    FriendsManager.Instance.NotifyRefresh();
                } else
                if (m.Type == "FriendsBlock") {
                    // The same message serves block and unblock: a slot in Friend mode is blocked
                    // and its challenged flag cleared, and any other mode is unblocked back into
                    // Friends.
                    if (m.GetBoolean(0)) {
                        if( slot.CurrentMode == FriendSlot.PanelMode.Friend ) {
                            ShowConfirmationPopup(ConfirmationType.FriendBlocked);
                            FriendsManager.Instance.Blocked.Add(slot.friendProfile);
                            FriendsManager.Instance.Friends.Remove(slot.friendProfile);
                            FriendsManager.Instance.SetFriendChallenged(slot.friendProfile.id, false);
                            FriendsManager.Instance.NotifyRefresh();
                        } else {
                            ShowConfirmationPopup(ConfirmationType.FriendUnblocked);
                            FriendsManager.Instance.Blocked.Remove(slot.friendProfile);
                            FriendsManager.Instance.Friends.Add(slot.friendProfile);
                            FriendsManager.Instance.NotifyRefresh();
                        }
                    } else {
                        Debug.LogWarning("PanelFriendsManager.OnMessage : type=" + m.Type + ", error=" + m.GetString(1));
                    }
                }
            }
        }
        else if (m.Type == "FriendsDeclineRequestAnswer" || m.Type == "FriendsUnfriendAnswer")
        {
            string id = FriendsController.Instance.RequestFriendId;
            FriendsController.Instance.RequestFriendId = string.Empty;

            if (!string.IsNullOrEmpty(id)) {
                FriendSlot slot = findFriendSlot(id);
                // Declining removes the request; unfriending shows a popup and removes the friend.
                if (m.Type == "FriendsDeclineRequestAnswer") {
                    FriendsManager.Instance.Requests.Remove(slot.friendProfile);
                    FriendsManager.Instance.NotifyRefresh();
                }
                else if (m.Type == "FriendsUnfriendAnswer") {
                    ShowConfirmationPopup(ConfirmationType.FriendRemoved);
                    FriendsManager.Instance.Friends.Remove(slot.friendProfile);
                    FriendsManager.Instance.NotifyRefresh();
                }
            }
        }
        else if (m.Type == "GiftsStatusAnswer")
        {
            giftStatus = new GiftStatus();
            giftStatus.ParseFromMessage(m);
            GiftsRefresh();
        }
        else if (m.Type == "GiftsFriendsStatusAnswer")
        {
            // Replies extend the list, and slots are refreshed only when it grew. Example: 0 known
            // statuses plus a reply of 4 gives 4, so slots update; an empty reply leaves them as
            // they were.
            int previousCount = ( giftStatusFriends == null ) ? 0 : giftStatusFriends.Count;
            GiftStatusList giftStatusListMsg = new GiftStatusList();
            giftStatusListMsg.ParseFromMessage(m);
            if (giftStatusFriends == null) {
                giftStatusFriends = giftStatusListMsg.giftStatus;
            } else {
                giftStatusFriends.AddRange(giftStatusListMsg.giftStatus);
            }
            if (giftStatusFriends.Count > previousCount) {
                RefreshGiftStatusFriends();
            }
        }
        else if (m.Type == "GiftsListAnswer")
        {
            receivedGifts = new GiftReceivedList();
            receivedGifts.ParseFromMessage(m);
            // While hidden, the list is kept and shown by the next OnEnable.
            if( gameObject.activeInHierarchy )
            {
                CheckGiftsReceived();
            }
        }
        else if (m.Type == "GiftsRequestAnswer")
        {
            bool success = m.GetBoolean(0);
            if( success )
            {
                FriendsController.TrackGiftRequested( giftStatus );
            }
        }
        else if (m.Type == "GiftsSendAnswer")
        {
            // Reply fields: 0 success, 1 friend id, 2 gifts sent, 3 the friend's new received
            // count.
            string friendId = m.GetString(1);
            bool success = m.GetBoolean(0);
            if( success )
            {
                GiftStatus giftStatusResult = giftStatusFriends == null ? null : giftStatusFriends.FirstOrDefault( p => p.user_id == friendId );
                
                if( giftStatusResult != null )
                {
                    int giftsSent = m.GetInt(2);
                    // Applies the send to the player's profile with the friend's requested token,
                    // then updates the received count shown for that friend.
                    Model.Gifts.SendGift( PlayerProfile.Instance.data, Content.Parser, giftStatusResult.gift_request, giftsSent);

                    int giftsReceivedInProfile = m.GetInt(3);
                    giftStatusResult.gift_request_received = giftsReceivedInProfile;

                    FriendSlot slot = findFriendSlot( friendId );
                    if( slot != null ) {
                        FriendsController.TrackGiftSent( slot.profile, giftStatusResult, giftsSent );
                    }

                }
            }
            
            // Listeners hear about every send reply; a failure re-requests that friend's gift
            // status.
            Messenger.Broadcast( MessengerEventsEnum.GIFT_SEND_RESPONSE );
            if (success) {
                ShowConfirmationPopup(ConfirmationType.GiftSent);
            }
            else {
                ClientSession.instance.Send("GiftsUserStatus", friendId );
            }

        }
        else if (m.Type == "GiftsReceived")
        {
            // While visible, an incoming gift triggers a fresh request for the player's own
            // status.
            if (gameObject.activeInHierarchy)
            {
                ClientSession.instance.Send("GiftsStatus");
            }
        }
        else if (m.Type == "GiftsUserRequest")
        {
            // While visible, a friend's new request triggers a fetch of that friend's gift status.
            if (gameObject.activeInHierarchy)
            {
                string userId = m.GetString(0);
                ClientSession.instance.Send("GiftsUserStatus", userId );
            }
        }               
        else if (m.Type == "GiftsUserStatusAnswer")
        {
            // A local status here; the player's own giftStatus field is left unchanged.
            GiftStatus giftStatus = new GiftStatus();
            giftStatus.ParseFromMessage(m);
            FriendSlot slot = findFriendSlot(giftStatus.user_id);
            if( slot ) {
                slot.SetGiftStatus(giftStatus);
            }
        }
       
        UpdateLabels();
    }

    private void UpdateLabels()
    {
        // The page count rounds up and is at least 1: 13 results at 5 per page give (12/5)+1 = 3
        // pages, and 0 results give (-1/5)+1 = 1, since integer division truncates toward zero.
        numPages = ((numResults - 1) / resultsPerPage) + 1;

        blocked_label.SetActive(n_blocked != 0);
        friends_label.SetActive(n_friends != 0);
        request_label.SetActive(n_requests != 0);
        // The table layout is redone because headers may have toggled.
        table.repositionNow = true;
    }
}
