/*
 * Drives the clan boss panel. It reads the clan quest from ClanManager and the boss, unit and
 * reward tables from Content, then fills the labels, health bar, rewards and free-battle counters,
 * and decides which fight, pay-to-fight and watch buttons are shown and enabled. OnEnable fills
 * everything once and starts a half-second loop that refreshes timers and button state, and
 * messenger events trigger a refill on quest refresh, status change or a friend's battle change.
 * Pressing fight sends ClanQuestStart, and StartClanQuest handles the reply by launching the boss
 * battle (charging first for a paid retry) or by rolling back the counter effects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using InGame.Utils;
using Lanes;
using ServiceMessages;
using UnityEngine;

public class ClanChallengeWidget : MonoBehaviour
{
    public bool disablePayButtonWhenQuestLocked = true;
    /// <summary>
    /// When false, PayToFight skips the fight-lock check and the battle request, and only checks
    /// gems and records tracking.
    /// </summary>
    public bool goToBattleAfterPaying = true;

    private const string TRACKING_PAY_TO_FIGHT_KEY = "clan_quest_fight";
    
    [Header("Boss data")]
    public UILabel nameLbl;
    public UILabel levelLbl;
    public UI2DSprite unitSprite;
    public UISprite headerSprite;
    public UISprite hpBar;
    public UILabel timerLbl;
    public GameObject containerParticles;
    [Comment("(Currently unsupported, so it's hidden)")]
    public UILabel numberClansAchievedLbl;
    public GameObject panelQuestNotStarted;
    public UILabel labelQuestStartTimer;
    public UILabel labelQuestStartName;
    public GameObject[] disableOnQuestNotStarted;

    [Header("Fight button")]
    public UIButton fightButton;
    public UIButton payToFightButton;
    public UIButton watchLiveButton;
    /// <summary>
    /// Shown only when RecalculateFightButtonsState finds a fight or pay-to-fight button that is
    /// both visible and enabled.
    /// </summary>
    public GameObject[] enableIffCanPressButtons; 
    public UILabel costToRetryLbl;
    public UILabel timeToRetryLbl;
    public UILabel userTakingQuest;
    public GameObject lockedQuest;
    // Battle left count
    public GameObject[] battleCounter;
    /// <summary>
    /// Indexed like battleCounter; BossFightStart turns on the entry for the counter being spent,
    /// and FillFields hides them all.
    /// </summary>
    public GameObject[] battleEffects;
    /// <summary>
    /// Shown while a member holds the fight lock but is not yet reported in battle, a state in
    /// which neither fight nor watch is offered.
    /// </summary>
    public GameObject enableOnFightButtonsDisabled;
    public GameObject[] enableOnPayToFightButtonEnabled;
    
    [Header("Coins")]
    public UISprite rewardEpicAmountSprite;
    public UILabel rewardEpicAmountLbl;
    public UISprite rewardRareAmountSprite;
    public UILabel rewardRareAmountLbl;
    public UISprite rewardCommonAmountSprite;
    public UILabel rewardCommonAmountLbl;

    [Header("Members headers")] public GameObject headersClanQuestActive;
    public GameObject headersClanBoxOpen;
    
    /// <summary>
    /// PayToFight stops this loop before a paid request, and StartClanQuest restarts it if that
    /// request fails.
    /// </summary>
    private Coroutine updateCoroutine;
    /// <summary>
    /// Starts true, so a widget without timerLbl treats the quest as started; it feeds
    /// questAvailable and selects the branch in UpdateQuestRemainingTime.
    /// </summary>
    private bool questStarted = true;
    /// <summary>
    /// FillFields compares this object's name with the boss's headerParticles to decide whether to
    /// keep it or replace it.
    /// </summary>
    private GameObject particlesObj;

    /// <summary>
    /// Static and overwritten by every FillFields (default 420 seconds), so the static
    /// IsMemberFighting sees the last loaded value.
    /// </summary>
    private static float CLAN_BOSS_LOCK_TIME = 420f;
    private static int CLAN_BOSS_FREE_BATTLES = 3;

    private static bool CLAN_BOX_ENABLED = false;

    /// <summary>
    /// True only between OnEnable and OnDisable; it guards listener removal and the loop restart in
    /// StartClanQuest.
    /// </summary>
    private bool isEnabled = false;
    /// <summary>
    /// isMemberFighting means a member holds the fight lock; isMemberInBattle also requires
    /// FriendsManager to report that member in battle.
    /// </summary>
    private bool isMemberFighting;
    private bool isMemberInBattle;
    private bool questAvailable;
    /// <summary>
    /// Stays true while a paid request is pending: it keeps the pay button disabled and tells
    /// StartClanQuest to charge for the retry on success.
    /// </summary>
    private bool isPayToFight;
    /// <summary>
    /// LaunchBattleAfterEffect waits while this is false; WaitForBattleEffect holds it false for
    /// one second.
    /// </summary>
    private bool isBattleEffectFinished = true;

    private void Start()
    {
        // OnStackChanged is a static event, so OnDestroy must unsubscribe, or the event keeps
        // calling a destroyed widget.
        PanelStack.OnStackChanged += OnActivePanelChanged;    
    }

    private void OnDestroy()
    {
        PanelStack.OnStackChanged -= OnActivePanelChanged;
    }

    private void OnActivePanelChanged()
    {
        // Keeps the header particles visible only while the PanelStack on this object is topmost.
        if (particlesObj)
            particlesObj.SetActive(GetComponent<PanelStack>().IsTopMost());
    }

    void OnEnable()
    {
        // Fills the panel immediately, because the first UpdateTime tick comes only half a second
        // later.
        FillFields();
        updateCoroutine = StartCoroutine(UpdateTime());
        Messenger.AddListener(MessengerEventsEnum.CLAN_QUEST_REFRESH, FillFields);
        Messenger.AddListener(MessengerEventsEnum.CLAN_QUEST_STATUS_CHANGED, FillProfileFields);
        Messenger<string>.AddListener(MessengerEventsEnum.FRIEND_IN_BATTLE_CHANGED, FriendInBattleChanged);
        isEnabled = true;
    }

    void OnDisable()
    {
        updateCoroutine = null;
        // Listeners are removed only if OnEnable registered them.
        if (isEnabled)
        {
            isEnabled = false;
            Messenger.RemoveListener(MessengerEventsEnum.CLAN_QUEST_REFRESH, FillFields);
            Messenger.RemoveListener(MessengerEventsEnum.CLAN_QUEST_STATUS_CHANGED, FillProfileFields);
            Messenger<string>.RemoveListener(MessengerEventsEnum.FRIEND_IN_BATTLE_CHANGED, FriendInBattleChanged);
        } 
    }

    private void FillFields()
    {
        // First thing we do is update all globals, since it is needed for calculations
        CLAN_BOSS_FREE_BATTLES = Content.Globals.GetInt("CLAN_BOSS_FREE_BATTLES", 3);
        CLAN_BOSS_LOCK_TIME = Content.Globals.GetFloat("CLAN_BOSS_LOCK_TIME", 420);
        // Only the exact value 1 turns the clan box feature on; any other value, including the
        // default 0, leaves it off.
        CLAN_BOX_ENABLED = Content.Globals.GetInt("CLAN_BOX_FEATURE", 0) == 1;

        if (headersClanQuestActive)
        {
            headersClanQuestActive.SetActive(!CLAN_BOX_ENABLED);
        }

        if (headersClanBoxOpen)
        {
            headersClanBoxOpen.SetActive(false);
        }

        if(particlesObj != null)
            particlesObj.SetActive(false);

        var clan = ClanManager.Instance.clan;
        
        var quest = clan?.clanQuest;

        // Without a clan, a quest or a known boss fight nothing below runs, and the fields keep
        // what they showed before.
        if(quest != null && Content.BossFights.ContainsKey(quest.id))
        {
            var boss = Content.BossFights[quest.id];
            if (Content.UnitsData.ContainsKey(boss.boss))
            {
                var unit = Content.UnitsData[boss.boss];

                if (nameLbl)
                    nameLbl.text = LocUtils.Localize(boss.tidName);
                if (levelLbl)
                    levelLbl.text = (boss.level + 1).ToString();
                var sprite = UnitExtensions.GetBossAvatar(boss.image, Avatar.Hud);
                if (unitSprite)
                    unitSprite.sprite2D = sprite;
                if (headerSprite)
                    headerSprite.spriteName = boss.headerImage;

                if (containerParticles && !string.IsNullOrEmpty(boss.headerParticles))
                {
                    if (particlesObj != null)
                    {
                        // The existing object is reused only for the same particle name; for any
                        // other name it is destroyed and a new one is loaded below.
                        if (particlesObj.name == boss.headerParticles)
                        {
                            particlesObj.SetActive(true);
                        }
                        else
                        {
                            Destroy(particlesObj);
                            particlesObj = null;
                        }
                    }

                    if (particlesObj == null)
                    {
                        GameObject particlesPrefab =
                            Resources.Load<GameObject>("Particles/" + boss.headerParticles);
                        if (particlesPrefab != null)
                        {
                            particlesObj = containerParticles.AddChild(particlesPrefab);
                        }
                    }
                }

                if (labelQuestStartName)
                {
                    labelQuestStartName.text = LocUtils.Localize(boss.tidName);
                }
                if (hpBar)
                {
                    float currHealthMax = quest.bossHealthMax;
                    // A zero max means the max is not set, so it is computed from bossBaseHp (or
                    // the unit's core hp when bossBaseHp is zero or less), scaled by clan member
                    // count.
                    if(currHealthMax == 0)
                    {
                        int baseHealth = (boss.bossBaseHp <= 0) ? CoreContent.Units[unit.id].stats.hp : boss.bossBaseHp;
                        currHealthMax = Model.Clans.GetBossHealth(baseHealth, clan.members.Count, Content.Parser);
                    }

                    // A negative current health is drawn as full; for example, max 1000 with
                    // health -1 fills 1.0, and with health 250 fills 0.25.
                    var currHealth = quest.bossHealth < 0 ? currHealthMax : quest.bossHealth;
                    
                    hpBar.fillAmount = currHealth / currHealthMax;
                }
            }

            if (Content.Bundles.ContainsKey(boss.bossReward))
            {
                // Read by index: 0 is common, 1 is rare and 2 is epic, and a null entry shows 0.
                var runes = Content.Bundles[boss.bossReward].clanCoins;

                if (rewardEpicAmountLbl)
                {
                    ClanCoins epicReward = runes[2];
                    rewardEpicAmountLbl.text = (epicReward?.value ?? 0).ToString();

                    if (rewardEpicAmountSprite)
                    {
                        rewardEpicAmountSprite.spriteName = "icon_coin_epic";
                    }
                }

                if (rewardRareAmountLbl)
                {
                    ClanCoins rareReward = runes[1];

                    rewardRareAmountLbl.text = (rareReward?.value ?? 0).ToString();

                    if (rewardRareAmountSprite)
                    {
                        rewardEpicAmountSprite.spriteName = "icon_coin_epic";
                    }
                }

                if (rewardCommonAmountLbl)
                {
                    ClanCoins commonReward = runes[0];
                    rewardCommonAmountLbl.text = (commonReward?.value ?? 0).ToString();

                    if (rewardCommonAmountSprite)
                    {
                        rewardEpicAmountSprite.spriteName = "icon_coin_epic";
                    }
                }
            }

            // The battle counters use CLAN_BOSS_FREE_BATTLES, which was refreshed at the top.
            FillProfileFields();

            if (battleEffects != null)
            {
                foreach (var battleEffect in battleEffects)
                {
                    battleEffect.SetActive(false);
                }
            }

            if (numberClansAchievedLbl)
            {
                numberClansAchievedLbl.gameObject.SetActive(false);
            }

            // Must run before RecalculateFightButtonsState, because questAvailable is built from
            // questStarted.
            OnUpdateClanQuestStarted();

            RecalculateFightButtonsState();

            if (userTakingQuest)
            {
                // Shown only while a member holds the lock and the quest is available to this
                // player; the text names the lock holder in upper case.
                userTakingQuest.gameObject.SetActive(isMemberFighting && questAvailable);
                if (isMemberFighting)
                {
                    var ongoingMember = clan.members.FirstOrDefault(m => m.id == clan.clanQuestCurrentUser);
                    if (ongoingMember != null)
                    {
                        userTakingQuest.text = LocUtils.Localize("TID_CLAN_BOSSFIGHT_OTHERPLAYING", ongoingMember.username.ToUpper());
                    }
                }
            }
        }
    }

    private void FillProfileFields()
    {
        if (battleCounter != null)
        {
            int ix = 0;
            var player = PlayerProfile.Instance.data;
            foreach (var counter in battleCounter)
            {
                // With 3 free battles and 1 used, indices 0 and 1 show and 2 hides; once all are
                // used, every counter hides.
                counter.SetActive(ix < (CLAN_BOSS_FREE_BATTLES - player.clanQuestBattles));
                ix++;
            }
        }
    }

    private void OnUpdateClanQuestStarted()
    {
        var clan = ClanManager.Instance.clan;
        // Reached only from FillFields after the clan and quest were checked, so neither is null
        // here.
        var quest = clan.clanQuest;
        
        // questStarted is only recomputed when timerLbl is assigned; otherwise it keeps its last
        // value.
        if (timerLbl)
        {
            if (panelQuestNotStarted)
            {
                panelQuestNotStarted.SetActive(false);
            }

            questStarted = true;

            var now = CurrentServerTime.Instance.now();
            // Before quest.started the not-started panel shows a countdown; afterwards timerLbl
            // counts down to quest.finished.
            if (now < quest.started)
            {
                questStarted = false;

                panelQuestNotStarted.SetActive(true);
                labelQuestStartTimer.text = UtilsTimeString.GetRemainingTimeString(quest.started);
            }
            else
            {
                timerLbl.text = LocUtils.Localize("TID_CLAN_BOSSFIGHT_END",
                    UtilsTimeString.GetRemainingTimeString(quest.finished));
            }
        }

        foreach (var obj in disableOnQuestNotStarted)
        {
            obj.SetActive(questStarted);
        }
    }

    private void RecalculateFightButtonsState()
    {
        var clan = ClanManager.Instance.clan;
        if (clan == null)
        {
            return;
        }

        var player = PlayerProfile.Instance.data;
        var quest = clan.clanQuest;
        if (quest == null)
        {
            return;
        }

        // Available only once the quest has started, and only to players who joined the clan
        // before it started; later joiners see lockedQuest.
        questAvailable = questStarted && (PlayerProfile.Instance.data.clanJoinDate < quest.started);
        // With 3 free battles, a player who has used 2 still has a free one; at 3 used, only
        // pay-to-fight remains.
        var freeBattle = player.clanQuestBattles < CLAN_BOSS_FREE_BATTLES;
        isMemberFighting = IsMemberFighting(clan);
        isMemberInBattle = isMemberFighting && FriendsManager.Instance.IsFriendInBattle(clan.clanQuestCurrentUser);
        var costToFight = Model.Clans.CostToFightQuest(Content.Parser, PlayerProfile.Instance.data);

        if (costToRetryLbl)
        {
            costToRetryLbl.text = costToFight.ToString();
        }

        var canFight = false;

        if (fightButton)
        {
            // Shown while free battles remain and no member is in battle, but disabled while
            // anyone holds the lock or the quest is unavailable.
            var showFight = freeBattle && !isMemberInBattle;
            fightButton.gameObject.SetActive(showFight);
            fightButton.isEnabled = questAvailable && !isMemberFighting;

            if (showFight && !isMemberInBattle && questAvailable && !isMemberFighting)
            {
                canFight = true;
            }
        }

        if (payToFightButton)
        {
            // Replaces the free button once free battles are used up; a pending paid request keeps
            // it disabled.
            var showPayToFight = !freeBattle && !isMemberInBattle;
            payToFightButton.gameObject.SetActive(showPayToFight);

            if (showPayToFight)
            {
                var enablePayToFight = questAvailable && !isMemberFighting && !isPayToFight;
                payToFightButton.isEnabled = enablePayToFight;

                foreach (var enableOnPayToFightButtonEnabledObject in enableOnPayToFightButtonEnabled)
                {
                    enableOnPayToFightButtonEnabledObject.SetActive(enablePayToFight);
                }

                if (enablePayToFight)
                {
                    canFight = true;
                }
            }
        }

        if (watchLiveButton)
        {
            // Watching live is offered only while the lock holder is actually in a battle.
            watchLiveButton.gameObject.SetActive(isMemberInBattle);
        }

        if (enableOnFightButtonsDisabled)
        {
            enableOnFightButtonsDisabled.SetActive(isMemberFighting && !isMemberInBattle);
        }
        
        if (lockedQuest)
        {
            lockedQuest.SetActive(!questAvailable);
        }

        foreach (var obj in enableIffCanPressButtons)
        {
            obj.SetActive(canFight);
        }
    }

    private void FriendInBattleChanged(string friendId)
    {
        // Refreshes the buttons as soon as the lock holder enters or leaves battle, instead of
        // waiting for the next tick.
        if (isMemberFighting)
        {
            var clan = ClanManager.Instance.clan;
            if (clan.clanQuestCurrentUser == friendId)
            {
                RecalculateFightButtonsState();
            }
        }
    }

    private static bool IsMemberFighting(Clan clan)
    {
        // The lock counts as held for CLAN_BOSS_LOCK_TIME seconds after its timestamp. With 420, a
        // lock set 100 seconds ago is held and one set 500 seconds ago is not, and a lock stamped
        // in the future also counts as held.
        var lockTimeSpan = TimeSpan.FromSeconds(CLAN_BOSS_LOCK_TIME);
        return (CurrentServerTime.Instance.now() - clan.clanQuestLock) <= lockTimeSpan;
    }

    IEnumerator UpdateTime()
    {
        // Runs until stopped; each tick also picks up lock expiry and changes in battles used.
        while(true)
        {
            yield return new WaitForSeconds(0.5f);

            UpdateQuestRemainingTime();
            RecalculateFightButtonsState();
        }
    }

    private void UpdateQuestRemainingTime()
    {
        if(ClanManager.Instance.clan != null)
        {
            var quest = ClanManager.Instance.clan.clanQuest;
            if(quest != null)
            {
                if (!questStarted)
                {
                    if (CurrentServerTime.Instance.now() < quest.started)
                    {
                        string lockTimeString = UtilsTimeString.GetRemainingTimeString(quest.started);
                        if (labelQuestStartTimer)
                        {
                            labelQuestStartTimer.text = lockTimeString;
                        }
                    }
                    else
                    {
                        //SYNCH: force a Sync
                        var clan = ClanManager.Instance.clan;
                        // questStarted is not changed here, so this request repeats on every tick
                        // until a later FillFields marks the quest started.
                        ClientSession.instance.Send("ClanLoadPlayer", clan.info.id);
                    }
                }
                else
                {
                    bool finishReached;
                    string end_quest = UtilsTimeString.GetRemainingTimeString(quest.finished, out finishReached);
                    if(Content.BossFights.ContainsKey(quest.id))
                    {
                        var boss = Content.BossFights[quest.id];

                        if(Content.UnitsData.ContainsKey(boss.boss))
                        {
                            if(timerLbl)
                                timerLbl.text = LocUtils.Localize("TID_CLAN_BOSSFIGHT_END", end_quest);
                        }
                    }

                    // Once the end time passes, a reload is requested on every tick while the
                    // quest is still loaded.
                    if (finishReached)
                    {
                        //SYNCH: force a Sync
                        var clan = ClanManager.Instance.clan;
                        ClientSession.instance.Send("ClanLoadPlayer", clan.info.id);
                    }
                }
            }
        }
    }

    void DoBossFightStart(bool payToFight)
    {
        // Kept until the reply arrives, so StartClanQuest knows whether to charge for the retry.
        isPayToFight = payToFight;
        // Attached before sending so the reply cannot be missed; StartClanQuest detaches it when
        // the ClanQuestStart reply arrives.
        ClientSession.instance.OnMessage += StartClanQuest;
        ClientSession.instance.Send("ClanQuestStart");
    }

    private IEnumerator WaitForBattleEffect()
    {
        isBattleEffectFinished = false;
        yield return new WaitForSeconds(1.0f);
        isBattleEffectFinished = true;
    }

    private int GetBattleIndex()
    {
        var numberOfBattleAlreadyUsed = PlayerProfile.Instance.data.clanQuestBattles;
        var totalAmountOfFreeBattles = CLAN_BOSS_FREE_BATTLES;

        // The counter about to be spent: with 3 free battles it is 2 when 0 are used and 0 when 2
        // are used, and -1 once all are used, which callers skip.
        var indexToRemove = totalAmountOfFreeBattles - numberOfBattleAlreadyUsed - 1;

        return indexToRemove;
    }

    public void BossFightWatch()
    {
        // Spectates the member who currently holds the clan quest lock.
        SpectatorGameClient.StartSpectateUser(ClanManager.Instance.clan.clanQuestCurrentUser);
    }

    public void BossFightStart()
    {
        // The counter tween and effect for the battle being used play before the request, and
        // StartClanQuest reverses them if the server refuses.
        if (battleEffects != null)
        {
            var indexToRemove = GetBattleIndex();

            if (indexToRemove >= 0 && indexToRemove < battleEffects.Length)
            {
                battleEffects[indexToRemove].SetActive(true);
            }

            if (indexToRemove >= 0 && indexToRemove < battleCounter.Length)
            {
                var tween = battleCounter[indexToRemove].GetComponentInChildren<TweenScale>(true);
                if (tween)
                {
                    tween.enabled = true;
                    tween.ResetToBeginning();
                    tween.PlayForward();
                }
            }            
        }
        DoBossFightStart(false);
    }

    public void PayToFight()
    {
        // Disabled at once; if the gem check fails, the still-running UpdateTime loop re-enables
        // it on its next tick.
        payToFightButton.isEnabled = false;

        var player = PlayerProfile.Instance.data;
        int costToFight = Model.Clans.CostToFightQuest(Content.Parser, PlayerProfile.Instance.data);

        // If the cost exceeds the gems held, the no-gems panel opens and nothing is sent or
        // tracked.
        if (costToFight > player.gems)
        {
            DynamicPanelsController.Instance.showPanelNoGems();
            return;
        }

        if (goToBattleAfterPaying)
        {
            if (IsMemberFighting(ClanManager.Instance.clan))
            {
                // It is possible the player is pressing the "pay-to-retry" button just as another member
                // starts fighting the boss. A few UI elements might have not been correctly updated, so
                // the UI refreshes and the player can no longer "pay-to-retry" at this moment
                RecalculateFightButtonsState();
            }
            else
            {
                // Stopped so the loop cannot rewrite button state while the paid request is
                // pending; StartClanQuest restarts it only on failure.
                if(updateCoroutine != null) 
                    StopCoroutine(updateCoroutine);
                DoBossFightStart(true);
            }
        }

        // Recorded on every path that passed the gem check.
        TrackPayToFight(costToFight);
    }

    private static void TrackPayToFight(int costToFight)
    {
        var quest = ClanManager.Instance.clan.clanQuest;

        // Records both a gem spend and a purchase transaction, each tagged with the quest id and
        // the clan_quest_fight key.
        TrackingClient.trackSpendCurrency("gems", costToFight, TRACKING_PAY_TO_FIGHT_KEY, quest.id, string.Empty);
        TrackingClient.trackTransaction(quest.id, TRACKING_PAY_TO_FIGHT_KEY,
            "PURCHASE", Tracking.Product(), Tracking.ProductFromGems(costToFight));
    }

    void StartClanQuest(Message m)
    {
        // Every session message reaches this handler while it is attached, and only ClanQuestStart
        // replies are handled.
        if(m.Type == "ClanQuestStart")
        {
            ClientSession.instance.OnMessage -= StartClanQuest;

            // The first integer of the reply is the server's result code.
            var code = (Model.Clans.QuestRequestResult)m.GetInt(0); 

            if(ClanManager.Instance && ClanManager.Instance.clan != null && ClanManager.Instance.clan.clanQuest != null)
            {
                var clanQuest = ClanManager.Instance.clan.clanQuest;

                if (code == Model.Clans.QuestRequestResult.OK)
                {
                    GameManager.NextGameMode = Common.EGameMode.ClanBoss;

                    // The battle config holds only the local player; its scene comes from the boss
                    // fight below.
                    BattleConfig bc = BattleConfigurator.CreateConfig(PlayerProfile.Instance.data.AsSingleElement(), Content.Parser);
                    if (Content.BossFights.ContainsKey(clanQuest.id))
                    {
                        var boss = Content.BossFights[clanQuest.id];
                        bc.sceneId = boss.scene;
                        if (isPayToFight)
                        {
                            isPayToFight = false;
                            // The retry is charged only after the server has accepted the start:
                            // the server is told, and the local profile is updated using the
                            // server time.
                            ClientSession.instance.Send("ClanQuestPayToFight");
                            Model.Clans.PayToRetryQuest(Content.Parser, PlayerProfile.Instance.data,
                                CurrentServerTime.Instance.now());
                        }

                        // The battle launches once isBattleEffectFinished is true.
                        StartCoroutine(LaunchBattleAfterEffect(bc));
                    }
                    else
                    {
                        Debug.LogErrorFormat("The clan pointed to unknown boss fight \"{0}\"", clanQuest.id);
                    }
                }
                else
                {
                    // On failure this undoes what BossFightStart played on the counter and effect.
                    if (battleCounter != null)
                    {
                        var indexToRemove = GetBattleIndex();

                        if (indexToRemove >= 0 && indexToRemove < battleCounter.Length)
                        {
                            var tween = battleCounter[indexToRemove].GetComponent<TweenScale>();
                            if (tween)
                            {
                                tween.PlayReverse();
                            }
                        }

                        if (indexToRemove >= 0 && indexToRemove < battleEffects.Length)
                        {
                            battleEffects[indexToRemove].SetActive(false);
                        }
                    }

                    Debug.LogWarning("StartClanQuest: Server replied with error: " + code);

                    // Only a failed paid request needs the loop back, because only PayToFight
                    // stopped it.
                    if (isPayToFight)
                    {
                        isPayToFight = false;
                        if (isEnabled)
                        {
                            // OnEnable may have started a loop while the request was pending.
                            if (updateCoroutine != null)
                                StopCoroutine(updateCoroutine);
                            updateCoroutine = StartCoroutine(UpdateTime());
                        }
                    }
                }
            }
            else
            {
                Debug.LogError("StartClanQuest: Clan not loaded or no quest available");
            }
        }
    }
    
    private IEnumerator LaunchBattleAfterEffect(BattleConfig battleConfig)
    {
        // Waits one frame at a time while the battle effect is still running.
        while (!isBattleEffectFinished)
        {
            yield return null;
        }

        // Launches the fight in a private room named by FightLauncher.
        FightLauncher.LaunchOnRoom(FightLauncher.PrivateRoomName(), string.Empty, battleConfig, true);
    }
}
