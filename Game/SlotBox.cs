/*
 * Shows one slot of the slot-box row and keeps it current. Init picks a status from the server
 * box: an id of -1 means an empty slot. With no countdown started, the slot is Locked if another
 * slot is counting down, and ReadyOpen otherwise. With a countdown started, it is ReadyCollect if
 * the box can be claimed now, and Opening if not. SetStatus shows the one status object that
 * matches. Each frame Update refreshes that status's labels, and a SLOT_BOXES_REFRESH broadcast
 * makes every enabled slot run Init again with its last box.
 */
using System;
using System.Collections;

using UnityEngine;

using Lanes;
using ServiceMessages;
using Model;
using SlotBoxes = Model.SlotBoxes;

public class SlotBox : MonoBehaviour {
    public UISprite box_sprite;
    public GameObject status_ready_collect;
    public GameObject status_opening;
    public GameObject status_ready_open;
    public GameObject status_locked;
    public GameObject status_empty;
    public UILabel countdown;
    public UILabel locked_time;
    public UILabel pay_to_open;
    public UILabel ready_open_time;
    public CollectableItem collectable_item;

    /// <summary>
    /// Last box given to Init; Refresh and RefreshSlot run Init again with it.
    /// </summary>
    private ServiceMessages.SlotBox box;
    private SlotBoxesController.Status current_status = SlotBoxesController.Status.Empty;

    void OnEnable() {
        Messenger.AddListener(MessengerEventsEnum.SLOT_BOXES_REFRESH, Refresh);
    }

    void OnDisable() {
        Messenger.RemoveListener(MessengerEventsEnum.SLOT_BOXES_REFRESH, Refresh);
    }

    private void Refresh() {
        if(box != null)
            Init(box);
    }

    public void Init(ServiceMessages.SlotBox box) {
        this.box = box;

        if(box.id == -1) {
            SetStatus(SlotBoxesController.Status.Empty);
            box_sprite.gameObject.SetActive(false);
        } else {
            // DateTime.MinValue counts as "countdown not started".
            if(box.countdown == DateTime.MinValue) {
                // See if there is any box with countdown started yet
                SetStatus(SlotBoxesController.Instance.AnyBoxCountingDown() ? SlotBoxesController.Status.Locked : SlotBoxesController.Status.ReadyOpen);
            } else {
                if(SlotBoxes.CanClaim(box, CurrentServerTime.Instance.now())) {
                    // Tween 73 plays for a box ready to collect and tween 74 for an opening box.
                    PlayTweens.ResetAndPlay(box_sprite.gameObject, 73);
                    SetStatus(SlotBoxesController.Status.ReadyCollect);
                } else {
                    PlayTweens.ResetAndPlay(box_sprite.gameObject, 74);
                    SetStatus(SlotBoxesController.Status.Opening);
                }
            }

            box_sprite.spriteName = SlotBoxes.GetBoxImage(box.id.ToString(), Content.Parser);
            box_sprite.gameObject.SetActive(true);
        }
    }

    private void SetStatus(SlotBoxesController.Status status) {
        current_status = status;

        status_empty.SetActive(current_status == SlotBoxesController.Status.Empty);
        status_locked.SetActive(current_status == SlotBoxesController.Status.Locked);
        status_opening.SetActive(current_status == SlotBoxesController.Status.Opening);
        status_ready_collect.SetActive(current_status == SlotBoxesController.Status.ReadyCollect);
        status_ready_open.SetActive(current_status == SlotBoxesController.Status.ReadyOpen);
    }

    void InitTimer(SlotBoxesController.Status status) {
        switch(status) {
            case SlotBoxesController.Status.Locked:
                // Locked and ReadyOpen both show the box type's lock duration, formatted to its
                // largest unit.
                locked_time.text = DateTimeTools.countDownHigherDigit(SlotBoxes.LockedTime(box.id.ToString(), Content.Parser));
                break;
            case SlotBoxesController.Status.ReadyOpen:
                ready_open_time.text = DateTimeTools.countDownHigherDigit(SlotBoxes.LockedTime(box.id.ToString(), Content.Parser));
                break;
            case SlotBoxesController.Status.Opening:
                // The remaining time and the cost to open now are recomputed every frame from
                // server time.
                TimeSpan diff = box.countdown - CurrentServerTime.Instance.now();

                if(diff >= TimeSpan.Zero) {
                    string countdownTime = DateTimeTools.countDownDHMS(diff);
                    countdown.text = countdownTime;
                    pay_to_open.text = SlotBoxes.CostToUnlock(box, Content.Parser, CurrentServerTime.Instance.now()).ToString();
                } else {
                    // When the countdown passes zero the slot becomes ReadyCollect, and the
                    // broadcast makes every slot run Init again, so Locked slots can also change.
                    SetStatus(SlotBoxesController.Status.ReadyCollect);
                    Messenger.Broadcast(MessengerEventsEnum.SLOT_BOXES_REFRESH);
                }

                break;
        }
    }

    void Update() {
        InitTimer( current_status );
    }

    /// <summary>
    /// Empty slots ignore clicks. A ready box is claimed and animated, then its slot runs Init
    /// again after the longest tween; any other status opens the popup with the status and box.
    /// </summary>
    public void OnSlotClick() {
        if(current_status == SlotBoxesController.Status.Empty)
            return;

        if(current_status == SlotBoxesController.Status.ReadyCollect) {
            SlotBoxesController.Instance.Claim(box.id);
            
            collectable_item.init(GetWorldPosition.Objects.Altar, CollectableItem.Type.None);
            collectable_item.gameObject.SetActive(true);
            
            float delay = PlayTweens.getLongestDuration(collectable_item.gameObject);
            
            StartCoroutine(RefreshSlot(delay));
        } else {
            Messenger<SlotBoxesController.Status, ServiceMessages.SlotBox>.Broadcast(MessengerEventsEnum.SLOT_BOXES_POPUP, current_status, box);
        }
    }

    IEnumerator RefreshSlot(float delay) {
        yield return new WaitForSeconds(delay);
        
        Init(box);
    }
}
