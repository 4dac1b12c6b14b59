/*
 * Opens the game's overlay panels and popups from one shared instance and stacks them by draw
 * depth. Each show method registers its panel with addToStack, activates it and hands it the data
 * to display; most then pass the current depth to the panel's PanelChangeDepth so newer panels
 * draw above older ones. Messenger events let the battle log and friend clan panels reapply the
 * depth after they load, and they route clan-info requests here. IsLoading is a static flag set by
 * showLoading and showError and cleared by hideLoading.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class DynamicPanelsController : MonoBehaviour
{
    /// <summary>
    /// Awake sets this with no duplicate check, so callers reach the controller that woke last.
    /// </summary>
    public static DynamicPanelsController Instance { get; private set; }
    public static bool IsLoading { get; private set; }

    public GameObject MasterFolder;

    public GameObject confirmationPopup;
    public GameObject panelFriendClan;
    public GameObject panelFriendProfile;
    public GameObject panelBattleLog;
    public GameObject panelBattleLogDetail;
    public GameObject panelActionInProgress;
    public GameObject panelClanEdit;
    public GameObject panelClanInfo;
    public GameObject panelClanSearch;
    public GameObject panelNoGems;
    public GameObject panelReceptorReward;
    public GameObject popupConfirmationGemsSubscription;
    public GameObject panelHero3D;

    /// <summary>
    /// Holds panels in show order with the newest at index 0; whether it is empty decides if the
    /// next panel starts a new depth run.
    /// </summary>
    List<GameObject>    stack = new List<GameObject>();
    public ServiceMessages.Clan playerClan;
    /// <summary>
    /// The depth handed to the most recently stacked panel; addToStack shows how it grows.
    /// </summary>
    int depth = 0;

    void Awake ()
    {
        Instance = this;
    }

    void OnEnable()
    {
        MasterFolder.SetActive(true);
        Messenger.AddListener(MessengerEventsEnum.BATTLELOG_LOADED, battleLogSetDepth);
        Messenger.AddListener(MessengerEventsEnum.CLAN_SET_DEPTH, friendClanSetDepth);
        Messenger<ServiceMessages.Clan>.AddListener(MessengerEventsEnum.CLAN_SHOW_INFO, showClanInfo);
    }

    void OnDisable()
    {
        Messenger.RemoveListener(MessengerEventsEnum.BATTLELOG_LOADED, battleLogSetDepth);
        Messenger.RemoveListener(MessengerEventsEnum.CLAN_SET_DEPTH, friendClanSetDepth);
        Messenger<ServiceMessages.Clan>.RemoveListener(MessengerEventsEnum.CLAN_SHOW_INFO, showClanInfo);
    }

    /// <summary>
    /// Unlike most show methods this sets no depth itself; the friend clan panel gets its depth
    /// later, when CLAN_SET_DEPTH runs friendClanSetDepth. The clan is also kept in playerClan.
    /// </summary>
    public void showClanProfile (ServiceMessages.Clan clan)
    {
        playerClan = clan;
        addToStack (panelFriendClan);
        panelFriendClan.SetActive (true);
        panelFriendClan.GetComponent<PanelFriendClan> ().init (clan);
    }

    void friendClanSetDepth()
    {
        // The active check means a late broadcast after the panel has closed does nothing.
        if (panelFriendClan.activeInHierarchy)
        {
            panelFriendClan.GetComponent<PanelChangeDepth>().setDepth(this.depth);
        }
    }

    public void showPlayerProfile (ServiceMessages.PublicProfile profile)
    {
        this.addToStack(panelFriendProfile);

        this.panelFriendProfile.SetActive(true);

        // friend section
        bool flag = FriendsManager.Instance.IsFriend(profile.id) || FriendsManager.Instance.IsBlocked(profile.id);
        // The flag passed to the profile panel is true if the player is either a friend or
        // blocked.
        this.panelFriendProfile.GetComponent<FriendProfileManager>().InitWithProfile(profile, flag);

        this.panelFriendProfile.GetComponent<PanelChangeDepth>().setDepth(this.depth);
    }    

    public void showPlayerBattleLog(string id)
    {
        this.addToStack(panelBattleLog);
        
        this.panelBattleLog.SetActive(true);
        // No depth is set here: when BATTLELOG_LOADED fires, battleLogSetDepth applies whatever
        // depth is current at that moment, which may have grown if other panels opened in the
        // meantime.
        this.panelBattleLog.GetComponent<PanelBattleLog>().showBattleLog(id);
        
    }

    public void showPlayerBattleLogDetail(ServiceMessages.BattleLog battle, string uid)
    {
        this.addToStack(panelBattleLogDetail);

        this.panelBattleLogDetail.SetActive(true);
        PlayTweens.ResetAndPlay(this.panelBattleLogDetail, 25);
        this.panelBattleLogDetail.GetComponent<SlotBattleLog>().Initialize(battle, uid, true);
        this.panelBattleLogDetail.GetComponent<PanelChangeDepth>().setDepth(this.depth);
    }

    public void showClanInfo(ServiceMessages.Clan clan)
    {
        this.addToStack(panelClanInfo);

        this.panelClanInfo.SetActive(true);

        this.panelClanInfo.GetComponent<ClanShowInfo>().init(clan);
        this.panelClanInfo.GetComponent<PanelChangeDepth>().setDepth(this.depth);
    }

    public void showClanEdit(ServiceMessages.Clan clan)
    {
        this.addToStack(panelClanEdit);

        this.panelClanEdit.SetActive(true);
        this.panelClanEdit.GetComponent<ClanEditInfo>().initEditClan(clan);
        this.panelClanEdit.GetComponent<PanelChangeDepth>().setDepth(this.depth);
    }

    public void showClanCreate(string clan_name)
    {
        // This uses the same edit panel as showClanEdit, switched into create mode with the
        // proposed name.
        this.addToStack(panelClanEdit);

        this.panelClanEdit.SetActive(true);
        this.panelClanEdit.GetComponent<ClanEditInfo>().initCreateClan(clan_name);
        this.panelClanEdit.GetComponent<PanelChangeDepth>().setDepth(this.depth);
    }

    public void showClanSearch()
    {
        this.addToStack(panelClanSearch);

        this.panelClanSearch.SetActive(true);
        this.panelClanSearch.GetComponent<PanelChangeDepth>().setDepth(this.depth);
    }

    /// <summary>
    /// Every optional argument is copied onto the ConfirmationPopup before show is called, so
    /// unused ones are reset to null or false rather than keeping values from the previous popup.
    /// </summary>
    public void showConfirmationPopup(MessengerEventsEnum eventType, ServiceMessages.PublicProfile profile = null, 
                                      ServiceMessages.Clan clan = null, ServiceMessages.ClanInfo claninfo = null, bool sendValue = false)
    {
        this.addToStack(confirmationPopup);

        this.confirmationPopup.SetActive(true);

        ConfirmationPopup cp = this.confirmationPopup.GetComponent<ConfirmationPopup>();

        cp.profile = profile;
        cp.clan = clan;
        cp.sendValue = sendValue;
        cp.clanInfo = claninfo;
        cp.show(eventType);

        this.confirmationPopup.GetComponent<PanelChangeDepth>().setDepth(this.depth);
    }

    public void showPopupConfirmationGemsSubscription(bool b = true)
    {
        // Passing false only hides the popup and returns; the stack and depth are left as they
        // are.
        if (!b) { popupConfirmationGemsSubscription.SetActive(false); return; }
        this.addToStack( popupConfirmationGemsSubscription );

        this.popupConfirmationGemsSubscription.SetActive(true);
        this.popupConfirmationGemsSubscription.GetComponent<GemsSubscriptionBox>().Init();

        this.popupConfirmationGemsSubscription.GetComponent<PanelChangeDepth>().setDepth( depth );
    }

    void battleLogSetDepth()
    {
       if (this.panelBattleLog.activeInHierarchy)
         {
               panelBattleLog.GetComponent<PanelChangeDepth>().setDepth(this.depth);                
        }
    }

    public void showLoading()
    {
        IsLoading = true;
        // This is Unity's bool test on an object: a missing or destroyed panel skips the display,
        // but IsLoading has already been set.
        if (panelActionInProgress)
        {
            this.addToStack(panelActionInProgress);
            this.panelActionInProgress.SetActive(true);
            this.panelActionInProgress.GetComponent<ActionInProgress>().init(ActionInProgress.Type.LOADING);
            this.panelActionInProgress.GetComponent<PanelChangeDepth>().setDepth(this.depth);
        }
    }

    /// <summary>
    /// Uses the same progress panel as the loading display, passing TID, a time (1.5 by default)
    /// and an error flag to ActionInProgress; it also sets IsLoading, which only hideLoading
    /// clears.
    /// </summary>
    public void showError(string TID, float time = 1.5f, bool error = false)
    {
        IsLoading = true;
        if (panelActionInProgress)
        {
            this.addToStack(panelActionInProgress);
            this.panelActionInProgress.SetActive(true);
            this.panelActionInProgress.GetComponent<ActionInProgress>().init( TID, time, error );
            this.panelActionInProgress.GetComponent<PanelChangeDepth>().setDepth(this.depth);
        }
    }

    /// <summary>
    /// Clears IsLoading and hides the shared progress panel, whichever show method opened it.
    /// </summary>
    public void hideLoading()
    {
        IsLoading = false;
        if (panelActionInProgress)
        {
            this.panelActionInProgress.SetActive(false);
        }
    }

    public void showRequestJoinClan()
    {
        // Uses the same progress panel in joining mode; unlike showLoading, this leaves IsLoading
        // unchanged.
        if (panelActionInProgress)
        {
            this.addToStack(panelActionInProgress);
            this.panelActionInProgress.SetActive(true);
            this.panelActionInProgress.GetComponent<ActionInProgress>().init(ActionInProgress.Type.JOINING_REQUEST);
            this.panelActionInProgress.GetComponent<PanelChangeDepth>().setDepth(this.depth);

        }
    }

    public void showInviteToClan()
    {
        if (panelActionInProgress)
        {
            this.addToStack(panelActionInProgress);

            this.panelActionInProgress.SetActive(true);
            this.panelActionInProgress.GetComponent<ActionInProgress>().init(ActionInProgress.Type.INVITING_REQUEST);
            this.panelActionInProgress.GetComponent<PanelChangeDepth>().setDepth(this.depth);
        }
    }

    public void showPanelNoGems()
    {
        this.addToStack(panelNoGems);
        this.panelNoGems.SetActive(true);
        this.panelNoGems.GetComponent<PanelChangeDepth>().setDepth(this.depth);
    }

    /// <summary>
    /// A null bundle shows nothing. Gems and box counts are reported to the reward controller
    /// before the panel is activated and animated. This panel is never added to the stack, but it
    /// still takes the current depth.
    /// </summary>
    public void showReceptorReward(ServiceMessages.Bundle reward)
    {
        if (reward == null)
            return;

        if (reward.gems != 0)
            panelReceptorReward.GetComponent<ReceptorRewardController>().gemsRewarded(reward.gems);

        if (reward.gachas.Count != 0)
        {
            // Boxes are counted per distinct type: gachas of types A, A, B lead to
            // boxesRewarded(2) and then boxesRewarded(1).
            var types = reward.gachas.Select(x => x.type).Distinct();

            foreach (var oneType in types)
            {
                int c = reward.gachas.Where(x => x.type == oneType).Count();
                panelReceptorReward.GetComponent<ReceptorRewardController>().boxesRewarded(c);
            }
        }
        panelReceptorReward.SetActive(true);
        panelReceptorReward.GetComponent<ReceptorRewardController>().startAnim();
        panelReceptorReward.GetComponent<PanelChangeDepth>().setDepth(this.depth);
    }

    public void hideReceptorReward()
    {
        panelReceptorReward.GetComponent<ReceptorRewardController>().finishAnim();
    }

    /// <summary>
    /// No depth is set here; ShowUnlockedUnit is given the panel it should close.
    /// </summary>
    public void showHero3D(string unitName, bool activeBackground = false)
    {
        this.addToStack(panelHero3D);
        this.panelHero3D.SetActive(true);
        this.panelHero3D.GetComponent<ShowUnlockedUnit>().Show(unitName, activeBackground);
        this.panelHero3D.GetComponent<ShowUnlockedUnit>().SetPanelToClose(panelHero3D);
    }

    #region Stack Panels

    /// <summary>
    /// Removing go first keeps each panel in the stack at most once and moves a reopened panel to
    /// the front. Depth restarts at 500 when the stack is empty and otherwise rises by 100: opening
    /// A, then B, then A again gives 500, 600, 700. Because the removal runs before the count
    /// check, reopening the only stacked panel resets the depth to 500.
    /// </summary>
    void addToStack( GameObject go )
    {
        this.remove(go);
        if (this.stack.Count == 0)
        {
            this.depth = 500;
        }
        else
        {
            this.depth += 100;
        }
        this.stack.Insert(0, go);
    }

    /// <summary>
    /// An object that is not in the stack is ignored; in the code shown, this is the only way
    /// entries leave the stack apart from re-adding them.
    /// </summary>
    public void remove( GameObject go )
    {
        if ( this.stack.Contains(go) )
        {
            this.stack.Remove(go);
        }
    }
    #endregion
}
