/*
 * Drives the team-editing panel from a pool of hero cards keyed by unit name. While enabled, it
 * listens for team-to-deck drags, snapshots the current army and fills the team and deck grids.
 * The first enable also resets scrolling and, at the end of that frame, scales the deck and team
 * to the canvas and repositions every grid. On disable, the team taken from the pooled cards is
 * validated, sent as an ArmyUpdate and applied locally, and slot differences from the snapshot are
 * tracked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Model;
using ServiceMessages;
using Lanes;

public partial class PanelEditTeam : MonoBehaviour {

	public UIWidget Container_Height;

	public UIGrid grid_invokers;
	public UIGrid grid_titans;
	public UIGrid grid_heroes;
	public UIGrid grid_team;
	public GameObject HeroCardPrefab;

	/// <summary>
	/// Every card ever created, matched by a GameObject name equal to the unit name; cards move
	/// between grids rather than being recreated.
	/// </summary>
	public List<GameObject> cardsPool = new List<GameObject>();

	public UITable table;
	public UIScrollView scroll;

	public GameObject teamSlots;

	private float scaleInDeck;
	private float scaleInTeam;
	private bool scaleAdaptationDone;
	private bool deckSiblingsIndexDone;
	private bool bInit = false;

	// Track changes
	private ServiceMessages.Army previousArmy;

	public static PanelEditTeam Instance { get; private set; }
	void Awake(){
		Instance = this;
		NGUITools.DestroyChildren( grid_invokers.transform );
		NGUITools.DestroyChildren( grid_titans.transform );
		NGUITools.DestroyChildren( grid_heroes.transform );
		NGUITools.DestroyChildren( grid_team.transform );
		scaleAdaptationDone = false;
		bInit = false;
	}
	//
	void OnEnable(){
		Messenger<int>.AddListener(MessengerEventsEnum.DRAG_TEAM_TO_DECK, scrollToGrid);

		// show / hide sponsored border
		AdsController.instance.isAdAvailable = Sponsored.isAvailable( PlayerProfile.Instance.data, Content.Parser );

		// Keep track of changes
		previousArmy = PlayerProfile.Instance.data.armies[PlayerProfile.Instance.data.currentArmy].Copy();

		// Only the first enable resets scrolling and schedules scaling; later enables just
		// repopulate from the pool.
		if( !bInit ){
			initialize();
		} else {
			populate();
		}
	}
	void OnDisable(){
		Messenger<int>.RemoveListener(MessengerEventsEnum.DRAG_TEAM_TO_DECK, scrollToGrid);
		updateArmy();

		// Tracking
		trackTeamChanges();
	}

	/// Tracking
	private void trackTeamChanges() {
		int teamChanges = 0;
		ServiceMessages.Army newArmy = PlayerProfile.Instance.data.armies[PlayerProfile.Instance.data.currentArmy];
		// Compared slot by slot, so swapping two heroes counts as 2 changes; the current army must
		// have at least as many heroes as the snapshot.
		for( int i = 0; i < previousArmy.heroes.Count; i++){
			if( previousArmy.heroes[i] != newArmy.heroes[i] ){
				teamChanges++;
			}
		}

		if (teamChanges > 0)
		{
			TrackingClient.trackEvent(
				"teamChange",
				Tracking.Params( "nbChanges", teamChanges ),
				true
			);
		}
	}
	
	private void initialize()
	{
		scroll.ResetPosition( false );
		populate();		
		// Waits until the end of the frame, after populate has placed the cards, before scaling
		// and repositioning them.
		StartCoroutine( repositionAll() );
		bInit = true;
	}

	private void populate()
	{
		PopulateTeam();
		PopulateDeck();
		setDeckSiblingsIndex();
	}

	private void PopulateTeam(){
		ServiceMessages.Army currentArmy = PlayerProfile.Instance.data.armies[ PlayerProfile.Instance.data.currentArmy ];
		foreach (string unitName in currentArmy.heroes)
		{
			// Fill Team
			GameObject heroCard = addCard( grid_team, unitName );
			heroCard.GetComponent<HeroCardManager>().initialize( unitName );
			heroCard.GetComponent<HeroCardManager>().isInTeam = true;
		}
	}

	private IEnumerator repositionAll()
	{
		yield return new WaitForEndOfFrame();
		// Scaling happens once per instance; Awake clears the flag.
		if( !scaleAdaptationDone ){
			adaptToCanvas();
		}
		grid_heroes.repositionNow = true;
		grid_invokers.repositionNow = true;
		grid_team.repositionNow = true;
		grid_titans.repositionNow = true;
		table.repositionNow = true;
		scroll.ResetPosition( false );
	}

	private GameObject addCard( UIGrid current_grid, string cardName ){
		GameObject newCard = null;
		// While the pool is smaller than the unit count, a new card is made for a name not yet in the
		// pool; after that every name must already be in the pool, or Find returns null.
		if( cardsPool.Count < PlayerProfile.Instance.data.units.Count && !cardsPool.Exists(u => u.name == cardName) ){
			newCard = NGUITools.AddChild( current_grid.gameObject, HeroCardPrefab );
			newCard.name = cardName;
			cardsPool.Add( newCard );
		} else { // otherwise reuse an object in the pool
			newCard = cardsPool.Find(u => u.name == cardName);
			newCard.transform.parent = current_grid.transform;
			newCard.GetComponent<HeroCardManager>().restoreSiblingIndex();
		}
		return newCard;
	}

	private void updateArmy(){

		// Team membership comes from each pooled card's isInTeam flag, not from the team grid, so
		// the names follow pool order.
		List<string> championsList = cardsPool.Where(u => u.GetComponent<HeroCardManager>().isInTeam == true ).Select( u => u.name ).ToList();
		ArmyUpdate update = new ArmyUpdate();

		update.index = PlayerProfile.Instance.data.currentArmy;
		// The heroes sent are whatever lastArmyValidation returns for this list, not the raw list.
		update.heroes = Model.Army.lastArmyValidation( championsList, PlayerProfile.Instance.data, Content.Parser );

		Message message = ServiceMessages.Message.Create("ArmyUpdate");
		update.Serialize(message);
		ClientSession.instance.Send(message);
		Model.Army.OnArmyUpdate(message, PlayerProfile.Instance.data, Content.Parser);
	}

	/// inner struct for sorting
	internal struct UnitAndDesc {
		internal ServiceMessages.Unit unit;
		internal UnitData desc;
		internal UnitAndDesc(ServiceMessages.Unit unit, UnitData desc){
			this.unit = unit;
			this.desc = desc;
		}
	}

	/// scroll to one of the grids, depending on which lane the player is dragging
	void scrollToGrid(int tier){
		// Skips scrolling while any draggable deck card of this tier is already on screen.
		if( !ShouldScroll(tier)){
			return;
		}

		string lineTitle = string.Empty;
		// Tiers 0, 1 and 2 select a line header by its object name; other tiers leave the name
		// empty.
		switch(tier){
		case 0: lineTitle = "Line Totems"; break;
		case 1: lineTitle = "Line Heroes"; break;
		case 2: lineTitle = "Line Titans"; break;
		default: break;
		}
		Transform grid = TransformDeepChildExtension.FindDeepChild(transform, lineTitle);

		Vector3 modPos = scroll.transform.InverseTransformPoint(grid.transform.position);
		// Clears leftover SpringPosition components before a new one may be added.
		OnSpringFinished();
		SpringPanel sp = scroll.gameObject.GetComponent<SpringPanel>();
		// No new spring starts while an enabled SpringPanel is already moving the view.
		if (sp == null || !sp.enabled)
		{
			SpringPosition springPos = scroll.gameObject.AddComponent<SpringPosition>();
			// Negating the header's local x scrolls horizontally to bring it into view, while y
			// stays at the current position.
			springPos.target.x = -modPos.x;
			springPos.target.y = scroll.gameObject.transform.localPosition.y;
			// The spring removes itself on arrival.
			springPos.onFinished += OnSpringFinished;
		}
	}

	void OnSpringFinished()
	{
		SpringPosition[] springPositions = scroll.gameObject.GetComponents<SpringPosition>();
		for (int i = 0; i < springPositions.Count(); i++){
			Destroy(springPositions[i]);
		}
	}

	/// should the ui scroll to position where the dragging item is located	
	private bool ShouldScroll(int tier)
	{
		int screenWidth = UICamera.currentCamera.pixelWidth;
	    foreach (GameObject current in cardsPool)
		{
			HeroCardManager heroCard = current.GetComponent<HeroCardManager>();
			if (heroCard.isInTeam)
	        {
	            continue;
	        }
	        
	        if (heroCard.getTier() != tier)
	        {
	            continue;
	        }

	        if (!heroCard.isDraggable())
	        {
	            continue;
	        }
	        
	        Vector3 worldPoint = current.gameObject.transform.position;
	        Vector3 screenPoint = UICamera.currentCamera.WorldToScreenPoint(worldPoint);
			
			// Check if item is off screen.
	        if (screenPoint.x >= 0 && screenPoint.x <= screenWidth)
	        {
	            return false;
	        }
        }
		// Also true when no card matches the tier.
		return true;
	}

	/// make sure table and team decks scale adapts to canvas
	private void adaptToCanvas(){
		int canvasHeight = Container_Height.height;
		// For a 1080-high container, scaleInDeck is 1080/720 = 1.5 and scaleInTeam is 1080 × 0.7 /
		// 720 = 1.05.
		int referenceHeight = 720;

		// scale deck
		scaleInDeck = (float)canvasHeight / (float)referenceHeight;
		table.transform.localScale = new Vector3(scaleInDeck, scaleInDeck, 1);

		// scale team
		scaleInTeam = ( (float)(canvasHeight*0.7) ) / referenceHeight;
		teamSlots.transform.localScale = new Vector3(scaleInTeam, scaleInTeam, 1);

		// Pooled cards receive the same factors through their drag-drop component.
		setNewScales();

		scaleAdaptationDone = true;
	}

	// set new scales
	private void setNewScales(){
		foreach(GameObject u in cardsPool){
			u.GetComponent<HeroCardDragDrop>().scaleInDeck = scaleInDeck;
			u.GetComponent<HeroCardDragDrop>().scaleInTeam = scaleInTeam;
		}
	}

}
