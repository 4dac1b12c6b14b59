/*
 * Keeps a single scene-persistent copy of the player's slot boxes and applies every slot-box
 * action to it, to the profile where needed, and as a message to the server. Start waits for the
 * session, the profile, the content and the slot data before the first Initialize; after that,
 * PROFILE_LOADED rebuilds the copy only when the user id changes. GAME_ON_FINISHED decides whether
 * a victory box is pending, and AddBox consumes it once. Payments check gems, apply the unlock to
 * the profile, free the local slot, notify the server and broadcast a gem update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common;
using InGame;
using Lanes;
using Model;
using ServiceMessages;
using UnityEngine;

public class SlotBoxesController : MonoBehaviour
{
    public bool isCampaign = false;

    public static SlotBoxesController Instance
    {
        get; private set;
    }

    /// <summary>
    /// Pending victory box flag, set by OnGameFinished and cleared by AddBox or Initialize.
    /// </summary>
    public bool add_box {
        get; set;
    }
    public bool Initialized {
        get; private set;
    }

    /// <summary>
    /// The popup and the box views use these values to choose what to show.
    /// </summary>
    public enum Status { ReadyCollect, Opening, Locked, Empty, ReadyOpen };

    private ServiceMessages.SlotBoxes slot_boxes;
    /// <summary>
    /// The user the local copy belongs to, so a profile load for another user triggers a rebuild.
    /// </summary>
    private string userId;

    private void Awake()
    {
        // A duplicate instance also registers here, and its OnDestroy removes the listeners when
        // its deferred destruction runs.
        Messenger.AddListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinished);
        Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, OnProfileLoaded);

        if (Instance == null) 
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        } 
        else
        {
            Destroy(gameObject);
        }
    }

    void OnDestroy()
    {
        Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinished);
        Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, OnProfileLoaded);
    }

    private IEnumerator Start()
    {
        // Each condition is rechecked once per frame until all of them hold.
        while (!ClientSession.IsConnected || !PlayerProfile.IsLoaded ||
               !Content.Downloaded)
        {
            yield return null;
        }
        while (PlayerProfile.Instance.data.slot_boxes == null)
        {
            yield return null;
        }

        // just initialize if not already done
        if (slot_boxes == null)
        {
            userId = PlayerProfile.Instance.UserId;
            Initialize();
        }
    }

    private void OnProfileLoaded()
    {
        // userId is empty until Start initializes, so the first Initialize always comes from
        // Start; later it reruns only when a different user loads.
        if (!(string.IsNullOrEmpty(userId)) && (userId != PlayerProfile.Instance.UserId))
        {
            userId = PlayerProfile.Instance.UserId;
            Initialize();
        }
    }

    /// <summary>
    /// Works on a copy, so local changes do not touch the profile data until the server confirms
    /// them; only a started countdown is set on the profile too (StartOpeningBox).
    /// </summary>
    private void Initialize()
    {
        slot_boxes = PlayerProfile.Instance.data.slot_boxes.Copy();
        // A pending victory box is dropped when the copy is rebuilt, so it does not carry over to
        // another user.
        add_box = false;

        Initialized = true;
    }

    private void OnGameFinished()
    {
        try
        {
            // A box is pending only when a slot is free, the mode gives boxes and the player's
            // team won.
            add_box = AnyBoxFree() && 
                EGameModeUtils.GivesBoxes(GameManager.NextGameMode) &&
                GameManager.Instance.GameResult.winner == GameManager.Instance.GetPlayerTeam();
            isCampaign = GameManager.NextGameMode == EGameMode.Campaign;
            Debug.Log("OnGameFinished --> Added VictoryBox: " + add_box + " anyfree() = " + AnyBoxFree());
        }
        catch (Exception e)
        {
            // An exception is logged and swallowed, leaving add_box and isCampaign unchanged.
            Debug.LogError(e);
        }
    }

    public ServiceMessages.SlotBox AddBox()
    {
        if (!add_box) return null;

        // Cleared before adding, so each pending victory box is handed out at most once; null
        // means none was pending.
        add_box = false;
        return Model.SlotBoxes.AddNewBox(slot_boxes, Lanes.Content.Parser);
    }

    public bool AnyBoxCountingDown()
    {
        return Model.SlotBoxes.AnyBoxCountingDown(
            slot_boxes, CurrentServerTime.Instance.now());
    }

    public bool AnyBoxFree()
    {
        return Model.SlotBoxes.AnyBoxFree(slot_boxes);
    }

    public int BoxFreeSlot()
    {
        return Model.SlotBoxes.GetBoxFreeSlot(slot_boxes);
    }

    public List<ServiceMessages.SlotBox> GetLocalSlotBoxes()
    {
        return slot_boxes.boxes;
    }

    public void StartOpeningBox(int box_id)
    {
        DateTime now = CurrentServerTime.Instance.now();
        // Both the local copy and the profile get the same start time, so their countdowns agree.
        Model.SlotBoxes.StartCountingDown(
            slot_boxes, Content.Parser, now, box_id);
        Model.SlotBoxes.StartCountingDown(
            PlayerProfile.Instance.data.slot_boxes, Content.Parser, now, box_id);
        ClientSession.instance.Send("SlotBoxStartingCountingDown", box_id);
        // Schedules the local notification to fire after the box's locked time.
        NotificationClient.ScheduleNotification(
            NotificationClient.NotificationID.VictoryBox, 
            TimeSpan.FromSeconds(Model.SlotBoxes.LockedTime(Content.Parser, box_id)));
    }

    public void Claim(int box_id)
    {
        // Credits the profile first, then frees the local slot, then tells the server.
        Model.SlotBoxes.AddEarntBox(PlayerProfile.Instance.data, Content.Parser, box_id);
        Model.SlotBoxes.SlotFree(Model.SlotBoxes.GetBox(slot_boxes, box_id));
        ClientSession.instance.Send("SlotBoxClaim", box_id);
    }

    public bool PayToOpenLockedBox(int box_id)
    {
        double time = Model.SlotBoxes.LockedTime(box_id.ToString(), Content.Parser);                
        int cost = Model.SlotBoxes.CostToUnlock(Content.Parser, time);
        return pay(cost, box_id);
    }

    public bool PayToInstantOpening(ServiceMessages.SlotBox box)
    {
        // The scheduled notification is cancelled before the gem check.
        NotificationClient.CancelNotification(NotificationClient.NotificationID.VictoryBox);
        int cost = Model.SlotBoxes.CostToUnlock(box, Content.Parser, 
            CurrentServerTime.Instance.now());
        return pay(cost, box.id);
    }

    private bool pay(int cost, int box_id)
    {
        // An id of -1 is rejected before any gems are checked.
        if (box_id == -1) return false;
        // With too few gems nothing is changed and the no-gems panel opens. Example: 10 gems
        // against a cost of 12 returns false.
        if (PlayerProfile.Instance.data.gems < cost)
        {
            DynamicPanelsController.Instance.showPanelNoGems();
            return false;
        }
        Model.SlotBoxes.PayToUnlock(PlayerProfile.Instance.data, Content.Parser, 
            CurrentServerTime.Instance.now(), box_id);
        Model.SlotBoxes.SlotFree(Model.SlotBoxes.GetBox(slot_boxes, box_id));
        ClientSession.instance.Send("SlotBoxPayToUnlock", box_id);
        Messenger.Broadcast(MessengerEventsEnum.GEMS_UPDATED);

        return true;
    }

    public bool UnlockingAnotherBox()
    {
        return Model.SlotBoxes.AnyBoxCountingDown(
            slot_boxes, CurrentServerTime.Instance.now());
    }

    public bool ShowPopupFullSlots()
    {
        // True only until PopupFullSlotsSeen is called, and only while no slot is free.
        return !slot_boxes.info_full_shown && !AnyBoxFree();
    }

    public void PopupFullSlotsSeen()
    {
        slot_boxes.info_full_shown = true;
        ClientSession.instance.Send("SlotBoxPopupFull");
    }
}
