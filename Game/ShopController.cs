/*
 * Builds and runs the shop screen: a grid of box buttons plus the starter pack and bundle panels.
 * OnEnable rebuilds the box grid from shop content and any gem subscription, and starts a
 * coroutine that fills the bundle panels once IAP is ready. PROFILE_LOADED and SHOP_BUNDLE_REFRESH
 * refresh the bundles again later. Each frame, once server time is known, Update advances the
 * free-box, limited-offer and guaranteed-box countdowns on the tracked buttons. Expired offers are
 * queued during that loop and purged after it. The navigation methods hide the popups and center
 * the tab scroll view on a section.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lanes;
using Model;
using ServiceMessages;
using UnityEngine;

public class ShopController : MonoBehaviour
{
    public UIGrid grid_items;
    public GameObject shop_button_prefab;
    public GameObject gems_subscription_prefab;
    public GameObject panelAltar;
    public ShopItemCtrl shopItemCtrl;
    public ShopBundleConfirmation bundleConfirmation;
    public UIScrollView ScrollTabs;
    public Transform gridGems;
    public Transform panelBundle;
    public Transform panelStarterPack;
    public GameObject containerStarterPack;
    public GameObject containerBundles;
    public Transform[] shopSlots;

    public UIGrid main_grid;

    /// <summary>
    /// Box buttons that Update ticks each frame; gem subscription buttons are never added, because
    /// Update reads a ShopButtonCtrl from every entry.
    /// </summary>
    private List<GameObject> visibleItems;
    private UICenterOnChild centerOnChild;
    private Vector3 originalBundlePosition;
    private bool isInitialized;
    private bool isEnabled;
    /// <summary>
    /// Set once the guaranteed box countdown runs out and a change was requested, and cleared by
    /// profileLoaded, so the request is broadcast once rather than every frame.
    /// </summary>
    private bool waitNewProfileData;

    private void Awake()
    {
        // Records that the PROFILE_LOADED listener is added below, so OnDestroy removes it only in
        // that case.
        isInitialized = true;
        shopItemCtrl.gameObject.SetActive(false);
        bundleConfirmation.gameObject.SetActive(false);

        // Align back the bundle buttons in case the animation of the shop was interrupted 
        // and they are actually not in their original position.
        originalBundlePosition = panelBundle.parent.localPosition;

        Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, profileLoaded);
    }

    private void OnDestroy()
    {
        if (isInitialized)
        {
            Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, profileLoaded);
        }
    }

    void OnEnable()
    {
        InitializeBoxes();
        StartCoroutine(InitBundles());
        // Lets OnDisable undo the subscription only after OnEnable ran.
        isEnabled = true;
        Messenger.AddListener(MessengerEventsEnum.SHOP_BUNDLE_REFRESH, RefreshBundles);
    }

    private void OnDisable()
    {
        if (isEnabled)
        {
            StopCoroutine(InitBundles());
            isEnabled = false;
            Messenger.RemoveListener(MessengerEventsEnum.SHOP_BUNDLE_REFRESH, RefreshBundles);
        }
    }

    private void InitializeBoxes()
    {
        shopItemCtrl.gameObject.SetActive(false);
        // Old buttons are destroyed and both lists replaced, so each enable rebuilds the grid from
        // current content.
        grid_items.transform.DestroyChildren();
        itemsToPurge = new List<GameObject>();
        visibleItems = new List<GameObject>();


        Dictionary<string, ShopItem> items = GemsSubscribe.AddGemsSubscription(
            PlayerProfile.Instance.data, Content.Parser, Content.Shop, CurrentServerTime.Instance.now());

        foreach (var kvp in items)
        {
            if (kvp.Value.isActive)
            {
                // Limited Offer?
                if (kvp.Value.type == ShopItem.Type.temporal_offer && (!this.isStillAvailable(kvp.Value.start_date, kvp.Value.end_date, kvp.Value.timer)))
                {
                    // Offers that have already expired or have not yet started get no button at
                    // all.
                    continue;
                }

                GameObject newButton;
                // shops Boxes
                if (kvp.Value.type == ShopItem.Type.gems_subscription)
                {
                    newButton = NGUITools.AddChild(grid_items.gameObject, gems_subscription_prefab);
                    newButton.GetComponent<GemsSubscriptionBox>().Init();
                    newButton.GetComponent<GemsSubscriptionBox>().ShowSparks(kvp.Value.sparks);
                }
                else
                {
                    newButton = NGUITools.AddChild(grid_items.gameObject, shop_button_prefab);
                    // Initialize runs before the new button's Start, which needs the id.
                    newButton.GetComponent<ShopButtonCtrl>().Initialize(kvp.Value.id, this.shopItemCtrl, this);
                    visibleItems.Add(newButton);
                }
            }
        }

        // Update the current grid
        grid_items.repositionNow = true;
    }

    private IEnumerator InitBundles()
    {
        // the sku prices are populated when initialized
        while (!IAPManager.instance.IsInitialized)
        {
            // Polls once per frame until IAP is initialized.
            yield return null;
        }

        RefreshBundles();

        main_grid.repositionNow = true;
    }

    /// <summary>
    /// Called from InitBundles, from the SHOP_BUNDLE_REFRESH message, and from profileLoaded while
    /// the shop is active.
    /// </summary>
    private void RefreshBundles()
    {
        PlayerProfileData p = PlayerProfile.Instance.data;
        // show starter pack if exists

        if (Shop.IsBundleActive(p.starter_pack, CurrentServerTime.Instance.now(), Content.Parser)
            && Shop.IsBundleAvailable(p.starter_pack))
        {
            panelStarterPack.gameObject.SetActive(true);
            panelStarterPack.GetComponent<ShopBundleButton>().Initialize(p.starter_pack, bundleConfirmation);
            main_grid.Reposition();
            panelBundle.parent.localPosition = originalBundlePosition;
        }
        else
        {
            panelStarterPack.gameObject.SetActive(false);
            // Hiding the parent as well removes the whole starter pack section from the main grid
            // before it repositions.
            panelStarterPack.parent.gameObject.SetActive(false);
            main_grid.Reposition();
        }

        // show bundle if exists
        if (Shop.IsBundleActive(p.current_bundle, CurrentServerTime.Instance.now(), Content.Parser))
        {
            panelBundle.gameObject.SetActive(true);
            panelBundle.GetComponent<ShopBundleButton>().Initialize(p.current_bundle, bundleConfirmation);
            main_grid.Reposition();
        }
        else
        {
            // ask for a new bundle
            ClientSession.instance.Send("ShopNextBundle");
            panelBundle.gameObject.SetActive(false);
            main_grid.Reposition();
        }

    }

    /// <summary>
    /// Returns whether a limited offer is live at server time: not before its start, not after a
    /// set end date, and not past start plus duration seconds. DateTime.MinValue as the end date
    /// and 0 as the duration mean unset. For example, start 10:00 with duration 3600 is live at
    /// 10:30 and expired at 11:01.
    /// </summary>
    private bool isStillAvailable(DateTime starting, DateTime ending, int duration)
    {
        DateTime now = CurrentServerTime.Instance.now();
        // Having both limits set only logs an error; both are still applied below.
        if (duration != 0 && ending != DateTime.MinValue)
        {
            Common.Logger.LogError("There is a shop Item Limited Offer with 2 incompatibles time values in the CONTENT -> duration: "
                               + duration + " and End_Date:" + ending);
        }

        if (ending != DateTime.MinValue && ending < now)
        {
            return false;
        }

        if (starting > now)
        {
            return false;
        }

        if (duration != 0)
        {
            TimeSpan durationInterval = new TimeSpan(0, 0, duration);
            if (starting + durationInterval < now)
            {
                return false;
            }
        }

        return true;
    }

    void Update()
    {
        // wait to get the current server time
        if (CurrentServerTime.Instance.now() != DateTime.MinValue && visibleItems.Count != 0)
        {
            foreach (GameObject item in visibleItems)
            {
                if (getBoxType(item) == ShopItem.Type.free)
                {
                    updateFreeBox(item);
                }

                if (getBoxType(item) == ShopItem.Type.temporal_offer)
                {
                    updateTemporalOffer(item);
                }

                if (getBoxType(item) == ShopItem.Type.guaranteed)
                {
                    updateGuaranteedBox(item);
                }
            }
        }

        // Runs after the loop because expired items are only queued while visibleItems is being
        // enumerated; removing them inside the foreach would break the enumeration.
        purgeOutdateItems();
    }

    private void updateTemporalOffer(GameObject item)
    {
        string _id = item.GetComponent<ShopButtonCtrl>().id;
        DateTime starting = Content.Shop[_id].start_date;
        DateTime ending = Content.Shop[_id].end_date;
        int duration = Content.Shop[_id].timer;
        DateTime now = CurrentServerTime.Instance.now();

        // Counts down to the end date while it lies ahead, and otherwise to start plus duration.
        // With no end date, a start of 10:00 and a duration of 7200, the timer shows one hour left
        // at 11:00.
        if (ending > now)
        {
            item.GetComponent<ShopButtonCtrl>().updateLimitedOffer(DateTimeTools.countDownDHMS(ending - now));
        }
        else
        {
            TimeSpan durationInterval = new TimeSpan(0, 0, duration);
            item.GetComponent<ShopButtonCtrl>().updateLimitedOffer(DateTimeTools.countDownDHMS(starting + durationInterval - now));
        }

        if (!this.isStillAvailable(starting, ending, duration))
        {
            // purgeGrid tells the purge pass at the end of Update that there is work to do.
            itemsToPurge.Add(item);
            purgeGrid = true;
        }
    }
    /// <summary>
    /// Filled during the Update loop and emptied by purgeOutdateItems in the same frame.
    /// </summary>
    private List<GameObject> itemsToPurge;
    private bool purgeGrid = false;

    private void purgeOutdateItems()
    {
        if (!purgeGrid)
        {
            return;
        }
        foreach (var item in itemsToPurge)
        {
            item.SetActive(false);
            // Also closes the shared item popup in case it is showing the expired offer.
            item.GetComponent<ShopButtonCtrl>().closeLimitedOfferPopup();
            visibleItems.Remove(item);
        }

        grid_items.repositionNow = true;
        purgeGrid = false;
        itemsToPurge.Clear();
    }

    private void updateFreeBox(GameObject item)
    {
        // Seconds left since the last free gacha. With timer 14400 and 14000 seconds elapsed this
        // is 400; at 14500 elapsed it is -100, the box turns ready and the countdown text stops
        // changing.
        double countDown = getBoxTimeSpan(item, CurrentServerTime.Instance.now(), PlayerProfile.Instance.data.last_free_gacha);
        if (countDown >= 0)
        {
            item.GetComponent<ShopButtonCtrl>().updateCountDown(DateTimeTools.countDownDHMS(countDown));
        }

        item.GetComponent<ShopButtonCtrl>().freeBoxReady(countDown < 0);
    }

    private void updateGuaranteedBox(GameObject item)
    {
        if (!waitNewProfileData)
        {
            // Counts from when the current guaranteed box started.
            double countDown = getBoxTimeSpan(item, CurrentServerTime.Instance.now(), PlayerProfile.Instance.data.guaranteed_box.started);
            if (countDown >= 0)
            {
                item.GetComponent<ShopButtonCtrl>().updateCountDown(DateTimeTools.countDownDHMS(countDown));
            }
            else
            {
                // Blocks further countdown updates until profileLoaded clears the flag after new
                // profile data arrives.
                waitNewProfileData = true;
                Messenger.Broadcast(MessengerEventsEnum.CHANGE_GUARANTEED_BOX);
            }
        }
    }

    /// <summary>
    /// Also clears the wait for a new guaranteed box, so its countdown resumes on the reloaded
    /// profile.
    /// </summary>
    private void profileLoaded()
    {
        waitNewProfileData = false;

        // Reset Bundles if needed
        if (gameObject.activeInHierarchy)
        {
            RefreshBundles();
        }
    }

    private Lanes.ShopItem.Type getBoxType(GameObject item)
    {
        string _id = item.GetComponent<ShopButtonCtrl>().id;
        return Content.Shop[_id].type;
    }

    private int getBoxTimer(GameObject item)
    {
        string _id = item.GetComponent<ShopButtonCtrl>().id;
        return Content.Shop[_id].timer;
    }

    /// <summary>
    /// Remaining seconds: the item's timer minus the seconds between startingTime and
    /// currentServerTime; a negative result means the timer has passed.
    /// </summary>
    private double getBoxTimeSpan(GameObject item, DateTime currentServerTime, DateTime startingTime)
    {
        int _timer = getBoxTimer(item);
        return _timer - (currentServerTime - startingTime).TotalSeconds;
    }

    public void resetPlayerProfileLastFreeGacha()
    {
        // Restarts the free box countdown locally from the full timer.
        PlayerProfile.Instance.data.last_free_gacha = CurrentServerTime.Instance.now();
    }

    public void OnButtonGoToAltar()
    {
        PanelHeaderManager.instance.SetCurrentPanel(panelAltar, this.gameObject);
    }

    public void OnButtonGoToShop()
    {
        shopItemCtrl.gameObject.SetActive(false);
        bundleConfirmation.gameObject.SetActive(false);
        CenterOnGrid(gridGems);        
    }

    public void OnButtonGoToStarterPack()
    {
        shopItemCtrl.gameObject.SetActive(false);
        bundleConfirmation.gameObject.SetActive(false);
        CenterOnGrid(panelStarterPack.parent);          
    }

    /// <summary>
    /// Finds the UICenterOnChild under the tabs scroll view on first use and caches it; if there is
    /// none, the call does nothing.
    /// </summary>
    private void CenterOnGrid(Transform child)
    {
        if (centerOnChild == null)
        {
            centerOnChild = ScrollTabs.GetComponentInChildren<UICenterOnChild>();
        }
        if (centerOnChild != null)
        {
            centerOnChild.CenterOn(child);
        }        
    }
}
