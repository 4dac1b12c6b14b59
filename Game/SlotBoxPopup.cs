/*
 * Shows the popup for a single slot box, filled in whenever a SLOT_BOXES_POPUP message arrives
 * while it is enabled. Init stores the box and its status, fills the reward info, spawns a 3D
 * model and picks which status panel to show. Update refreshes countdowns and gem prices every
 * frame, and it claims an opening box once its timer runs out. The public actions call
 * SlotBoxesController to start opening or to pay gems. After a successful claim or payment,
 * CollectingBox keeps the popup open through waitToClose until the collect animation finishes,
 * then broadcasts refreshes and closes it.
 */
using System;
using System.Collections;
using Common;
using ServiceMessages;
using UnityEngine;
using GameObject = UnityEngine.GameObject;

public class SlotBoxPopup : MonoBehaviour
{
    public GameObject   container;
    public UILabel      box_name;
    public GameObject   UI_box3D_prefab;
    public BoxContentDescription box_content;
    public GameObject container_box_3d;
    public UILabel label_box_name;

    [Header("When box is locked")]
    public GameObject   status_locked;
    public UILabel      locked_timer;

    [Header("When box is opening")]
    public GameObject   status_opening;
    public UILabel      opening_countdown;
    public UILabel      pay_to_open_opening;
    public UIButton     button_pay_to_open;

    [Header("When box is locked by you can pay")]
    public GameObject   status_locked_but_pay;
    public UILabel      pay_to_open_locked;
    public UIButton     button_locked_but_pay;

    /// <summary>
    /// The box and status last passed to Init; Update and every action read them.
    /// </summary>
    private ServiceMessages.SlotBox box;
    private SlotBoxesController.Status status;
    private GameObject  box3D;
    /// <summary>
    /// While true, ClosePopup is ignored, so the collect animation can finish before the popup
    /// hides.
    /// </summary>
    private bool        waitToClose = false;

    private void OnEnable()
    {
        // The listener exists only while enabled, so popup messages sent while this object is
        // disabled are not received.
        Messenger<SlotBoxesController.Status, ServiceMessages.SlotBox>.AddListener(
            MessengerEventsEnum.SLOT_BOXES_POPUP, Init);
    }

    private void OnDisable()
    {
        Messenger<SlotBoxesController.Status, ServiceMessages.SlotBox>.RemoveListener(
            MessengerEventsEnum.SLOT_BOXES_POPUP, Init);
    }

    private void Init(SlotBoxesController.Status status, ServiceMessages.SlotBox box)
    {
        // Stored before InitReward because PrepareBox reads the box a frame later.
        this.status = status;
        this.box = box;

        InitReward(box);
        InitAction(status);
    }

    private void InitReward(ServiceMessages.SlotBox box)
    {
        // Maps the slot box id to a content box name, which then keys both the contents and the
        // localized title.
        string box_id = Model.SlotBoxes.GetBoxName(Lanes.Content.Parser, box.id);
        box_content.Init(box_id);  
        label_box_name.text = InGame.Utils.LocUtils.Localize(Lanes.Content.Parser.boxes[box_id].box_name);

        StartCoroutine(PrepareBox());
    }

    private IEnumerator PrepareBox()
    {
        // A new model instance is made on each Init; ClosePopup destroys it.
        box3D = NGUITools.AddChild(container_box_3d, UI_box3D_prefab);
        box3D.SetActive(true);
        
        // Show is called only after the frame in which the instance was added has ended.
        yield return new WaitForEndOfFrame();

        string image = Model.SlotBoxes.GetBoxImage(box.id.ToString(), Lanes.Content.Parser);
        // Adds the component if it is missing, then shows the box image with the "_ui" suffix.
        NGUITools.AddMissingComponent<ShopItem3D>(box3D).Show(image + "_ui", string.Empty);
    }

    private void InitAction(SlotBoxesController.Status status)
    {
        container.SetActive(true);
        // Resets the collecting state that CollectingBox left behind, and the two lines below
        // re-enable both pay buttons.
        waitToClose = false;

        ButtonState(button_locked_but_pay, UIButtonColor.State.Normal);
        ButtonState(button_pay_to_open, UIButtonColor.State.Normal);
        // Locked and ReadyOpen show the paid panel when another box is counting down and the
        // free-start panel otherwise; Opening shows the countdown panel; ReadyCollect and Empty
        // show none of the three.
        bool lockedNotEmpty = status == SlotBoxesController.Status.Locked || 
            status == SlotBoxesController.Status.ReadyOpen;
        status_locked_but_pay.SetActive(lockedNotEmpty && 
            SlotBoxesController.Instance.UnlockingAnotherBox());
        status_locked.SetActive(lockedNotEmpty && 
            !SlotBoxesController.Instance.UnlockingAnotherBox());
        status_opening.SetActive(status == SlotBoxesController.Status.Opening);
    }

    private void Update()
    {
        if (status == SlotBoxesController.Status.Opening)
        {
            // update opening countdown
            TimeSpan counter = box.countdown - CurrentServerTime.Instance.now();
            // While time remains, the label and the skip price are refreshed; once it runs out,
            // the box is claimed.
            if (counter >= TimeSpan.Zero)
            {
                string countdown = DateTimeTools.countDownDHMS(counter);
                opening_countdown.text = countdown;
                pay_to_open_opening.text = Model.SlotBoxes.CostToUnlock(box, 
                    Lanes.Content.Parser, CurrentServerTime.Instance.now()).ToString();
            }
            else
            {
                SlotBoxesController.Instance.Claim(box.id);
                // CollectingBox sets the status to Empty, so the claim above runs once.
                CollectingBox();
            }
        }

        if (status == SlotBoxesController.Status.Locked || 
            status == SlotBoxesController.Status.ReadyOpen)
        {
            // update new box countdown
            double counter = Model.SlotBoxes.LockedTime(box.id.ToString(), Lanes.Content.Parser);                
            // Follows the same choice as InitAction: a free timer when no other box is unlocking,
            // otherwise the gem price to skip.
            if (!SlotBoxesController.Instance.UnlockingAnotherBox())
            {
                locked_timer.text = DateTimeTools.countDownHigherDigit(counter);
            }
            else
            {
                pay_to_open_locked.text = Model.SlotBoxes.CostToUnlock(
                    Lanes.Content.Parser, counter).ToString();
            }
        }
    }

    public void StartOpening()
    {
        SlotBoxesController.Instance.StartOpeningBox(box.id);
        ClosePopup();

        // Broadcast after the controller has started the countdown, so listeners see the updated
        // boxes.
        Messenger.Broadcast(MessengerEventsEnum.SLOT_BOXES_REFRESH);
        trackStartOpening();
    }

    public void PayToOpenLockedBox()
    {
        // Time, cost and box info are taken before paying, so the tracking gets the price as it
        // was before the unlock.
        double time = Model.SlotBoxes.LockedTime(box.id.ToString(), Lanes.Content.Parser);                
        int cost = Model.SlotBoxes.CostToUnlock(Lanes.Content.Parser, time);
        Lanes.Box boxInfo = getBoxData();

        if (SlotBoxesController.Instance.PayToOpenLockedBox(box.id))
        {
            trackOpenLockedBox(boxInfo.id, time, cost);
            CollectingBox();
        }
    }

    public void PayToInstantOpening()
    {
        DateTime currentTime = CurrentServerTime.Instance.now();
        // Remaining time before the payment, reported as the time skipped.
        TimeSpan time = box.countdown - currentTime;
        int cost = Model.SlotBoxes.CostToUnlock(box, Lanes.Content.Parser, currentTime);
        Lanes.Box boxInfo = getBoxData();

        if (SlotBoxesController.Instance.PayToInstantOpening(box))
        {
            trackOpenBoxSpeedUp(boxInfo.id, time, cost);
            CollectingBox();
        }
    }

    private void CollectingBox()
    {
        // Both pay buttons are disabled so a second payment cannot start during the animation.
        ButtonState(button_pay_to_open, UIButtonColor.State.Disabled);
        ButtonState(button_locked_but_pay, UIButtonColor.State.Disabled);

        waitToClose = true;
        // Moving to Empty stops Update from showing countdowns or claiming again.
        status = SlotBoxesController.Status.Empty;

        if (box3D != null)
        {
            var script = box3D.GetComponent<ShopItem3D>();
            if (script)
            {
                script.Collect();
                StartCoroutine(Collected());
            }
        }
        else
        {
            // With no model, there is nothing to wait for, so the popup closes at once.
            BoxCollected();
        }
    }

    private IEnumerator Collected()
    {
        // Polls once per frame until the model reports its collect animation is done.
        while (!box3D.GetComponent<ShopItem3D>().isReady)
        {
            yield return null;
        }
        BoxCollected();
    }

    private void BoxCollected()
    {
        // Cleared first, because ClosePopup below does nothing while it is set.
        waitToClose = false;

        Messenger.Broadcast(MessengerEventsEnum.SLOT_BOXES_REFRESH);
        Messenger.Broadcast(MessengerEventsEnum.GATCHA_BOX_COLLECTED);
        ClosePopup();
    }

    public void ClosePopup()
    {
        if (waitToClose) return;

        container.SetActive(false);
        // Destroying the model here means the next Init starts from an empty container.
        if (box3D) Destroy(box3D);
    }

    private void ButtonState(UIButton button, UIButtonColor.State state)
    {
        // Only Normal leaves the button clickable; the visual state is set either way.
        button.isEnabled = state == UIButtonColor.State.Normal;
        button.state = state;
    }

    private Lanes.Box getBoxData()
    {
        string boxId = box.id.ToString();
        // Returns null when the slot box id has no entry in the boxes cycle.
        if (Lanes.Content.BoxesCycle.ContainsKey(boxId))
        {
            return Lanes.Content.Boxes[Lanes.Content.BoxesCycle[boxId].box_name];
        }
        else
        {
            return null;
        }
    }

    private void trackStartOpening()
    {
        // TRACKING: StartOpening
        var data = PlayerProfile.Instance.data;
        Lanes.Box boxData = getBoxData();
        if (boxData != null)
        {
            // The same start event is sent twice, once with string values and once with raw
            // values.
            TrackingClient.trackCustomEvent("start_opening", Tracking.Parameters(
                "box_type"  , boxData.id,
                "timer"     , Model.SlotBoxes.LockedTime(box.id.ToString(), Lanes.Content.Parser).ToString(),
                "slots_used", Model.SlotBoxes.NumUsedSlots(data.slot_boxes).ToString()),
                null);
            TrackingClient.trackEvent("startOpening", Tracking.Params(
                "boxType"   , boxData.id,
                "timer"     , Model.SlotBoxes.LockedTime(box.id.ToString(), Lanes.Content.Parser),
                "slotsUsed" , Model.SlotBoxes.NumUsedSlots(data.slot_boxes)),
                true);
        }
    }

    private void trackOpenBoxSpeedUp(string boxId, TimeSpan time, int cost)
    {
        TrackingClient.trackSkipTimer(time, "speedup_slotbox", boxId, cost);
        TrackingClient.trackSpendCurrency("gems", cost, "speedup_slotbox", boxId);
        // The skipped time is converted to whole seconds; Convert.ToInt32 rounds, so 90.6 seconds
        // becomes 91.
        TrackingClient.trackTransaction(boxId, "speedup_slotbox", "PURCHASE", 
            Tracking.ProductFromTime(Convert.ToInt32(time.TotalSeconds)), Tracking.ProductFromGems(cost));
    }

    private void trackOpenLockedBox(string boxId, double time, int cost)
    {
        TrackingClient.trackSpendCurrency("gems", cost, "open_slotbox", boxId);
        TrackingClient.trackTransaction(boxId, "open_slotbox", "PURCHASE", 
            Tracking.ProductFromTime(Convert.ToInt32(time)), Tracking.ProductFromGems(cost));
    }
}
