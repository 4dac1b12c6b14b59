using UnityEngine;
using InGame.Utils;
using System.Collections.Generic;
using System.Linq;
using Lanes;
using ServiceMessages;

/**
 * Handles all the communication and behaviour of the main top ranking view
 */
public class TopRanking : MonoBehaviour
{
    public GameObject slotPrefab;

    [Tooltip("Activated before entries are available")]
    public GameObject loading;
    [Tooltip("Activated when entries are available")]
    public GameObject loaded;
    [Tooltip("Activated when nobody is in the rank (for instance, right at the beginning of the season)")]
    public GameObject noEntries;
    [Tooltip("Activated when there are entries, but the player is not among them")]
    public GameObject notRanked;

    public UIScrollView scroll;
    public GameObject overlayedProfileParent;
    public UIGrid grid;

    public bool showSlotsLoadingOnEnable = true;
	public PageInit defaultPageInit = PageInit.TopRanks;
    public int newPageCenteredHalfSize = 25;
	public int nextPageThreshold = 15;
	public int nextPageSize = 25;
    public bool useOverlayPlayerProfile = true;
    public int overlayProfileAdjustDepth = 100;
    public int dontCenterFirstNRanks = 0;

    public enum PlayerRankVariation
    {
        DisableButton,
        GoToPlayerRanks
    }
    public PlayerRankVariation playerRankVariation = PlayerRankVariation.GoToPlayerRanks;

    // Section: Player and global rank information
    [System.NonSerialized]
    public RankEvolutionSettings rankEvolution = new RankEvolutionSettings();

    [System.Serializable]
    public class RankEvolutionSettings
    {
        [Tooltip("Use the up arrow")]
        public bool useRankUp;
        [Tooltip("Use the equals symbol")]
        public bool useRankSame;
        [Tooltip("Use the down arrow")]
        public bool useRankDown;
    }

    // Section: Implmentation

    private long top = -1; 
    private long bottom = -1;
    private bool centerOnPlayer = false;
    private long requestedFrom = 0;
    private long requestedTo = 0;
    private long? nRanks = null;
    private long? playerRank = null;
    private long lastHidden = -1;
    private TopRanking.Page[] pages = new TopRanking.Page[3];
    private RankingSlot fakePlayerRanking = null;
    private RankingSlot realPlayerRanking = null;
    private bool initFakePlayerProfile = false;
    private bool loadingFirstPage = true;

    private RankingSlot VisibleRankSlot
    {
        get
        {
            var slot = pages.SelectMany(p => { return p.items.Where(i => { return i.Visible; }); }).FirstOrDefault();
            return slot;
        }
    }

    private Page GetPage(long ranking)
    {
        // Ranks start at 1, so a negative rank (a loading or dropped slot) never maps to a page; a
        // dropped page has from = to = -1 and cannot match any rank >= 0.
        return ranking < 0 ? null : pages.FirstOrDefault(p => { return p.from <= ranking && ranking <= p.to; });
    }

    /// <summary>
    /// The void page is the one slot pool not holding a loaded range; new page requests are always
    /// written into it, so with three pages at most two ranges are loaded at once.
    /// </summary>
    private Page VoidPage { get { return pages.Where(p => { return p.isVoid; }).FirstOrDefault(); } }
    /// <summary>
    /// Only loaded pages count here; with no loaded page the result depends on FirstInOrder and the
    /// caller dereferences it.
    /// </summary>
    private Page TopPage { get { return pages.Where(p => { return !p.isVoid; }).FirstInOrder(p => { return p.from; }); } }
    private Page BottomPage { get { return pages.Where(p => { return !p.isVoid; }).LastInOrder(p => { return p.from; }); } }

    public Transform centerReference;

    public void Awake()
    {
        grid.transform.DestroyChildren();
        if (centerReference == null)
        {
            centerReference = transform;
        }
    }

    public void OnEnable()
    {
        nRanks = null;
        fakePlayerRanking = null;
        realPlayerRanking = null;

        top = -1;
        bottom = -1;
        lastHidden = -1;
        centerOnPlayer = false;
        requestedFrom = 0;
        requestedTo = 0;

        // From this point, entries at "the bottom of the grid" will have negative values, representing their real ranking as positive values
        grid.sorting = UIGrid.Sorting.Custom;
        grid.onCustomSort = SortEntriesVoidDown;

        var request = new object[] { PlayerProfile.Instance.data.pub.id };
        ClientSession.instance.Send("SeasonRankPosition", request);
        // Subscribed after sending; this relies on the reply arriving on a later frame rather than
        // inside Send.
        ClientSession.instance.OnMessage += OnPlayerRanking;

        // Clear & start with the loading entries
        for (int p = 0; p < pages.Length; p++)
        {
            // All three pages start empty and dropped, and are re-parented away from the grid so
            // no leftover slot from a previous enable stays visible.
            var page = pages[p] = new Page(-1, -1, new List<RankingSlot>());
            page.Create(this, grid.gameObject, slotPrefab, 1, nextPageSize);
            page.Drop(transform);
        }

        if (showSlotsLoadingOnEnable)
        {
            // Fills one page with newPageCenteredHalfSize * 2 + 1 placeholders, the largest range
            // a player-centred request can ask for; with the default 25 that is 51 slots.
            this.VoidPage.Create(this, grid.gameObject, slotPrefab, 1, this.newPageCenteredHalfSize * 2 + 1);
        }

        grid.Reposition();
        scroll.SetDragAmount(0f, 0f, true);

        if (loading)
        {
            loading.SetActive(true);
        }

        if (noEntries)
        {
            noEntries.SetActive(false);
        }

        if (notRanked)
        {
            notRanked.SetActive(false);
        }

        // Dragging stays off until the first page arrives so a scroll cannot fire OnHidden against
        // empty bounds.
        scroll.enabled = false;

        ClientSession.instance.OnMessage += OnRefreshLive;
        StartCoroutine(RefreshLive());
    }


    public void OnDisable()
    {
        this.top = -1;
        this.bottom = -1;
        this.lastHidden = -1;
        this.centerOnPlayer = false;

        foreach (var page in this.pages)
        {
            page.Destroy();
        }

        if (fakePlayerRanking)
        {
            Destroy(fakePlayerRanking.gameObject);
        }

        ClientSession.instance.OnMessage -= OnPlayerRanking;
        ClientSession.instance.OnMessage -= OnRankingPage;
        ClientSession.instance.OnMessage -= OnRefreshLive;
    }

    /// <summary>
    /// Inverse of SortEntriesVoidDown: placeholders (negative ranks) go first, ordered so -5 comes
    /// before -9, i.e. ascending real rank, then loaded ranks ascending. Used while a page above
    /// the loaded range is loading.
    /// </summary>
    private int SortEntriesVoidUp(Transform a, Transform b)
    {
        var rankA = a.GetComponent<RankingSlot>().ranking;
        var rankB = b.GetComponent<RankingSlot>().ranking;

        if (rankA >= 0)
        {
            return rankB < 0 ? 1 : rankA.CompareTo(rankB);
        }

        return rankB < 0 ? rankB.CompareTo(rankA) : -1;
    }

    /// <summary>
    /// Loaded ranks ascending first, placeholders after them, also by ascending real rank (-3
    /// before -7).
    /// </summary>
    private int SortEntriesVoidDown(Transform a, Transform b)
    {
        var rankA = a.GetComponent<RankingSlot>().ranking;
        var rankB = b.GetComponent<RankingSlot>().ranking;

        if (rankA >= 0)
        {
            return rankB < 0 ? -1 : rankA.CompareTo(rankB);
        }

        return rankB < 0 ? rankB.CompareTo(rankA) : 1;
    }

    private void OnPlayerRanking(ServiceMessages.Message m)
    {
        if (m.Type == "SeasonRankPosition")
        {
            // Once accepted or rejected, we stop listening this kind of events
            ClientSession.instance.OnMessage -= OnPlayerRanking;
            playerRank = m.GetLong(0);
            // The server reports zero or a negative value for an unranked player; the rest of the
            // class treats a null playerRank as unranked.
            if (playerRank.Value <= 0)
            {
                playerRank = null;
            }
            // Must run before initFakePlayerProfile is set only because nothing reads it
            // synchronously; the overlay is built when the first page arrives.
            SetNewPageRequest(defaultPageInit);
            this.initFakePlayerProfile = playerRank.HasValue && this.useOverlayPlayerProfile;
        }
    }

    // To be called by an optional (NGUI) button
    public void GoToTopRanks()
    {

        // A loaded slot with rank 1 means the top is already in the grid, so scrolling to it
        // avoids a round trip.
        var rankSlot = grid.transform.Children().Select(t => { return t.GetComponent<RankingSlot>(); }).FirstOrDefault(s => { return s.ranking == 1; });
        if (rankSlot)
        {
            // If we already have the element 1 of the ranking, we can center the hell out of it and forget whatever happened before
            CenterOnChild(rankSlot);
        }
        else
        {
            // otherwise, we wipe out the ranking and request the first page again
            WipeRanking();

            SetNewPageRequest(PageInit.TopRanks);
        }
    }

    // To be called by an optional (NGUI) button
    public void GoToPlayerRanks()
    {

        // Ranks inside the first dontCenterFirstNRanks rows are shown by the top page anyway, so
        // centring on them is replaced by going to the top.
        if (!playerRank.HasValue || playerRank.Value <= dontCenterFirstNRanks)
        {
            GoToTopRanks();
            return;
        }

        // If we already have the player in the scrolled panel (and it's alive), we just scroll towards it and finish
        if (realPlayerRanking)
        {
            var rankSlot = grid.transform.Children().Select(t => { return t.GetComponent<RankingSlot>(); }).FirstOrDefault(s => { return s.ranking == playerRank.Value; });
            if (rankSlot)
            {
                CenterOnChild(rankSlot);
                return;
            }
        }
        
        // otherwise, we wipe out the ranking and request the first page again
        WipeRanking();

        SetNewPageRequest(PageInit.PlayerRanks);
    }

    public enum PageInit
    {
        None,
        TopRanks,
        PlayerRanks
    }


    private void WipeRanking()
    {
        top = -1;
        bottom = -1;
        foreach (TopRanking.Page page in pages)
        {
            page.Drop();
            // After each drop the player's real slot may now hold a negative rank; this clears the
            // reference so it is not treated as live.
            CheckRealPlayerRankingLife();
        }
        var animateSmoothly = grid.animateSmoothly;
        // Repositioning with smooth animation off makes the wipe take effect in one frame instead
        // of animating dropped slots.
        grid.animateSmoothly = false;
        grid.Reposition();
        grid.animateSmoothly = animateSmoothly;

        if (loading)
        {
            loading.SetActive(true);
        }

        if (noEntries)
        {
            noEntries.SetActive(false);
        }

        if (notRanked)
        {
            notRanked.SetActive(false);
        }

        scroll.enabled = false;

        lastHidden = -1;
        // Back in first-page mode, OnHidden ignores events until the new page arrives.
        loadingFirstPage = true;
    }

    private void CheckRealPlayerRankingLife()
    {
        if (realPlayerRanking && realPlayerRanking.ranking < 0)
        {
            // realPlayerRanking is dead
            realPlayerRanking = null;
        }
    }


    // Creates a new page request and stores it in the "requested[From|To]"  variables. Does not trigger it until the panel is ready to receive the entries
    private void SetNewPageRequest(PageInit pageInit)
    {
        this.currentPageInit = pageInit;
        switch (pageInit)
        {
            case PageInit.PlayerRanks:
                if (playerRank.HasValue)
                {
                    // Example: rank 100 with half size 25 asks for 75..125. Rank 10 gives -15, so
                    // it is clamped to 1..max(nextPageSize, 35).
                    requestedFrom = playerRank.Value - newPageCenteredHalfSize;
                    requestedTo = playerRank.Value + newPageCenteredHalfSize;
                    if (requestedFrom <= 0)
                    {
                        requestedFrom = 1;
                        requestedTo = System.Math.Max(nextPageSize, requestedTo);
                    }
                    centerOnPlayer = true;
                }
                else
                {
                    // An unranked player falls back to the top page; returning avoids sending a
                    // second request.
                    SetNewPageRequest(PageInit.TopRanks);
                    return;
                }
                break;
            default:
            case PageInit.TopRanks:
                requestedFrom = 1;
                requestedTo = nextPageSize;
                break;
        }
        ClientSession.instance.Send("SeasonRanking", requestedFrom, requestedTo);
        // Each request adds one subscription and each reply removes one, so requests are expected
        // to be answered one at a time.
        ClientSession.instance.OnMessage += OnRankingPage;
    }

    private PageInit currentPageInit = PageInit.TopRanks;

    private void OnRankingPage(ServiceMessages.Message m)
    {
        if (m.Type == "SeasonRanking")
        {
            if (loading)
            {
                loading.SetActive(false);
            }

            if (loaded)
            {
                loaded.SetActive(true);
            }

            loadingFirstPage = false;

            scroll.enabled = true;

            // Page received; we stop listening and start parsing
            ClientSession.instance.OnMessage -= OnRankingPage;

            RankingList sequence = new RankingList();
            sequence.ParseFromMessage(m);

            var playerId = PlayerProfile.Instance != null && PlayerProfile.Instance.data != null && PlayerProfile.Instance.data.pub != null ? PlayerProfile.Instance.data.pub.id : null;

            var void_page = VoidPage;
            // Every reply is written into the void page; without one there is nowhere to put the
            // entries and the reply is discarded.
            if (void_page == null) { return; /* We ran out of pages! How did this happen? */ }

            if (sequence.entries.Count == 0)
            {
                // Drop the item, and mark the "end of the ranking" flag
                void_page.Drop();
                CheckRealPlayerRankingLife();

                // If we didn't have results at the top, or at bottom, we present the "empty ranking" panel, otherwise the "not ranked" panel
                if (top == -1 && bottom == -1 && noEntries)
                {
                    noEntries.SetActive(true);
                }
                else if (top != 1)
                {
                    // An empty reply after loaded ranks means the previous bottom was the last
                    // rank.
                    nRanks = bottom;
                    // If we know the last-ranked-item and it's in the dontCenterFirstNRanks zone, we disable dragging
                    // Sadly we don't know the top because we are appending at the bottom
                    if (nRanks != null && nRanks < dontCenterFirstNRanks)
                    {
                        scroll.enabled = false;
                    }
                }
            }
            else
            {
                if (noEntries)
                {
                    noEntries.SetActive(false);
                }

                // As it was visible to the user until now, we hide this message as soon as we have a better message
                if (notRanked)
                {
                    notRanked.SetActive(!playerRank.HasValue);
                }

                // Once received, initialize all slots in this page with the specific profiles
                long from = sequence.entries.First().ranking;
                long to = sequence.entries.Last().ranking;

                // If we have reached the "end" of the leaderboard, we mark it as such
                if (to < requestedTo)
                {
                    nRanks = to;
                    // If we know the last-ranked-item and it's in the dontCenterFirstNRanks zone, we disable dragging
                    // Sadly we don't know the top because we are appending at the bottom
                    if (nRanks != null && nRanks < dontCenterFirstNRanks)
                    {
                        scroll.enabled = false;
                    }
                }

                // We also update the local "top[..bottom]" design
                void_page.from = from;
                void_page.to = to;
                if (from < top || top == -1)
                {
                    top = from;
                }
                if (to > bottom || bottom == -1)
                {
                    bottom = to;
                }

                // This method moves slots from the void page to the specified locations
                int countExpected = sequence.entries.Count;
                // Resizes the void page to exactly the returned range, so the slot index r below
                // matches entry r; this assumes the server returns consecutive ranks.
                void_page.Create(this, grid.gameObject, slotPrefab, from, to);

                for (int r = 0; r < countExpected; r++)
                {
                    var entry = sequence.entries[r];
                    var isPlayer = playerId != null && entry.pub.id == playerId;

                    var rankSlot = void_page.items[r];

                    if (isPlayer)
                    {
                        this.realPlayerRanking = rankSlot;
                        // The rank in the page wins over the earlier SeasonRankPosition answer,
                        // keeping the overlay in step with the list.
                        this.playerRank = entry.ranking;
                    }

                    rankSlot.InitWithProfile(entry, isPlayer);

                    // The positive rank in the name marks a loaded slot; placeholders are named
                    // with "Loading".
                    rankSlot.name = this.slotPrefab.name + entry.ranking;
                    rankSlot.transform.localScale = Vector3.one;
                    rankSlot.gameObject.SetActive(true);
                }

                // Repositioning keeps the first slot of the page holding lastHidden at the same
                // screen position, so inserting rows above does not jump the view.
                RepositionGrid();

                switch (this.currentPageInit)
                {
                    case PageInit.None:
                        break;
                    case PageInit.TopRanks:
                        this.currentPageInit = PageInit.None;
                        scroll.SetDragAmount(0.0f, 0.0f, true);
                        break;
                    case PageInit.PlayerRanks:
                        this.currentPageInit = PageInit.None;
                        // 0.5 drag amount is a rough middle; CenterOnChild below does the exact
                        // centring when the player's slot was found.
                        scroll.SetDragAmount(0.5f, 0.5f, true);
                        break;
                }

                if (centerOnPlayer && realPlayerRanking)
                {
                    centerOnPlayer = false;
                    CenterOnChild(realPlayerRanking);
                }

                if (this.initFakePlayerProfile && this.playerRank.HasValue)
                {
                    this.initFakePlayerProfile = false;
                    // Initialize the overprofile
                    if (fakePlayerRanking)
                    {
                        Destroy(fakePlayerRanking.gameObject);
                    }
                    // The overlay is a separate copy of the slot under another parent, so the
                    // player's row can be pinned while the real row scrolls away.
                    fakePlayerRanking = NGUITools.AddMissingComponent<RankingSlot>(NGUITools.AddChild(overlayedProfileParent, slotPrefab));
                    fakePlayerRanking.mainController = this;

                    switch (playerRankVariation)
                    {
                        case PlayerRankVariation.DisableButton:
                            // destroy all colliders
                            foreach (var collider in fakePlayerRanking.transform.GetComponentsInChildren<Collider>())
                            {
                                Destroy(collider);
                            }
                            break;
                    }

                    fakePlayerRanking.name = "Overlayed Player Slot";
                    foreach (var w in fakePlayerRanking.GetComponentsInChildren<UIWidget>(true))
                    {
                        // Raising every widget and panel depth draws the overlay above the
                        // scrolled rows.
                        w.depth += overlayProfileAdjustDepth;
                    }
                    foreach (var w in fakePlayerRanking.GetComponentsInChildren<UIPanel>(true))
                    {
                        w.depth += overlayProfileAdjustDepth;
                    }
                    RepositionFakePlayerRanking();
                    var entry = new RankingEntry();
                    entry.ranking = playerRank.Value;
                    entry.last_season_ranking = PlayerProfile.Instance.data.last_season_rank;
                    entry.pub = PlayerProfile.Instance.data.pub;
                    fakePlayerRanking.InitWithProfile(entry, true);
                    fakePlayerRanking.gameObject.SetActive(true);
                }
            }

        }
    }

    private IEnumerator<WaitForSeconds> RefreshLive()
    {
        while (this.isActiveAndEnabled)
        {
            // Waits first, so the first live query goes out three seconds after enabling; the loop
            // ends once the component is disabled.
            yield return new WaitForSeconds(3);
            var list = new PublicIdList();
            var items = pages.Where(p => !p.isVoid).SelectMany(p => { return p.items; });
            foreach (var item in items)
            {
                var slot = item.gameObject.GetComponent<RankingSlot>();
                if (slot && slot.publicProfile != null)
                {
                    list.ids.Add(slot.publicProfile.id);
                }
            }
            // No message is sent when nothing is loaded.
            if (list.ids.Count > 0)
            {
                ClientSession.instance.Send(Message.Build("SeasonRankingLive", list));
            }
        }
    }

    private void OnRefreshLive(ServiceMessages.Message m)
    {
        if (m.Type == "SeasonRankingLive")
        {
            var refresh = new RankingLiveList();
            refresh.ParseFromMessage(m);

            var items = pages.Where(p => !p.isVoid).SelectMany(p => { return p.items; });
            foreach(var liveItem in refresh.items)
            {
                // Matches by public id among loaded slots only; a slot whose profile was cleared
                // would have a null publicProfile here.
                var item = items.FirstOrDefault(p => { return p.GetComponent<RankingSlot>().publicProfile.id == liveItem.id; });
                if (item != null)
                {
                    item.GetComponent<RankingSlot>().SetWatchLive(liveItem.inBattle);
                }
            }

        }
    }

    void LateUpdate()
    {

        if (fakePlayerRanking != null)
        {
            // While the first page loads the overlay has no rows to follow, so it is hidden.
            if (!loadingFirstPage)
            {
                RepositionFakePlayerRanking();
            }
            else
            {
                fakePlayerRanking.gameObject.SetActive(false);
            }
        }
    }

    void RepositionFakePlayerRanking()
    {
        // A leaderboard of one row needs no pinned copy.
        if (top == 1 && bottom == 1)
        {
            fakePlayerRanking.gameObject.SetActive(false);
            return;
        }

        if (realPlayerRanking && realPlayerRanking.Visible)
        {
            fakePlayerRanking.transform.position = realPlayerRanking.gameObject.transform.position;
        }
        else
        {
            // Search for the closest visible element, and launch the profile from it
            var closestElem = this.VisibleRankSlot;
            if (closestElem)
            {
                fakePlayerRanking.transform.position = closestElem.gameObject.transform.position;
                // When the player's row is off screen the overlay sits one row-offset (100 units)
                // below or above the nearest visible row, on the side where the player's rank
                // lies.
                fakePlayerRanking.transform.position += new Vector3(0,
                    playerRank.Value >= closestElem.ranking ? -100 : 100, 0
                    );
            }
        }

        // If it is outside of the bounds, disable it
        var padding = scroll.panel.softBorderPadding ? -scroll.panel.clipSoftness : Vector2.zero;
        // The allowed area is shrunk by the soft clip border and widened downward by twice the
        // slot width, so the overlay stays shown a little past the lower edge.
        var bounds = new Vector3(padding.y + this.fakePlayerRanking.widget.width * -2, padding.y, 0);
        var panelCondition = scroll.panel.ConstrainTargetToBounds(fakePlayerRanking.transform, true, -bounds, bounds);

        // The return value of ConstrainTargetToBounds decides visibility, so the overlay hides
        // when it has left the clipped panel.
        fakePlayerRanking.gameObject.SetActive(panelCondition);
    }

    void CenterOnChild(RankingSlot slot, bool spring = true)
    {
        if (!slot) { return; }
        var animateSmoothly = grid.animateSmoothly;
        grid.animateSmoothly = false;
        grid.Reposition();
        grid.animateSmoothly = animateSmoothly;

        float hor, ver;
        scroll.GetDragAmount(out hor, out ver);

        // Only the vertical distance from the centre reference to the slot matters; the list
        // scrolls vertically.
        var diff = (centerReference.position - slot.transform.position).WithX(0);

        // rel is the share of scrollable length left in the direction of the move: 1 - ver towards
        // the end, -ver towards the start, so the shift never runs past either end.
        var rel = diff.y > 0 ? 1f - ver : -ver;
        // The size of the panel in its local coordinate system.
        Vector3 localSize = scroll.bounds.extents * 2f;
        // Relative position is how many percent of the visible panel are we currently breaking over the edge? (relative to value [0,1] that is the size of the panel)
        // Length of the shift will be that relative distance multiplied by the size of the panel
        var shift = localSize.y * rel * scroll.transform.lossyScale.y;
        // Take a look at the panel, who cares if it is being dragged, how big it is or whatever. It will tell if its breaking the boundaries in the Y coordinate
        // and modify the shift consequently, without overshooting
        if (diff.y > 0 && diff.y > shift)
        {
            diff.y = shift;
        }
        else if (diff.y < 0 && diff.y < shift)
        {
            diff.y = shift;
        }

        // Spring is more natural, instantaneous is brutal
        if (spring)
        {
            // The world offset is converted to the scroll view's local space because SpringPanel
            // targets a local position.
            var localDiff = scroll.transform.InverseTransformPoint(diff) - scroll.transform.InverseTransformPoint(Vector3.zero);
            var spr = NGUITools.AddMissingComponent<SpringPanel>(scroll.gameObject);
            spr.enabled = true;
            spr.target = scroll.transform.localPosition + localDiff;
        }
        else
        {
            scroll.MoveAbsolute(diff);
        }
    }

    // Receives notifications from a rank slot when it is hidden; so we can center it if the user sees it enough
    internal void OnHidden(long slot)
    {
        // While we are updating the first page (from 1 to -1) we do not use virtualized scrolling 
        if (loadingFirstPage) {
            return;
        }

        // Discard multiple calls for elements in between if the user scrolls super fast
        bool scrollingUp = lastHidden < 0 ? (VisibleRankSlot.ranking < slot) : lastHidden > slot;

        var topRankingLimit = top - nextPageSize;
        var bottomRankingLimit = bottom + nextPageSize;

        // When we know (or even though we don't completely know) the top / bottom of the ranking:
        bool topRanking = top <= 1;
        bool bottomRanking = nRanks != null && bottom >= this.nRanks.Value;
        // If we are scrolling up, and we are at the top of the leaderboard, do nothing
        // If we are scrolling down, and we are at the bottom of the leaderboard, do nothing
        if (!(scrollingUp && topRanking))
        {
            if (!(!scrollingUp && bottomRanking))
            {
                lastHidden = slot;
            }
        }


        // The events at the bottom of the window (positions 14, 15, ...) can arrive with Hidden events out of ranks. 
        // This condition ensures that we close the loop only after we've reached first rank and scrolled up
        // The hidden events of the slots at the top can only come the other way around
        if (scrollingUp)
        {
            bool loadNextPage = false;
            if (!topRanking)
            {
                // How far is this element from loaded top?
                if (slot - top <= nextPageThreshold)
                {

                    // Example: top 51 with nextPageSize 25 asks for 26..50; near the start it is
                    // clamped to begin at 1.
                    requestedFrom = System.Math.Max(topRankingLimit, 1);
                    requestedTo = top - 1;

                    // Reuses the void page if one exists, otherwise gives up the bottom page, so
                    // the pool of three stays fixed.
                    var bottomtPage = this.VoidPage ?? this.BottomPage;
                    if (bottomtPage != null)
                    {
                        bottomtPage.Drop();
                    }
                    CheckRealPlayerRankingLife();

                    // The new placeholders must sort above the loaded rows while the page above
                    // loads.
                    grid.onCustomSort = this.SortEntriesVoidUp;

                    top = requestedFrom;
                    // Bottom shrinks to the lowest page still loaded after the drop.
                    bottom = this.BottomPage.to;

                    loadNextPage = true;
                }
            }

            if (loadNextPage)
            {
                ClientSession.instance.Send("SeasonRanking", requestedFrom, requestedTo);
                ClientSession.instance.OnMessage += OnRankingPage;
                // Placeholders are created at once so the grid grows before the reply and the view
                // does not jump.
                this.VoidPage.Create(this, grid.gameObject, slotPrefab, requestedFrom, requestedTo);
                RepositionGrid();
            }



        }
        // The hidden events of the slots at the bottom can only come the other way around
        else
        {
            var allowNextPage = bottom - slot <= nextPageThreshold;

            bool loadNextPage = false;
            if (!bottomRanking)
            {
                if (allowNextPage)
                {
                    // How far is this element from loaded bottom?
                    requestedFrom = bottom + 1;
                    // Never asks past a known last rank.
                    requestedTo = nRanks == null ? bottomRankingLimit : System.Math.Min(bottomRankingLimit, nRanks.Value);

                    // Going down, the top page is the one given up when no void page is free.
                    var topPageRemove = this.VoidPage ?? this.TopPage;
                    if (topPageRemove != null)
                    {
                        topPageRemove.Drop();
                    }
                    CheckRealPlayerRankingLife();

                    CheckRealPlayerRankingLife();

                    // Placeholders must sort after the loaded rows for a page below.
                    grid.onCustomSort = this.SortEntriesVoidDown;

                    top = this.TopPage.from;
                    bottom = requestedTo;

                    loadNextPage = true;
                }
            }

            if (loadNextPage)
            {
                ClientSession.instance.Send("SeasonRanking", requestedFrom, requestedTo);
                ClientSession.instance.OnMessage += OnRankingPage;
                this.VoidPage.Create(this, grid.gameObject, slotPrefab, requestedFrom, requestedTo);
                RepositionGrid();
            }
        }
    }

    private void RepositionGrid()
    {

        var targetTransform = (Transform)null;
        var page = GetPage(lastHidden);
        var slot = page == null ? null : page.items.FirstOrDefault();
        targetTransform = slot == null ? null : slot.transform;

        bool aSmooth = grid.animateSmoothly;
        grid.animateSmoothly = false;

        var initialPos = targetTransform != null ? targetTransform.position : Vector3.zero;
        grid.Reposition();
        var finalPos = targetTransform != null ? targetTransform.position : Vector3.zero;
        scroll.MoveAbsolute(initialPos - finalPos);

        grid.animateSmoothly = aSmooth;
    }

    private class Page
    {
        internal long from;
        internal long to;
        internal List<RankingSlot> items;
        internal Page(long from, long to, List<RankingSlot> items)
        {
            this.from = from;
            this.to = to;
            this.items = items;
        }


        // Mark the page as hidden, and as disabling the elements; needed only for the "drop" effect
        internal void Drop(Transform unparentHolder = null)
        {
            from = -1;
            to = -1;
            foreach (var item in items)
            {
                item.Clear();
                item.gameObject.SetActive(false);
                item.name = "(Dropped)";
                // Moving slots out of the grid keeps them out of grid sorting; otherwise they stay
                // in place, inactive.
                if (unparentHolder)
                {
                    item.transform.parent = unparentHolder;
                }
            }
        }

        // Displays the prefabs corresponding to the void page
        // This can be the top selection or the bottom one, depending on whether the next events are NotHidden or not
        // Resizes (adds / removes prefabs) if needed, and mark them as loading those void complements.
        internal void Create(TopRanking mainController, GameObject parent, GameObject slotPrefab, long from, long to)
        {
            // Existing slots are reused first; a range of from..to needs to - from + 1 slots, and
            // any extra slot is destroyed, any missing one added.
            int count = 0;
            for (count = 0; count < items.Count && from + count <= to; count++)
            {
                var item = items[count];
                item.mainController = mainController;
                item.Clear();
                // The negative rank marks the slot as a placeholder for that rank until a reply
                // fills it in.
                item.ranking = -(from + count);
                item.transform.parent = parent.transform;
                item.transform.localScale = Vector3.one;
                item.name = slotPrefab.name + "(Loading:" + item.ranking + ")";
                item.gameObject.SetActive(false);
            }
            for (int r = items.Count - 1; r >= count; r--)
            {
                UnityEngine.Object.Destroy(items[r].gameObject);
                items.RemoveAt(r);
            }
            for (long r = from + count; r <= to; r++)
            {
                var rankobj = NGUITools.AddMissingComponent<RankingSlot>(NGUITools.AddChild(parent, slotPrefab));
                rankobj.transform.localScale = Vector3.one;
                rankobj.mainController = mainController;
                rankobj.ranking = -r;
                items.Add(rankobj);
                rankobj.name = slotPrefab.name + "(Loading-" + rankobj.ranking.ToString() + ")";
                rankobj.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// A page with either bound at zero or below holds no loaded range and is the one reused
        /// for the next request.
        /// </summary>
        public bool isVoid { get { return from <= 0 || to <= 0; } }
        internal void Destroy()
        {
            from = -1;
            to = -1;
            foreach (var item in items)
            {
                if (item != null)
                {
                    UnityEngine.Object.Destroy(item.gameObject);
                }
            }
            items.Clear();
        }
    }
}
