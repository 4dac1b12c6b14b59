/*
 * Decides each frame whether a press on a hero card is a drag or a scroll, judging by how far the
 * touch has moved, and on release swaps the card with a valid card it was dropped on. Update
 * commits to a drag by calling notifyDragStart and then OnDragStart, and it runs the release path
 * through OnDragDropRelease, which restores the parent and calls cardDropped. The flags
 * startDragging, startScrolling, touched and bonDragStart carry the decision across frames. The
 * HeroCardManager on the same object supplies team membership, tier, draggability, tooltip and
 * selection.
 */
using System;
using ServiceMessages;
using UnityEngine;

public class HeroCardDragDrop : UIDragDropItem
{        
    /// <summary>
    /// Lower bound of the drag scale in Update, and the starting scale for a card that is in the
    /// team.
    /// </summary>
    public float scaleInTeam;
    /// <summary>
    /// Upper bound of the drag scale, and the starting scale for a deck card; the upper clamp runs
    /// last, so it wins if the two bounds are inverted.
    /// </summary>
    public float scaleInDeck;
    /// <summary>
    /// Set when a press moves sideways before a drag is chosen; while set, a deck card cannot start
    /// dragging for the rest of that press.
    /// </summary>
    private bool startScrolling;
    private bool startDragging;
    /// <summary>
    /// Set by OnDragStart once a drag has really begun; it gates scaling and the release handling,
    /// and OnDragDropRelease clears it.
    /// </summary>
    private bool bonDragStart;
    /// <summary>
    /// True once a drag, scroll or tooltip decision was made this press; the release branch does
    /// nothing without it.
    /// </summary>
    private bool touched;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnEnable()
    {        
        // Clears the per-press decision so a card re-enabled mid-press does not resume an old drag
        // or scroll.
        startScrolling = false;
        startDragging = false;
        base.OnEnable();
    }

    protected override void OnDisable()
    {        
        base.OnDisable();
    }
    
    public override void Update()
    {                
        if (mPressed)
        {
            // A team card starts dragging after moving more than 15 units on either axis; a deck
            // card needs more than 35 units of upward movement and no scroll already chosen.
            // Example: a deck card reaching delta (30, 10) becomes a scroll, so a later (30, 40)
            // never starts a drag.
            if ((gameObject.GetComponent<HeroCardManager>().isInTeam && (Mathf.Abs(mTouch.totalDelta.y) > 15f || Mathf.Abs(mTouch.totalDelta.x) > 15f ))
                ||
            (!gameObject.GetComponent<HeroCardManager>().isInTeam && mTouch.totalDelta.y > 35f && !startScrolling))                
            {
                if (!startDragging)
                {
                    touched = true;
                    gameObject.GetComponent<HeroCardManager>().isSelected = true;
                    // A card that cannot be dragged shows its tooltip and returns; startDragging
                    // stays false, so this repeats each frame while pressed.
                    if(!gameObject.GetComponent<HeroCardManager>().isDraggable())
                    {
                        gameObject.GetComponent<HeroCardManager>().showTooltip(true);
                        return;
                    }

                    startScrolling = false;
                    startDragging = true;
                    gameObject.GetComponent<HeroCardManager>().startDragging(true);
                    // Listeners get the tier and direction before the drag itself starts.
                    notifyDragStart(gameObject);
                    OnDragStart();
                }
            }
            else if(Mathf.Abs(mTouch.totalDelta.x) > 25f && !startDragging)
            {
                startScrolling = true;
                startDragging = false;
                touched = true;
            }
            
            if(startDragging)
            {
                // Sends the pointer position on every frame of an active drag.
                Messenger<Vector2>.Broadcast(MessengerEventsEnum.CARD_DRAGGING_POS, mTouch.pos);                
            }            
        }
        else 
        {
            if (!touched)
                return;    
            
            touched = false;
            if(startDragging)
            {
                gameObject.GetComponent<HeroCardManager>().startDragging(false);
                Messenger.Broadcast(MessengerEventsEnum.RESET_ALL_TWEENS);
                // The drop handling is passed the stored parent object as its surface, and runs
                // only if OnDragStart actually began the drag.
                if(bonDragStart)
                {
                    OnDragDropRelease(this.mParent.gameObject);
                }                
            }
            startDragging = false;
            startScrolling = false;
            gameObject.GetComponent<HeroCardManager>().showTooltip(false);
            gameObject.GetComponent<HeroCardManager>().isSelected = false;
        }

        if(startDragging && bonDragStart)
        {            
            float scale = gameObject.GetComponent<HeroCardManager>().isInTeam ? 
                                scaleInTeam : scaleInDeck;
            // Shrinks by 0.002 per unit of upward movement from the card's starting scale.
            // Example: scaleInDeck 1 and scaleInTeam 0.6 with delta y 100 give 0.8; delta y 300
            // gives 0.4, which is clamped up to 0.6.
            float progressScale = scale - mTouch.totalDelta.y * 0.002f;
            if (progressScale <= scaleInTeam)
                progressScale = scaleInTeam;
            if (progressScale > scaleInDeck)
                progressScale = scaleInDeck;
            gameObject.transform.localScale = new Vector3(progressScale, progressScale, 1);
        }                
    }       

	protected override void OnDragStart()
	{        
        // Returns unless Update has committed to a drag, so a call that comes before the
        // thresholds are passed does nothing.
        if (!startDragging)
            return;

        if (!bonDragStart)
        {
            // Done only at the first start of a drag, so the spring will later return the card to
            // the x it had when lifted.
            setSpringPosition();            
        }
        bonDragStart = true;
        StartDragging();
	}
    protected override void OnDragDropStart()
    {
        // Lifts the card out of its layout: hides it from hit tests, remembers its parent and
        // layout containers, moves it under the drag root, flattens z and stops any tween or
        // spring that would fight the pointer.
        if (!draggedItems.Contains(this)) draggedItems.Add(this);

        if (mDragScrollView != null) mDragScrollView.enabled = false;

        // Disable the collider so that it doesn't hit itself
        if (mButton != null)
        {
            mButton.isEnabled = false;
        }
        else if (mCollider != null)
        {
            mCollider.enabled = false;
        }
        else if (mCollider2D != null)
        {
            mCollider2D.enabled = false;
        }

        // Kept so OnDragDropRelease can put the card back under the same parent.
        mParent = mTrans.parent;
        mRoot = NGUITools.FindInParents<UIRoot>(mParent);
        mGrid = NGUITools.FindInParents<UIGrid>(mParent);
        mTable = NGUITools.FindInParents<UITable>(mParent);
        if (UIDragDropRoot.root != null) mTrans.parent = UIDragDropRoot.root;

        Vector3 pos = mTrans.localPosition;
        pos.z = 0f;
        mTrans.localPosition = pos;

        TweenPosition tweenPosition = GetComponent<TweenPosition>();
        if (tweenPosition != null) tweenPosition.enabled = false;

        SpringPosition springPosition = GetComponent<SpringPosition>();
        if (springPosition != null) springPosition.enabled = false;

        NGUITools.MarkParentAsChanged(gameObject);
    }

    protected override void OnDragDropMove(Vector2 delta)
	{
		base.OnDragDropMove(delta);
    }        
	/// <summary>
	/// The order matters: the card becomes hittable again, the swap and spring-back run, then the
	/// card returns under its parent, and the layout and tweens are refreshed last.
	/// </summary>
	protected override void OnDragDropRelease(GameObject surface)
	{
        // Re-enable the collider
        if (mButton != null)
        {
            mButton.isEnabled = true;
        }
        else if (mCollider != null)
        {
            mCollider.enabled = true;
        }
        else if (mCollider2D != null)
        {
            mCollider2D.enabled = true;
        }

        cardDropped(surface);

        // Restore the original parent
        mTrans.parent = mParent;
        mParent = mTrans.parent;
        mGrid = NGUITools.FindInParents<UIGrid>(mParent);
        mTable = NGUITools.FindInParents<UITable>(mParent);

    	if (mDragScrollView != null) StartCoroutine(EnableDragScrollView());
                
        NGUITools.MarkParentAsChanged(gameObject);             
        OnDragDropEnd();
        // Clearing this stops the scaling and keeps Update from running this release again for the
        // same drag.
        bonDragStart = false;        
        Messenger.Broadcast(MessengerEventsEnum.RESET_ALL_TWEENS);
	}
    private void cardDropped(GameObject destine)
    {        
        // A null surface returns before returnToDeck, so the spring is not re-enabled on this
        // path.
        if (destine == null)
            return;
        HeroCardDragDrop card_script = destine.GetComponent<HeroCardDragDrop>();
        
        // A swap needs another card that is draggable, has the same tier and sits on the other
        // side. Example: a tier 2 team card on a tier 2 deck card swaps; deck on deck does not.
        if (card_script != null && 
            destine.GetComponent<HeroCardManager>().isDraggable() &&
            areSameCategory(this.gameObject, destine) && 
            betweenDeckAndTeam(this.gameObject, destine))
        {         
            swapCards(this.gameObject, destine);            
        }          
        // Runs whether or not a swap happened, so the dragged object always springs back.
        returnToDeck();
    }

    /// <summary>
    /// Both objects stay where they are; names, deck sibling indices and hero contents are
    /// exchanged, with each value read into a local before either side is overwritten.
    /// </summary>
    private void swapCards(GameObject origin, GameObject destine)
    {        
        string originHero = origin.name;
        string destineHero = destine.name;
        destine.name = originHero;
        origin.name = destineHero;

        int originSibling = origin.GetComponent<HeroCardManager>().DeckSiblingIndex;
        int destineSibling = destine.GetComponent<HeroCardManager>().DeckSiblingIndex;

        origin.GetComponent<HeroCardManager>().DeckSiblingIndex = destineSibling;
        destine.GetComponent<HeroCardManager>().DeckSiblingIndex = originSibling;

        destine.GetComponent<HeroCardManager>().initialize(originHero);
        origin.GetComponent<HeroCardManager>().initialize(destineHero);

        Messenger.Broadcast(MessengerEventsEnum.HERO_CARDS_SWAP);
    }

    private bool areSameCategory(GameObject origin, GameObject destine)
    {        
        return origin.GetComponent<HeroCardManager>().getTier() ==
            destine.GetComponent<HeroCardManager>().getTier();
    }

    private bool betweenDeckAndTeam(GameObject origin, GameObject destine)
    {        
        return origin.GetComponent<HeroCardManager>().isInTeam !=
            destine.GetComponent<HeroCardManager>().isInTeam;
    }

    private void setSpringPosition()
    {        
        // Only x is set; the target's y is left as it was.
        gameObject.GetComponent<SpringPosition>().target.x = gameObject.transform.localPosition.x;
    }
    private void returnToDeck()
    {
        gameObject.GetComponent<SpringPosition>().enabled = true;
    }

    private void notifyDragStart(GameObject origin)
    {
        // The tier goes out as the payload, and the event is chosen by the side the drag starts
        // from.
        int tier = origin.GetComponent<HeroCardManager>().getTier();
        if(origin.GetComponent<HeroCardManager>().isInTeam)
        {
            Messenger<int>.Broadcast(MessengerEventsEnum.DRAG_TEAM_TO_DECK, tier);
        }            
        else
        {
            Messenger<int>.Broadcast(MessengerEventsEnum.DRAG_DECK_TO_TEAM, tier);
        }        
    }    
}
