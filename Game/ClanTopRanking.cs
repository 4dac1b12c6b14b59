/*
 * Shows a clan leaderboard as a scrolling NGUI grid filled one page at a time from the server.
 * When enabled, it sends "ClanRank" for the player's clan, and the reply sets a first
 * "ClanRankList" window either from rank 1 or centred on the clan's rank. Three Page objects hold
 * the slot GameObjects. The one page marked void (from/to not above zero) is the pool that gets
 * filled by the next reply. When slots report being hidden through OnHidden, a page near the far
 * edge is dropped and refilled with the ranks ahead, and RepositionGrid keeps the view steady
 * while this happens. A copy of the clan's own slot is overlaid and repositioned every LateUpdate.
 */
using UnityEngine;
using ServiceMessages;
using System.Collections.Generic;
using System.Linq;
using InGame.Utils;
using Lanes;

public class ClanTopRanking : MonoBehaviour
{
	public GameObject slotPrefab, panelProfile;
	[Tooltip("Activated before entries are available")]
	public GameObject loading;
	[Tooltip("Activated when entries are available")]
	public GameObject loaded;
	[Tooltip("Activated when nobody is in the rank (for instance, right at the beginning of the season)")]
	public GameObject noEntries;
	[Tooltip("Activated when there are entries, but the player is not among them")]
	public GameObject notRanked;
	public bool showSlotsLoadingOnEnable = true;
	public PageInit defaultPageInit = PageInit.TopRanks;
	public UIScrollView scroll;
	public GameObject overlayedProfileParent;
	public UIGrid grid;
	public int newPageCenteredHalfSize = 25;
	public int nextPageThreshold = 15;
	public int nextPageSize = 25;
	public int dontCenterFirstNRanks;
	public bool useOverlayPlayerProfile = true;
	public int overlayProfileAdjustDepth = 100;
	public Transform centerReference;
	
	/// <summary>
	/// top and bottom are the lowest and highest ranks loaded or predicted, with -1 meaning none;
	/// lastHidden is the last slot ranking reported hidden and serves to detect scroll direction.
	/// </summary>
	private bool centerOnPlayer;
	private long top = -1;
	private long bottom = -1;
	private long lastHidden = -1;
	private long requestedFrom;
	private long requestedTo;
	
	/// <summary>
	/// Total number of ranks. It stays null until a reply returns fewer entries than requested, or
	/// an empty one.
	/// </summary>
	private long? nRanks;
	private long? playerRank;
	/// <summary>
	/// fakePlayerRanking is the overlay copy under overlayedProfileParent; realPlayerRanking is the
	/// clan's own slot inside the grid, if it is loaded.
	/// </summary>
	private ClanRankingSlot fakePlayerRanking;
	private ClanRankingSlot realPlayerRanking;

	private bool initFakePlayerProfile;
	
	/// <summary>
	/// Three pages rotate: the void one is filled, and when it is needed again the page at the
	/// opposite edge is dropped to become void.
	/// </summary>
	private Page[] pages = new Page[3];

	/// <summary>
	/// The first visible slot found, scanning the pages in array order.
	/// </summary>
	private ClanRankingSlot VisibleRankSlot { get { return pages.SelectMany(p => p.items.Where(i => i.Visible)).FirstOrDefault();} }
	/// <summary>
	/// A negative ranking, such as lastHidden's -1, finds no page.
	/// </summary>
	private Page GetPage (long ranking) { return ranking < 0 ? null : pages.FirstOrDefault(p => p.from <= ranking && p.to >= ranking); }
	private Page VoidPage { get { return pages.Where(p => p.isVoid).FirstOrDefault(); } }
	private Page TopPage { get { return pages.Where(p => !p.isVoid).FirstInOrder(p => p.from); } }
	private Page BottomPage { get { return pages.Where(p => !p.isVoid).LastInOrder(p => p.from); } }

	/// <summary>True when loading the first page, false afterwards</summary>
	private bool loadingFirstPage = true;
	/// <summary>
	/// Says where to scroll after the next reply arrives. It is reset to None once applied, so only
	/// the first page of a request moves the scroll.
	/// </summary>
	private PageInit currentPageInit = PageInit.TopRanks;

	public enum PlayerRankVariation { DisableButton, GoToPlayerRanks };
	public PlayerRankVariation playerRankVariation = PlayerRankVariation.GoToPlayerRanks;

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

	[System.NonSerialized]
	public RankEvolutionSettings rankEvolution = new RankEvolutionSettings();

	public enum PageInit
	{
		None,
		TopRanks,
		PlayerRanks,
	}

	class Page
	{
		internal long from, to;
		internal List<ClanRankingSlot> items;
		
		internal Page (long from, long to, List<ClanRankingSlot> items)
		{	this.from = from;
			this.to = to;
			this.items = items;
		}
		
		/// <summary>
		/// Marks the page void so VoidPage can pick it, and keeps the slots hidden for reuse
		/// instead of destroying them.
		/// </summary>
		internal void Drop (Transform unparentHolder = null)
		{	from = -1;
			to = -1;
			foreach (var i in items)
			{	i.Clear();
				i.gameObject.SetActive(false);
				i.name = "(Dropped)";
				if (unparentHolder) i.transform.parent = unparentHolder;
			}
		}

		/// <summary>
		/// Resizes the pool to to-from+1 slots: existing ones are reused first, the surplus is
		/// destroyed, and the rest is made from the prefab. For example, from 26 to 50 with 51
		/// items reuses 25 and destroys 26. Each slot gets ranking -(rank) to mark it as a
		/// placeholder until it is filled.
		/// </summary>
		internal void Create (ClanTopRanking mainController, GameObject parent, GameObject slotPrefab, long from, long to)
		{
			// Reuse existing slots
			int i = 0;
			for (i = 0; i < items.Count && from + i <= to; i++)
			{
				var c = items[i];
				
				c.mainController = mainController;
				c.Clear();
				c.ranking = -(from + i);
				c.transform.parent = parent.transform;
				c.transform.localScale = Vector3.one; // Fixes the item's size mismatch when they are requested from the server
				c.name = slotPrefab.name + "(Loading:" + c.ranking + ")";
				c.gameObject.SetActive(false);
			}
			
			for (int j = items.Count-1; j >= i; j--)
			{	Object.Destroy(items[j].gameObject);
				items.RemoveAt(j);
			}
			
			for (long j = from + i; j <= to; j++)
			{	var item = NGUITools.AddMissingComponent<ClanRankingSlot>(NGUITools.AddChild(parent, slotPrefab));
				item.transform.localScale = Vector3.one; // Fixes the item's size mismatch when they are requested from the server
				item.mainController = mainController;
				item.ranking = -j;
				items.Add(item);
				item.name = slotPrefab.name + "(Loading-" + item.ranking + ")";
				item.gameObject.SetActive(false);
			}
		}

		public bool isVoid { get { return from <= 0 || to <= 0; } }

		/// <summary>
		/// Unlike Drop, this destroys the slot GameObjects and empties the list.
		/// </summary>
		internal void Destroy ()
		{	from = -1;
			to = -1;
			foreach (var i in items) if (i != null) Object.Destroy(i.gameObject);
			items.Clear();
		}
	}

	/// <summary>
	/// Clears any grid children placed in the scene; centring falls back to this object's
	/// transform.
	/// </summary>
	public void Awake (){
		NGUITools.DestroyChildren(grid.transform);
		if (centerReference == null)
			centerReference = transform;
	}

	/// <summary>
	/// Resets all paging state for a fresh listing. Without a clan, no "ClanRank" is sent here, so
	/// no page request follows from OnPlayerRanking.
	/// </summary>
	public void OnEnable ()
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
		grid.sorting = UIGrid.Sorting.Custom;
		grid.onCustomSort = SortEntriesVoidDown;
		
		// New Clan ranking
		if (ClanManager.Instance.clan != null){
			ClientSession.instance.Send("ClanRank", ClanManager.Instance.clan.info.id);
			ClientSession.instance.OnMessage += OnPlayerRanking;
		}
		
		// Each page is sized to nextPageSize, then dropped and parented to this object, so all
		// three start out void.
		for (int i = 0; i < pages.Length; i++)
		{	var page = pages[i] = new Page(-1, -1, new List<ClanRankingSlot>());
			page.Create(this, grid.gameObject, slotPrefab, 1, nextPageSize);
			page.Drop(transform);
		}
		
		// Pre-builds 2*newPageCenteredHalfSize+1 hidden placeholder slots (51 with the defaults)
		// in the grid.
		if (showSlotsLoadingOnEnable)
			VoidPage.Create(this, grid.gameObject, slotPrefab, 1, newPageCenteredHalfSize * 2 + 1);

		grid.Reposition();
		scroll.SetDragAmount(0, 0, true);
		
		if (loading) loading.SetActive(true);
		if (noEntries) noEntries.SetActive(false);
		if (notRanked) notRanked.SetActive(false);
		scroll.enabled = false;
	}

	public void OnDisable ()
	{
		top = -1;
		bottom = -1;
		lastHidden = -1;
		centerOnPlayer = false;
		
		foreach (var p in pages)
			p.Destroy();
		
		if (fakePlayerRanking)
			Destroy(fakePlayerRanking.gameObject);

		ClientSession.instance.OnMessage -= OnPlayerRanking;
		ClientSession.instance.OnMessage -= OnRankingPage;
	}

	/// <summary>
	/// Filled slots (ranking &gt;= 0) go after placeholders and ascend by rank. Placeholders
	/// compare reversed, so -3 sorts before -5 and they also read in rank order above the loaded
	/// entries.
	/// </summary>
	int SortEntriesVoidUp(Transform a, Transform b)
	{	
		var p1 = a.GetComponent<ClanRankingSlot>().ranking;
		var p2 = b.GetComponent<ClanRankingSlot>().ranking;
		
		return
			p1 >= 0 ? p2 >= 0 ? p1.CompareTo(p2) : 1 :
			p2 >= 0 ? -1 : p2.CompareTo(p1);
	}

	/// <summary>
	/// Mirror of SortEntriesVoidUp: filled slots come first and placeholders go below them, in rank
	/// order.
	/// </summary>
	int SortEntriesVoidDown(Transform a, Transform b)
	{	
		var p1 = a.GetComponent<ClanRankingSlot>().ranking;
		var p2 = b.GetComponent<ClanRankingSlot>().ranking;
		
		return
			p1 >= 0 ? p2 >= 0 ? p1.CompareTo(p2) : -1 :
			p2 >= 0 ? 1 : p2.CompareTo(p1);
	}
	
	/// <summary>
	/// Runs once, since it unsubscribes itself. A rank of zero or below is treated as unranked, and
	/// the overlay slot is built only for a ranked clan on the next page reply.
	/// </summary>
	void OnPlayerRanking (Message m)
	{	if (m.Type == "ClanRank")
		{	ClientSession.instance.OnMessage -= OnPlayerRanking;
			playerRank = m.GetLong(0);			

			if (playerRank.Value <= 0) playerRank = null;
			
			SetNewPageRequest(defaultPageInit);
			
			initFakePlayerProfile = playerRank.HasValue && useOverlayPlayerProfile;
		}
	}

	public void GoToTopRanks ()
	{
		// Jumps within the grid if rank 1 is already loaded; otherwise it reloads from the top.
		var slot = grid.transform.Children().Select(t => t.GetComponent<ClanRankingSlot>()).FirstOrDefault(s => s.ranking == 1);

		if (slot)
			CenterOnChild(slot);
		else{
			WipeRanking();
			SetNewPageRequest(PageInit.TopRanks);
		}
	}
	
	public void GoToPlayerRanks ()
	{
		// Ranks within the first dontCenterFirstNRanks just go to the top.
		if (playerRank == null || playerRank <= dontCenterFirstNRanks)
			GoToTopRanks();		// If at the top already there is no point on centering
		
		else if (realPlayerRanking) {
			var slot = grid.transform.Children().Select(t => t.GetComponent<ClanRankingSlot>()).FirstOrDefault(s => s.ranking == playerRank);
			if (slot)
				CenterOnChild(slot);
			else{
				WipeRanking();
				SetNewPageRequest(PageInit.PlayerRanks);
			}
		} else {
			WipeRanking();
			SetNewPageRequest(PageInit.PlayerRanks);
		}
	}
	
	/// <summary>
	/// Empties every page back to void and shows the loading state; loadingFirstPage hides the
	/// overlay until a reply arrives.
	/// </summary>
	private void WipeRanking ()
	{
		top = -1;
		bottom = -1;
		foreach (var p in pages)
		{	p.Drop(null);
			CheckRealPlayerRankingLife();
		}
		
		// Show loading
		var animFlag = grid.animateSmoothly;
		// Repositions without animation so the emptied grid snaps into place immediately.
		grid.animateSmoothly = false;
		grid.Reposition();
		grid.animateSmoothly = animFlag;

		if (loading) loading.SetActive(true);
		if (noEntries) noEntries.SetActive(false);
		if (notRanked) notRanked.SetActive(false);
		scroll.enabled = false;
		
		lastHidden = -1;
		loadingFirstPage = true;
	}
	
	/// <summary>
	/// Forgets the real slot once its ranking is negative, i.e. it has become a placeholder.
	/// </summary>
	void CheckRealPlayerRankingLife ()
	{
		if (realPlayerRanking && realPlayerRanking.ranking < 0)
			realPlayerRanking = null;
	}

	/// <summary>
	/// Centres the window on the clan's rank, clamped at rank 1. Rank 100 with a half-size of 25
	/// requests 75..125. Rank 10 gives -15, which is clamped to 1..max(25,35) = 1..35.
	/// </summary>
	void SetNewPageRequest (PageInit pageInit)
	{	
		currentPageInit = pageInit;
		
		switch (pageInit)
		{	case PageInit.PlayerRanks:
				if (playerRank.HasValue)
				{	requestedFrom = playerRank.Value - newPageCenteredHalfSize;
					requestedTo = playerRank.Value + newPageCenteredHalfSize;
					
					if (requestedFrom <= 0)
					{	requestedFrom = 1;
						requestedTo = System.Math.Max(nextPageSize, requestedTo);
					}
					
					centerOnPlayer = true;
				}
				else
				{	SetNewPageRequest(PageInit.TopRanks);	// retry, but top ranks instead
					return;
				}
				break;
			default:
			case PageInit.TopRanks:
				requestedFrom = 1;
				requestedTo = nextPageSize;
				break;
		}
		
		ClientSession.instance.Send("ClanRankList", requestedFrom, requestedTo);
		// Removing before adding keeps a single subscription of the handler.
		ClientSession.instance.OnMessage -= OnRankingPage;
		ClientSession.instance.OnMessage += OnRankingPage;
	}
	
	/// <summary>
	/// Fills the void page with the reply and then applies any pending scroll start, centring and
	/// overlay creation.
	/// </summary>
	void OnRankingPage (Message m)
	{	
		if (m.Type == "ClanRankList")
		{
			if (loading)
				loading.SetActive(false);
			if (loaded)
				loaded.SetActive (true);
			loadingFirstPage = false;
			scroll.enabled = true;
			
			ClientSession.instance.OnMessage -= OnRankingPage;
			var rankingList = new ClanRankingList();			

			rankingList.ParseFromMessage(m);
			
			string clanId = ClanManager.Instance.clan == null ? null : ClanManager.Instance.clan.info.id;
			var voidPage = VoidPage;
			
			// With no void page, the reply is discarded.
			if (voidPage == null)
				return;
			
			// New data received
			if (rankingList.entries.Count == 0)
			{	voidPage.Drop(null);
				CheckRealPlayerRankingLife();
				
				if (top == -1 && bottom == -1 && noEntries)
					noEntries.SetActive(true);
				
				else if (top != 1)
				{	nRanks = bottom;
					if (nRanks != null && nRanks < dontCenterFirstNRanks)
						scroll.enabled = false;
				}
			}
			else
			{	
				if (noEntries)
					noEntries.SetActive(false);
				if (notRanked)
					notRanked.SetActive(playerRank == null);
				
				var first = rankingList.entries.First().ranking;
				var last = rankingList.entries.Last().ranking;
				
				// A short reply marks the end of the list: requesting 26..50 and getting up to 37
				// sets nRanks to 37.
				if (last < requestedTo)
				{	nRanks = last;
					if (nRanks != null && nRanks < dontCenterFirstNRanks)	// Insufficient size for scrolling beyond or before dontCenterFirstNRanks
						scroll.enabled = false;
				}
				
				voidPage.from = first;
				voidPage.to = last;

				if (first < top || top == -1)
					top = first;
				if (last > bottom || bottom == -1)
					bottom = last;

				int count = rankingList.entries.Count;
				// Resizes the void page to exactly first..last, so items[i] pairs with entries[i].
				voidPage.Create(this, grid.gameObject, slotPrefab, first, last);
				
				for (int i = 0; i < count; i++)
				{	
					var e = rankingList.entries[i];
					// The clan's own entry is matched by id, and its server rank overrides
					// playerRank.
					bool player = clanId != null && e.clan.id == clanId;
					var c = voidPage.items[i];
					
					if (player)
					{	realPlayerRanking = c;
						playerRank = e.ranking;
					}
					
					c.gameObject.SetActive(true);
					c.InitWithProfile(e, player);
					c.name = slotPrefab.name + e.ranking;
					c.transform.localScale = Vector3.one; // Fixes the item's size mismatch when they are requested from the server
				}
				
				RepositionGrid();

				// Drag amount 0 shows the start of the content; 0.5 is used when the clan's own
				// ranks were requested.
				switch (currentPageInit)
				{
					case PageInit.TopRanks: 
						currentPageInit = PageInit.None;
						scroll.SetDragAmount(0,0,true);
						break;
					case PageInit.PlayerRanks:
						currentPageInit = PageInit.None;
						scroll.SetDragAmount(0.5f,0.5f,true);
						break;
				}
				
				if (centerOnPlayer && realPlayerRanking)
				{	
					centerOnPlayer = false;
					CenterOnChild (realPlayerRanking);
				}
				
				if (initFakePlayerProfile && playerRank != null)
				{
					initFakePlayerProfile = false;
					
					if (fakePlayerRanking)
						GameObject.Destroy(fakePlayerRanking.gameObject);
					
					fakePlayerRanking = NGUITools.AddMissingComponent<ClanRankingSlot>(NGUITools.AddChild(overlayedProfileParent, slotPrefab));
					fakePlayerRanking.mainController = this;
					
					switch (playerRankVariation)
					{
						case PlayerRankVariation.DisableButton:
							// With DisableButton, the overlay loses its colliders and so receives
							// no clicks.
							foreach (var c in fakePlayerRanking.transform.GetComponentsInChildren<Collider>())
								Destroy(c);
							break;
						case PlayerRankVariation.GoToPlayerRanks:
							break;
					}
					
					fakePlayerRanking.gameObject.name = "Overlayed Player Slot";
					// Raises every widget and panel depth so the overlay draws above the list.
					foreach (var w in fakePlayerRanking.GetComponentsInChildren<UIWidget>(true))
						w.depth += overlayProfileAdjustDepth;
					foreach (var p in fakePlayerRanking.GetComponentsInChildren<UIPanel>(true))
						p.depth += overlayProfileAdjustDepth;
					
					RepositionFakePlayerRanking();
					
					// The overlay entry is built from local clan and profile data rather than from
					// the reply.
					var rec = new ClanRankingEntry();
					rec.ranking = playerRank.Value;
					rec.last_season_ranking = PlayerProfile.Instance.data.last_season_rank;
					rec.clan = ClanManager.Instance.clan.info;
					
					fakePlayerRanking.InitWithProfile(rec, true);
					fakePlayerRanking.gameObject.SetActive(true);
				}
			}
		}
	}
	
	/// <summary>
	/// Runs after scrolling each frame so the overlay follows the list; it is hidden while the
	/// first page loads.
	/// </summary>
	void LateUpdate ()
	{
		if (fakePlayerRanking != null)
		{
			if (!loadingFirstPage)
				RepositionFakePlayerRanking();
			else
				fakePlayerRanking.gameObject.SetActive(false);
		}
	}
	
	void RepositionFakePlayerRanking ()
	{	
		// When the loaded range is only rank 1, no overlay is shown.
		if (top == 1 && bottom == 1)
			fakePlayerRanking.gameObject.SetActive(false);
		else
		{
			// Position it on the actual player's profile
			if (realPlayerRanking && realPlayerRanking.Visible)
				fakePlayerRanking.transform.position = realPlayerRanking.gameObject.transform.position;
			
			// Position it on the visible slot
			else
			{
				var visibleSlot = VisibleRankSlot;
				if (visibleSlot)
				{	fakePlayerRanking.transform.position = visibleSlot.gameObject.transform.position;
					// If the clan's own slot is not visible, the overlay is placed 100 units below
					// the first visible slot when the clan ranks at or after it, otherwise 100
					// units above it.
					fakePlayerRanking.transform.position += new Vector3(0, playerRank.Value >= visibleSlot.ranking ? -100 : 100);
				}
			}
			
			var offset = scroll.panel.softBorderPadding ? -scroll.panel.clipSoftness : Vector2.zero;
			var clipBorderTolerance = new Vector3(offset.y + fakePlayerRanking.widget.width * -2, offset.y, 0);
			// The overlay stays active only when ConstrainTargetToBounds returns true; the
			// tolerance widens the bounds horizontally by twice the widget width, with the clip
			// softness added when soft border padding is on.
			bool constrained = scroll.panel.ConstrainTargetToBounds(fakePlayerRanking.transform, true, -clipBorderTolerance, clipBorderTolerance);
			fakePlayerRanking.gameObject.SetActive(constrained);
		}
	}
	
	/// <summary>
	/// Moves the scroll vertically so the slot lines up with centerReference, limited to the
	/// remaining scroll range. With dragY 0.8, extents 500 and scale 1, upward movement is capped
	/// at 1000*0.2 = 200.
	/// </summary>
	void CenterOnChild (ClanRankingSlot slot, bool spring = true)
	{	
		// Reposition to get the right coordinates
		var animFlag = grid.animateSmoothly;
		grid.animateSmoothly = false;
		grid.Reposition();
		grid.animateSmoothly = animFlag;
		
		// At a dragAmount of -x, there is an amount y missing to show the entire bounds of a panel
		float dragX, dragY;
		scroll.GetDragAmount(out dragX, out dragY);
		
		// Scroll to child
		var distance = centerReference.position - slot.transform.position;
		distance = distance.WithX(0);	// No horizontal movement
		
		// Stop clamping the current drag amount if it wants to go beyond what we want to restrict
		var dir = distance.y > 0 ? (1 - dragY) : -dragY;
		var clampedDistance = scroll.bounds.extents.y * 2 * dir * scroll.transform.lossyScale.y;
		
		if (distance.y > 0 && distance.y > clampedDistance)
			distance.y = clampedDistance;
		else if (distance.y < 0 && distance.y < clampedDistance)
			distance.y = clampedDistance;

		if (spring)
		{	var localPos = scroll.transform.InverseTransformPoint(distance) - scroll.transform.InverseTransformPoint(Vector3.zero);
			var sp = NGUITools.AddMissingComponent<SpringPanel>(scroll.gameObject);
			sp.enabled = true;
			sp.target = scroll.transform.localPosition + localPos;
		}
		else
			scroll.MoveAbsolute(distance);
	}
	
	/// <summary>
	/// Called by slots as they are hidden. It decides the scroll direction, and when a hidden slot
	/// is within nextPageThreshold of the loaded edge it recycles a page for the next ranks.
	/// Nothing is done while the first page loads.
	/// </summary>
	internal void OnHidden (long slot)
	{	
		if (loadingFirstPage)
			return;
		
		// On the first hide, direction is judged against the first visible slot; afterwards, a
		// smaller ranking than the last hidden one means the list is moving up.
		var movingUp = lastHidden < 0 ? VisibleRankSlot.ranking < slot : lastHidden > slot;
		var top = this.top - nextPageSize;
		var bottom = this.bottom + nextPageSize;
		
		bool top1 = this.top <= 1;
		bool bottomMax = nRanks != null && this.bottom >= nRanks;
		
		// lastHidden is not updated when moving up with rank 1 loaded, or moving down past the
		// known end.
		if ((movingUp && top1) || (!movingUp && bottomMax))
		{	// Do nothing
		}
		else if (movingUp || !bottomMax)
			lastHidden = slot;
		
		bool sendRequest = false;
		
		if (movingUp)
		{	if (!top1 && slot - this.top <= nextPageThreshold)
			{	
				requestedFrom = System.Math.Max(top, 1);
				requestedTo = this.top - 1;
				
				// Select slot detector
				var page = VoidPage ?? BottomPage;
				if (page != null)
					page.Drop(null);
				CheckRealPlayerRankingLife();
				
				// New placeholders sort above the loaded entries, where the upcoming ranks belong.
				grid.onCustomSort = SortEntriesVoidUp;

				// Predict new values
				this.top = requestedFrom;
				this.bottom = BottomPage.to;
				
				sendRequest = true;
			}
		}
		else
		{	if (!bottomMax && this.bottom - slot <= nextPageThreshold)
			{	
				requestedFrom = this.bottom + 1;
				requestedTo = nRanks == null ? bottom : System.Math.Min(bottom, nRanks.Value);

				// Select slot detector
				var page = VoidPage ?? TopPage;
				if (page != null)
					page.Drop(null);
				CheckRealPlayerRankingLife();
				CheckRealPlayerRankingLife();

				// New placeholders sort below the loaded entries.
				grid.onCustomSort = SortEntriesVoidDown;

				// Predict new values
				this.top = TopPage.from;
				this.bottom = requestedTo;
				
				sendRequest = true;
			}
		}
		
		if (sendRequest)
		{	ClientSession.instance.Send("ClanRankList", requestedFrom, requestedTo);
			ClientSession.instance.OnMessage -= OnRankingPage;
			ClientSession.instance.OnMessage += OnRankingPage;
			
			// Placeholders are created at once so the grid already has room for the ranks on the
			// way.
			VoidPage.Create(this, grid.gameObject, slotPrefab, requestedFrom, requestedTo);

			RepositionGrid();
		}
	}
	
	/// <summary>
	/// Takes the first slot of the page holding lastHidden as an anchor. The grid is repositioned
	/// without animation, and the scroll is shifted by however far the anchor moved, so visible
	/// entries stay in place when rows are added above.
	/// </summary>
	void RepositionGrid ()
	{	
		// Save the old position of a predicted entry and reposition the grid so as the other
		// items won't move
		Transform reference = null;
		
		var ps = GetPage(lastHidden);
		var p = ps == null ? null : ps.items.FirstOrDefault();
		reference = p == null ? null : p.transform;
		
		var animFlag = grid.animateSmoothly;
		grid.animateSmoothly = false;
		var oldPos = reference == null ? Vector3.zero : reference.position;
		grid.Reposition();
		var newPos = reference == null ? Vector3.zero : reference.position;
		scroll.MoveAbsolute(oldPos - newPos);
		grid.animateSmoothly = animFlag;
	}
}
