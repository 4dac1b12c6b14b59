using GameObject = UnityEngine.GameObject;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common;
using InGame.Utils;
using UnityEngine;
using ServiceMessages;

/// <summary>
/// One mission card in the missions panel. It mirrors the profile's quest at currentMissionID,
/// polls its state every frame while bUpdate is set, and drives claim, skip and pay-to-skip by
/// sending session requests and then reloading the profile.
/// </summary>
public class ContainerMissionController : MonoBehaviour {
    public GameObject new_notification;
    public GameObject buttonClaim;
    public GameObject buttonNextMission;
    public GameObject container_paid_to_skip;
    public UILabel next_mission_countdown;
    public UILabel cost_to_get_next;
    public GameObject icon_gems;
    public GameObject label_Completed;
    public UILabel mission_info;
    public UI2DSprite header_mission_sprite;
    public UILabel amount_progress;
    public GameObject progress_completed;
    public UISprite mission_reward;
    public GameObject collectable_box;
    public GameObject xp_value;
    Model.Quest.Stage quest_stage;
    Model.Quest quest;
    QuestStage currentMission_stage;
    QuestProgress currentMission;
    bool isProgressCompleted;
    bool isCompleted;
    bool isSkippable;
    bool canGetNext;
    bool _blockClaim;
    public int _currentMissionID;
    
    bool bUpdate;
    float delayLoadNewMission;
    int actionOnMission;
    public int currentMissionID {
        get {
            return _currentMissionID;
        }
        set {
            _currentMissionID = value;
        }
    }

    private void OnEnable() {
        
        delayLoadNewMission = -1;
        actionOnMission = -1;
        collectable_box.SetActive(false);
        xp_value.SetActive(false);
        // Claiming starts allowed. A LOAD_NEW_MISSION broadcast with true blocks it on every card
        // until one with false arrives.
        _blockClaim = true;
        // These listeners are only live while the card is enabled, so events broadcast while it is
        // inactive are missed.
        Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
        Messenger<int>.AddListener(MessengerEventsEnum.SKIP_MISSION_CONFIRMATED, ProceedSkip);
        Messenger<int>.AddListener(MessengerEventsEnum.WAIT_FOR_NEXT_CLAIM, wait4claim);
        Messenger<bool>.AddListener(MessengerEventsEnum.LOAD_NEW_MISSION, BlockClaim);
    }

    private void OnDisable() {
        Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
        Messenger<int>.RemoveListener(MessengerEventsEnum.SKIP_MISSION_CONFIRMATED, ProceedSkip);
        Messenger<int>.RemoveListener(MessengerEventsEnum.WAIT_FOR_NEXT_CLAIM, wait4claim);
        Messenger<bool>.RemoveListener(MessengerEventsEnum.LOAD_NEW_MISSION, BlockClaim);
    }

    void Update() {
        if (!bUpdate) {
            return;
        }

        MissionState();
    }

    /// <summary>
    /// Binds the card to a profile quest slot and shows only stage 0 of both the content quest and
    /// the progress. initialize must run before Update does any work, because bUpdate stays false
    /// until then.
    /// </summary>
    public void initialize(int index) {
        currentMissionID = index;
        currentMission = PlayerProfile.Instance.data.quests[currentMissionID];
        quest = Lanes.Content.Quests[currentMission.id].Instantiate(Lanes.Content.Parser, PlayerProfile.Instance.data, currentMission.parameters);
        quest_stage = quest.stages[0];
        currentMission_stage = currentMission.stages[0];
        new_notification.SetActive(false);

        bUpdate = true;

        // MissionState must run before MissionInfo, because MissionInfo reads isProgressCompleted,
        // which MissionState sets. Polling is enabled first, so a ProceedSkip from MissionState
        // keeps it off.
        MissionState();
        MissionInfo();
    }

    void MissionInfo() {
        header_mission_sprite.sprite2D = QuestUtils.GetMissionsHeader(quest.icon);
        mission_info.text = QuestUtils.BakeConditionText(quest_stage.text, quest_stage.textArgs);

        // Load the mission stage reward bundle.
        Bundle reward_bundle = Lanes.Content.Bundles[quest_stage.reward];
        mission_reward.spriteName = QuestUtils.getGachaIcon(reward_bundle);
        amount_progress.text = QuestUtils.DisplayProgress(currentMission_stage, quest_stage);
        amount_progress.gameObject.SetActive(!isProgressCompleted);
        progress_completed.SetActive(isProgressCompleted);
    }
    /// <summary>
    /// Runs every frame while bUpdate is true. If the quest can already get its next mission, it
    /// calls ProceedSkip, which sets bUpdate to false so that the request is sent only once.
    /// </summary>
    void MissionState() {
        isProgressCompleted = currentMission_stage.completed;
        isCompleted = Model.Quests.Completed(PlayerProfile.Instance.data, Lanes.Content.Parser, currentMissionID, CurrentServerTime.Instance.now());
        canGetNext = Model.Quests.CanGetNext(PlayerProfile.Instance.data, Lanes.Content.Parser, currentMissionID, CurrentServerTime.Instance.now());
        isSkippable = Model.Quests.CanPass(PlayerProfile.Instance.data, Lanes.Content.Parser, currentMissionID, CurrentServerTime.Instance.now());
        bool isClaimable = Model.Quests.isClaimable(PlayerProfile.Instance.data, Lanes.Content.Parser, currentMissionID);

        buttonNextMission.SetActive(isSkippable && !isProgressCompleted);
        buttonClaim.SetActive(!isCompleted);
        // The button is enabled only when the quest is claimable and no card is loading a new
        // mission.
        buttonClaim.GetComponent<UIButton>().isEnabled = isClaimable && _blockClaim;
        container_paid_to_skip.SetActive(isCompleted && !canGetNext);
        mission_reward.gameObject.SetActive(!isCompleted);

        if (isCompleted) {
            next_mission_countdown.text = QuestUtils.getRemainingTime(quest.timeNext, currentMission.timestamp, CurrentServerTime.Instance.now());
            int gems_to_skip = Model.Quests.CostToGetNext(Lanes.Content.Parser, currentMissionID, PlayerProfile.Instance.data, CurrentServerTime.Instance.now());
            // A cost of zero hides both the number and the gem icon instead of showing "0".
            cost_to_get_next.text = gems_to_skip == 0 ? string.Empty : gems_to_skip.ToString();
            icon_gems.SetActive(gems_to_skip != 0);
        }

        label_Completed.SetActive(isCompleted && !canGetNext);

        if (canGetNext) {
            ProceedSkip(currentMissionID);
        }
    }

    /// <summary>
    /// Sets up a half-second claim lockout on every card except the one that broadcast it. This
    /// stops two cards from sending claims back to back.
    /// </summary>
    void wait4claim(int mission) {
        if (mission == currentMissionID) {
            return;
        }
        _wait4claim = true;
        StartCoroutine(allow2claim());
    }

    IEnumerator allow2claim() {
        yield return new WaitForSeconds(0.5f);
        _wait4claim = false;
    }

    bool _wait4claim;
    /// <summary>
    /// Applies the claim locally right after sending it, so CanGetNext sees the post-claim state.
    /// original_quest is read before that, which lets tracking use the quest as it was claimed.
    /// </summary>
    public void Claim() {
        if (_wait4claim) {
            return;
        }
        Messenger<int>.Broadcast(MessengerEventsEnum.WAIT_FOR_NEXT_CLAIM, currentMissionID);
        // Stops per-frame polling. Otherwise MissionState could fire ProceedSkip during the claim.
        bUpdate = false;
        QuestProgress original_quest = PlayerProfile.Instance.data.quests[currentMissionID];
        DateTime current_time = CurrentServerTime.Instance.now();

        Lanes.ClientSession.instance.Send("QuestsClaim", currentMissionID);
        Model.Quests.Claim(PlayerProfile.Instance.data, Lanes.Content.Parser, currentMissionID, StringDate.String(current_time));

        if (Model.Quests.CanGetNext(PlayerProfile.Instance.data, Lanes.Content.Parser, currentMissionID, current_time)) {
            Lanes.ClientSession.instance.Send("QuestsGetNext", currentMissionID);
            StartCoroutine(loadNewMission(1.5f));
        } else {
            // With no next mission ready, ProfileLoaded reinitializes this card once
            // actionOnMission matches.
            actionOnMission = currentMissionID;
            Lanes.ClientSession.instance.Send("ProfileRequest");
        }

        collectable_box.GetComponent<GachaBoxCollecting>().init(GetWorldPosition.Objects.Altar);

        // Apply new bundle stage sprite, and collect it.
        collectable_box.GetComponent<GachaBoxCollecting>().box_sprite.spriteName = mission_reward.spriteName;
        collectable_box.SetActive(true);

        mission_reward.gameObject.SetActive(false);

        StartCoroutine(initXPreward());
        TrackClaim(original_quest);
        TrackSkip(original_quest);
    }

    /// <summary>
    /// The two end-of-frame waits show the XP value one frame before the XP panel call.
    /// </summary>
    IEnumerator initXPreward() {
        yield return new WaitForEndOfFrame();
        xp_value.SetActive(true);
        yield return new WaitForEndOfFrame();
        XPController.Instance.showPanel(false);
    }

    /// <summary>
    /// Called both by the confirmation broadcast, which reaches every card and is filtered here by
    /// id, and by MissionState. A locked quest requests the next mission, and an unlocked one is
    /// passed.
    /// </summary>
    public void ProceedSkip(int missionToSkip) {
        if (missionToSkip != currentMissionID) {
            return;
        }
        bUpdate = false;
        QuestProgress original_quest = PlayerProfile.Instance.data.quests[currentMissionID];
        if (original_quest.locked) {
            Lanes.ClientSession.instance.Send("QuestsGetNext", currentMissionID);
        } else {
            Lanes.ClientSession.instance.Send("QuestsPass", currentMissionID);
        }


        StartCoroutine(loadNewMission(0.1f));

        TrackSkip(original_quest);
    }

    /// <summary>
    /// Checks the gem balance locally before sending. With too few gems it shows the no-gems panel
    /// and sends nothing.
    /// </summary>
    public void PayToSkip() {
        int gems_to_skip = Model.Quests.CostToGetNext(Lanes.Content.Parser, currentMissionID, PlayerProfile.Instance.data, CurrentServerTime.Instance.now());
        int current_gems = PlayerProfile.Instance.data.gems;
        if (gems_to_skip > current_gems) {
            DynamicPanelsController.Instance.showPanelNoGems();
            return;
        }
        bUpdate = false;
        Lanes.ClientSession.instance.Send("QuestsPayToGetNext", currentMissionID);
        Lanes.ClientSession.instance.Send("QuestsGetNext", currentMissionID);

        StartCoroutine(loadNewMission(0.1f));

        TrackPayToSkip();
        TrackSkip(PlayerProfile.Instance.data.quests[currentMissionID]);
    }
    /// <summary>
    /// success is computed but never used. The reward bundle id is the quest id plus "_" plus each
    /// completed stage index, for example "q1_02" when stages 0 and 2 are completed.
    /// </summary>
    void TrackClaim(QuestProgress progress) {
        bool success = true;

        foreach (QuestStage stage in progress.stages) {
            success &= stage.completed;
        }

        Model.Quest quest_data = Lanes.Content.Quests[progress.id].Instantiate(Lanes.Content.Parser, PlayerProfile.Instance.data, progress.parameters);
        TimeSpan remaining_time = InGame.Utils.Utils.GetRemainingTime(quest_data.timePass, progress.timestamp, CurrentServerTime.Instance.now());
        string id = quest_data.ParametrizedId(progress.parameters);

        TrackingClient.trackCustomEvent(
            "claim_mission",
            new Dictionary<string, string> {
            {"mission_id", id},
            {"mission_type", QuestType(progress)},
            {"mission_timer", ((int)remaining_time.TotalSeconds).ToString()},
            {"user_level", Model.Profile.GetLevel(PlayerProfile.Instance.data, Lanes.Content.Parser).ToString()}
        },
            null
        );

        Bundle bundle = new Bundle();
        bundle.id = id + "_";
        for (int i = 0; i<progress.stages.Count; i++) {
            if (progress.stages.Count > i && progress.stages[i].completed == true) {
                bundle.id += i.ToString();
                bundle.AddAssign(Lanes.Content.Bundles[quest_data.stages[i].reward]);
            }
        }
        TrackingClient.trackReward(bundle, "quest_claim", id);
    }

    void TrackPayToSkip() {
        DateTime time = CurrentServerTime.Instance.now();
        QuestProgress progress = PlayerProfile.Instance.data.quests[currentMissionID];
        Model.Quest quest_data = Lanes.Content.Quests[progress.id].Instantiate(Lanes.Content.Parser, PlayerProfile.Instance.data, progress.parameters);
        string id = quest_data.ParametrizedId(progress.parameters);
        TrackingClient.trackSkipTimer(
            InGame.Utils.Utils.GetRemainingTime(quest_data.timeNext, progress.timestamp, time),
            "quest_skip",
            id,
            Model.Quests.CostToGetNext(Lanes.Content.Parser, currentMissionID, PlayerProfile.Instance.data, time)
        );

        TrackingClient.trackSpendCurrency("gems", Model.Quests.CostToGetNext(Lanes.Content.Parser, currentMissionID, PlayerProfile.Instance.data, time), "quest_skip", id, string.Empty);
    }

    void TrackSkip(QuestProgress progress) {
        Model.Quest quest_data = Lanes.Content.Quests[progress.id].Instantiate(Lanes.Content.Parser, PlayerProfile.Instance.data, progress.parameters);
        string id = quest_data.ParametrizedId(progress.parameters);

        TrackingClient.trackCustomEvent(
            "load_mission",
            new Dictionary<string, string> {
            {"mission_id", id},
            {"mission_type", QuestType(progress)}
        },
            null
        );
    }

    /// <summary>
    /// The mission type reported to tracking is the quest's timeNext value as text.
    /// </summary>
    private static string QuestType(QuestProgress progress) {
        return Lanes.Content.Quests[progress.id].timeNext.ToString();
    }

    public void ConfirmSkip() {
        Messenger<int>.Broadcast(MessengerEventsEnum.SKIP_MISSION, currentMissionID);
    }
    /// <summary>
    /// Only the card that set actionOnMission reacts, because every card listens to PROFILE_LOADED.
    /// The notification is scheduled timeNext hours ahead.
    /// </summary>
    void ProfileLoaded() {
        if (actionOnMission != currentMissionID) {
            return;
        }
        Debug.Log("profile loaded "+currentMissionID);
        QuestProgress progress2 = PlayerProfile.Instance.data.quests[currentMissionID];
        string mission_id = progress2.id;
        if (Lanes.Content.Quests.Keys.Contains(mission_id)) {
            Model.Quest quest = Lanes.Content.Quests[mission_id];
            NotificationClient.ScheduleNotification(
                NotificationClient.NotificationID.NewMissionReady,
                TimeSpan.FromHours(quest.timeNext)
            );
        }

        initialize(currentMissionID);
        
        // Waits until 3 seconds after loadNewMission started. If that moment has already passed,
        // it uses 0.1 seconds instead.
        if (delayLoadNewMission != -1) {
            float delay = delayLoadNewMission > RealTime.time?   delayLoadNewMission - RealTime.time : 0.1f;
            Debug.Log("delayLoadNewMission " + currentMissionID);
            StartCoroutine(showNewMission(delay));
        }
        actionOnMission = -1;
    }

    IEnumerator showNewMission(float delay) {
        yield return new WaitForSeconds(delay);
        Debug.Log("showNewMission "+currentMissionID);
        PlayTweens.ResetAndPlay(this.gameObject, 80);
        delayLoadNewMission = -1;
        verifyMissionIsSeen();
        Messenger<bool>.Broadcast(MessengerEventsEnum.LOAD_NEW_MISSION, false);
    }
    /// <summary>
    /// Blocks claiming on all cards, records when the new mission may appear, and requests the
    /// profile. ProfileLoaded then finishes the swap.
    /// </summary>
    IEnumerator loadNewMission(float delay) {
        yield return new WaitForSeconds(delay);
        Debug.Log("loadNewMission "+currentMissionID);
        PlayTweens.ResetAndPlay(this.gameObject, 81);

        Messenger<bool>.Broadcast(MessengerEventsEnum.LOAD_NEW_MISSION, true);
        delayLoadNewMission = RealTime.time + 3f;
        actionOnMission = currentMissionID;
        Lanes.ClientSession.instance.Send("ProfileRequest");
    }

    public void verifyMissionIsSeen() {
        if (!currentMission.seenNextReady) {
            new_notification.SetActive(true);
            StartCoroutine(showNewNotification());
        } 
    }

    /// <summary>
    /// The seen flag is set locally and sent to the server only after the badge has shown for 2
    /// seconds.
    /// </summary>
    IEnumerator showNewNotification() {
        yield return new WaitForSeconds(2f);
        new_notification.SetActive(false);
        Model.Quests.MarkAsSeenNextReady(PlayerProfile.Instance.data, currentMissionID, true);
        Lanes.ClientSession.instance.Send("QuestsMarkSeenNextReady", currentMissionID, true);
    }
    /// <summary>
    /// b is true while a new mission is loading, and claiming is disabled during that time.
    /// </summary>
    void BlockClaim(bool b) {

        Debug.Log("Mission Claim button is enabled: " + !b);
        _blockClaim = !b;
    }
}
