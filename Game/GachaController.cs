/*
 * Runs the box-opening screen: it shows the player's queued boxes from the profile, and when a box
 * is dragged open it removes the first box locally, sends a "GachaThrow" request and starts a
 * timeout. A "GachaAnswer" message then applies the rewards to the local profile, fires animator
 * triggers, places one reward object per anchor with an info widget, and sends tracking events. A
 * tap, click or hero-unlock button calls Advance, which ends the round only when rewards were
 * received and isPlaying is set; EndRewardsProcess then resets the animator, refreshes the box
 * display and requests a profile update. If no answer arrives in time, AbortGachaOpen plays the
 * end animation and ends the round instead. The static isPlaying flag keeps opens from
 * overlapping, and waitingForPrevReward holds back the next reward display until TokensReceived is
 * called.
 */
using System.Collections;
using System.Collections.Generic;
using Common;
using InGame.Utils;
using Lanes;
using Model;
using ServiceMessages;
using UnityEngine;
using GameObject = UnityEngine.GameObject;
using System.Linq;

public class GachaController : MonoBehaviour
{
    /// <summary>
    /// Animator for the 3D box; triggers on it are only set or reset when animHasParam reports that
    /// the parameter exists in its controller.
    /// </summary>
    public Animator gatcha3d;
    /// <summary>
    /// UI slots for the queued boxes; ChangeBoxesImages reads indices 0 to 2, so at least three
    /// entries are needed.
    /// </summary>
    public GameObject[] boxes;
    public UILabel title;
    public UILabel boxesNum;
    public GameObject arrow;
    public GameObject dragToOpen;
    public GameObject boxesUI;
    public GameObject dragDropRoot;
    public GatchaBoxDragDropItem gatchaBoxDragDrop;
    /// <summary>
    /// Cross-fade duration in seconds when switching between the "empty" and "empty_over" states
    /// during a drag.
    /// </summary>
    public float boxRotateAccelerationTime = 0.5f;
    public GameObject widgetPrefabMaterials;
    public GameObject widgetPrefabGems;
    public GameObject widgetPrefabTokens;
    public GameObject epicFxPrefab;
    /// <summary>
    /// Created by ChangeBoxMesh only for "ChestEpic" boxes, kept inactive until the open or the
    /// explode moment, and released by DestroyEpicFx.
    /// </summary>
    private GameObject epicFx;
    /// <summary>
    /// When true, DestroyEpicFx lets an AutoDestroyOnProjectileImpact component remove the effect
    /// instead of destroying it at once.
    /// </summary>
    public bool waitForEpicFxParticles;
    [Comment ("They are picked at random when releasing rewards.")]
    public Transform[] rewardAnchors = new Transform[0];
    [Comment ("If false, show when box starts spinning")]
    public bool showEpicFxOnBoxExplode;
    /// <summary>
    /// Info widgets created for the displayed rewards; CleanRewards destroys every one that still
    /// exists.
    /// </summary>
    private List<GameObject> widgetsToDestroy = new List<GameObject>();
    private GameObject prize;
    private GameObject newUnitUnlocked;
    /// <summary>
    /// Most recent parsed answer; ShowRewards reads it after any waits.
    /// </summary>
    private GachaAnswer gachaAnswer;
    public GameObject tap_to_continue;
    /// <summary>
    /// Copied into boxOpenWait when a box is thrown, so rewards appear no sooner than this many
    /// seconds after the throw.
    /// </summary>
    public float minimumWaitBoxOpen = 1f;
    public GameObject gatcha_box;
    public GameObject gatcha_scene;
    public GameObject panelGatcha;
    /// <summary>
    /// Id of the box being opened, set in OpenBoxCoroutine and passed to every tracking call.
    /// </summary>
    private string boxId;

    //BOX ANIMATION
    public Collider endpos_collider;

    [Comment ("When the component is enabled, the tweens of this group are set to the end state, and then disabled")]
    public int[] resetTweenIds = { 40 };

    public GameObject panelNewHeroUnlocked;
    public UILabel lbl_newHeroUnlocked;
    public Transform rewardHeroUnlockAnchor;
    /// <summary>
    /// Static, so it is shared by every instance: set when an open starts, and cleared only by
    /// ProfileLoaded or OnDestroy. OpenBoxCoroutine waits while it is set, and RewardsReady
    /// requires it.
    /// </summary>
    public static bool isPlaying;
    /// <summary>
    /// Counts down every frame in Update and may go negative; only a positive remainder delays
    /// ShowRewards.
    /// </summary>
    private float boxOpenWait;
    /// <summary>
    /// Hero id from the last answer, kept so HeroUnlockViewNow can open that hero after Advance has
    /// cleared it.
    /// </summary>
    private string heroUnlock;
    private AnimHasParam animHasParam = new AnimHasParam ();

    /// <summary>
    /// Starts true; set false when a box is thrown and at the end of a round, and true again once
    /// ShowRewards runs, so Advance does nothing while an answer is pending.
    /// </summary>
    private bool rewardsReceived = true;
    /// <summary>
    /// Set by ShowRewards and cleared only by TokensReceived; a later ShowRewards waits until then
    /// before showing anything.
    /// </summary>
    private bool waitingForPrevReward = false;
    /// <summary>
    /// Becomes true only after the session reports connected; OnDestroy removes the Messenger
    /// listeners only when it is set.
    /// </summary>
    private bool initialized = false;

    /// <summary>
    /// Seconds to wait for a "GachaAnswer"; a value of zero or less turns the timeout off in
    /// Update.
    /// </summary>
    public float gachaTimeOutTime = 7f;
    /// <summary>
    /// Seconds between the abort animation and EndRewardsProcess.
    /// </summary>
    public float gachaAbortResetTime = 2f;
    /// <summary>
    /// -1 means no request is pending; it is set to gachaTimeOutTime on a throw and reset to -1
    /// when the answer arrives.
    /// </summary>
    private float timeOut = -1f;

    /// <summary>
    /// Set in Awake, so the most recently awakened controller is the one exposed.
    /// </summary>
    public static GachaController Instance { get; private set; }

    /// <summary>
    /// Empty and EmptyOver are full-path state hashes compared against fullPathHash; the rest are
    /// parameter-name hashes used with SetTrigger and ResetTrigger.
    /// </summary>
    internal static class AnimHash
    {
        internal static readonly int Empty = Animator.StringToHash ("Base Layer.empty");
        internal static readonly int EmptyOver = Animator.StringToHash ("Base Layer.empty_over");
        internal static readonly int IsPlaying = Animator.StringToHash ("isPlaying");
        internal static readonly int OpenBox = Animator.StringToHash ("isOpening");
        internal static readonly int NewHero = Animator.StringToHash ("NewHero");
        internal static readonly int RegularReward = Animator.StringToHash ("Rewards");
        internal static readonly int End = Animator.StringToHash ("End");
    }

    /// <summary>
    /// Caches which trigger parameters the box animator defines, so the code that checks these
    /// flags only touches parameters that exist.
    /// </summary>
    internal class AnimHasParam
    {
        internal bool IsPlaying { get; private set; }
        internal bool OpenBox { get; private set; }
        internal bool NewHero { get; private set; }
        internal bool RegularReward { get; private set; }
        internal bool End { get; private set; }

        /// <summary>
        /// Each flag is true when any parameter's name hash matches. It runs once in Awake, so a
        /// controller assigned later is not reflected.
        /// </summary>
        internal void Set (Animator animator)
        {
            IsPlaying = animator.parameters.FirstOrDefault (a => a.nameHash == AnimHash.IsPlaying) != null;
            OpenBox = animator.parameters.FirstOrDefault (a => a.nameHash == AnimHash.OpenBox) != null;
            NewHero = animator.parameters.FirstOrDefault (a => a.nameHash == AnimHash.NewHero) != null;
            RegularReward = animator.parameters.FirstOrDefault (a => a.nameHash == AnimHash.RegularReward) != null;
            End = animator.parameters.FirstOrDefault (a => a.nameHash == AnimHash.End) != null;
        }
    }

    /// <summary>
    /// Sampling at factor 1 puts each tween of the listed groups in its end state, and disabling it
    /// stops it from playing on from there. GetComponentsInChildren without arguments skips
    /// inactive children.
    /// </summary>
    public void ResetTweens ()
    {
        foreach (var tween in gameObject.GetComponentsInChildren<UITweener> ().Where (tween => resetTweenIds.Contains (tween.tweenGroup))) {
            tween.Sample (1f, false);
            tween.enabled = false;
        }
    }

    /// <summary>
    /// The timeout only counts while both values are positive. For example, with gachaTimeOutTime 7
    /// the throw sets timeOut to 7; if no answer comes, it crosses zero after about 7 s and
    /// AbortGachaOpen starts once, because timeOut then stays at or below zero.
    /// </summary>
    void Update ()
    {
        boxOpenWait -= Time.deltaTime;
        if (gachaTimeOutTime > 0 && timeOut > 0) {
            timeOut -= Time.deltaTime;
            if (timeOut <= 0)
                StartCoroutine (AbortGachaOpen ());
        }
    }

    /// <summary>
    /// Asks for a fresh profile, plays the regular-reward and end triggers, replays tween group 40,
    /// waits gachaAbortResetTime and ends the round. isPlaying is left as it is here; ProfileLoaded
    /// is what clears it.
    /// </summary>
    IEnumerator AbortGachaOpen ()
    {
        // Request profile update.
        Lanes.ClientSession.instance.Send ("ProfileRequest", new object[0]);
        Messenger<bool>.Broadcast (MessengerEventsEnum.UPDATE_INVENTORY_NOTIFICATIONS, true);

        Debug.LogErrorFormat ("Gacha timed out after {0} seconds without receiving a response.", gachaTimeOutTime);
        if (animHasParam.RegularReward) {
            gatcha3d.SetTrigger (AnimHash.RegularReward);
        }
        if (animHasParam.End) {
            gatcha3d.SetTrigger (AnimHash.End);
        }

        PlayTweens.ResetAndPlay (gameObject, 40);
        yield return new WaitForSeconds (gachaAbortResetTime);
        EndRewardsProcess ();
    }

    /// <summary>
    /// True only after an answer has been shown while an open is in progress; Advance uses it to
    /// decide whether a tap ends the round.
    /// </summary>
    public bool RewardsReady
    {
        get
        {
            return (rewardsReceived && isPlaying);
        }
    }

    /// <summary>
    /// animHasParam.Set reads gatcha3d here, so the animator must be assigned before the component
    /// awakes.
    /// </summary>
    void Awake ()
    {
        Instance = this;
        animHasParam.Set (gatcha3d);
    }

    /// <summary>
    /// Listeners are added at once, but tap_to_continue is hidden and initialized set only after
    /// ClientSession reports connected, polling once per frame.
    /// </summary>
    IEnumerator Start ()
    {
        arrow.SetActive (false);
        InitGatcha ();
        UpdateThrows ();
        Messenger.AddListener (MessengerEventsEnum.GACHA_BOX_TAP, BoxTapCallBack);
        Messenger.AddListener (MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);

        while (!ClientSession.IsConnected) {
            yield return null;
        }

        tap_to_continue.SetActive (false);
        initialized = true;
    }

    /// <summary>
    /// Refreshes the box display and tweens each time the screen is shown; the OnMessage
    /// subscription is undone in OnDisable.
    /// </summary>
    void OnEnable ()
    {
        UpdateThrows ();
        ChangeBoxMesh ();
        ResetTweens ();
        ClientSession.instance.OnMessage += OnMessage;
    }

    void OnDisable ()
    {
        ClientSession.instance.OnMessage -= OnMessage;
        Messenger<bool>.Broadcast (MessengerEventsEnum.UPDATE_INVENTORY_NOTIFICATIONS, true);
    }

    /// <summary>
    /// On "GachaAnswer", passing interactable false keeps the box from being dragged while rewards
    /// show, old rewards are cleared, and timeOut is reset so the abort does not fire.
    /// </summary>
    void OnMessage (Message m)
    {
        if (m.Type == "GachaAnswer") {
            gachaAnswer = new GachaAnswer ();
            gachaAnswer.ParseFromMessage (m);
            UpdateThrows (0, true, false);
            arrow.SetActive (false);
            CleanRewards ();
            StartCoroutine (ShowRewards ());
            timeOut = -1f;
        } else if (m.Type == "Beeping.BeepReward") {
            StartCoroutine (RefreshAfterOneFrame ());
        }
    }

    /// <summary>
    /// Waits for the end of the frame, then rebuilds the box slots, the 3D box mesh and the tweens
    /// from the profile.
    /// </summary>
    private IEnumerator RefreshAfterOneFrame ()
    {
        yield return new WaitForEndOfFrame ();
        UpdateThrows ();
        ChangeBoxMesh ();
        ResetTweens ();
    }

    /// <summary>
    /// Shows one answer: waits out the minimum open time and any earlier reward still on screen,
    /// applies the rewards to the profile, sets the animator path, places the reward objects and
    /// tracks the open.
    /// </summary>
    IEnumerator ShowRewards ()
    {
        // For example, with minimumWaitBoxOpen 1 and an answer 0.3 s after the throw, boxOpenWait
        // is about 0.7 and the coroutine waits that long.
        if (boxOpenWait > 0) {
            yield return new WaitForSeconds (boxOpenWait);
        }

        // Polls each frame until TokensReceived releases the previous reward, then claims the flag
        // for this one.
        while (waitingForPrevReward)
            yield return null;
        waitingForPrevReward = true;

        PlayTweens.ResetAndPlay (gameObject, 40);
        if (epicFx && showEpicFxOnBoxExplode)
            epicFx.SetActive (true);
        // Together with isPlaying this makes RewardsReady true, so the next tap can end the round.
        rewardsReceived = true;

        if (gatchaBoxDragDrop) {
            gatchaBoxDragDrop.interactable = true;
        }

        // With no rewards in the answer, only the tweens and flags above change.
        if (gachaAnswer != null && gachaAnswer.rewards != null) {
            // The rewards are applied to the local profile before the widgets are built, so their
            // total amounts already include this answer.
            var rewards = Bundle.Pack (gachaAnswer.rewards);
            Profile.Reward (rewards, PlayerProfile.Instance.data, Content.Parser, "");

            if (gatcha3d) {
                if (animHasParam.OpenBox) {
                    gatcha3d.SetTrigger (AnimHash.OpenBox);
                }
                if (animHasParam.End) {
                    gatcha3d.ResetTrigger (AnimHash.End);
                }
            }

            // Only the first hero unlock gets the hero panel and the NewHero trigger; otherwise
            // the RegularReward trigger is used, and the other trigger of the pair is reset.
            if (rewards.heroUnlocks.Count > 0) {
                DynamicPanelsController.Instance.showHero3D (rewards.heroUnlocks [0], true);
                ShowHeroUnlock (rewards.heroUnlocks [0]);

                if (animHasParam.NewHero) {
                    gatcha3d.SetTrigger (AnimHash.NewHero);
                }
                if (animHasParam.RegularReward) {
                    gatcha3d.ResetTrigger (AnimHash.RegularReward);
                }
            } else {
                if (animHasParam.RegularReward) {
                    gatcha3d.SetTrigger (AnimHash.RegularReward);
                }
                if (animHasParam.NewHero) {
                    gatcha3d.ResetTrigger (AnimHash.NewHero);
                }
            }

            var rewardList = rewards.Unpack ();
            var numReward = 0;
            // A shuffled order of the first min(rewards, anchors) anchor indices. With 5 rewards
            // and 3 anchors it is a permutation of 0, 1, 2 and the loop stops after three placed
            // rewards; with 2 rewards and 4 anchors only two of the four anchors are used.
            var anchorOrder = Enumerable.Range (0, System.Math.Min (rewardList.Count, rewardAnchors.Length)).Shuffle (new System.Random ()).ToArray ();
            foreach (var reward in rewardList) {
                GameObject widget;
                GameObject instantiated = InstantiateReward (reward, rewards.heroUnlocks, out widget);
                // Rewards that produce no object don't use up an anchor index.
                if (instantiated == null)
                    continue;

                Transform anchor = rewardAnchors [anchorOrder [numReward]];
                instantiated.transform.SetParent (anchor, false);

                // An optional CopyComponents on the anchor copies its components onto the placed
                // reward.
                var copy = anchor.GetComponent<CopyComponents> ();
                if (copy != null)
                    copy.CopyTo (instantiated);

                if (widget != null)
                    widgetsToDestroy.Add (widget);

                // Stops once every anchor holds a reward.
                if (++numReward >= rewardAnchors.Length)
                    break;
            }

            // TRACKING
            {
                // Profile data already includes this answer's rewards, so gacha_unlocker_throws is
                // read after the update.
                var playerData = PlayerProfile.Instance.data;
                TrackingClient.trackReward (rewards, "gacha_throw", boxId);
                foreach (var hu in rewards.heroUnlocks) {
                    TrackingClient.trackUnlockUnit (hu, boxId);
                    TrackingClient.trackEvent ("heroUnlock", Tracking.Params("characterID", hu, "unlockCounter", playerData.gacha_unlocker_throws), true);
                }
                TrackingClient.trackCustomEvent("open_box", new Dictionary<string, string>()
                                                {   
                                                    {"box_type", boxId},
                                                    {"user_level", Profile.GetLevel(playerData, Content.Parser).ToString()}
                                                }, null);

                var trackData = Tracking.Params("boxType", boxId, "reward", Tracking.RewardFromBundle (boxId, rewards),
                    "unlockCounter", playerData.gacha_unlocker_throws,
                    "activityBonus", (int) Model.Gacha.GetActivityBonus(playerData, Content.Parser, CurrentServerTime.Instance.now())
                );
                if (rewards.heroUnlocks.Count > 0)
                    trackData.Add ("characterID", rewards.heroUnlocks [0]);
                TrackingClient.trackEvent ("openBox", trackData, true);

                TrackingClient.trackTransaction ("gacha_throw", boxId, "TRADE", Tracking.ProductFromBundle(rewards), Tracking.ProductFromGachas(boxId, 1), null);
            }
            // END TRACKING
        }
    }

    /// <summary>
    /// Resets the static flag so a later controller isn't left waiting in OpenBoxCoroutine.
    /// </summary>
    void OnDestroy ()
    {
        isPlaying = false;
        if (initialized) {
            Messenger.RemoveListener (MessengerEventsEnum.GACHA_BOX_TAP, BoxTapCallBack);
            Messenger.RemoveListener (MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
        }
    }

    /// <summary>
    /// Shows the arrow, restores the animator speed and sets the drag prompt; UpdateThrows called
    /// right after may override the arrow and title.
    /// </summary>
    public void InitGatcha ()
    {
        if (arrow)
            arrow.SetActive (true);
        if (gatcha3d)
            gatcha3d.speed = 1f;
        if (title)
            title.text = LocUtils.Localize ("TID_GATCHA_DRAG_MAGICBOX");
    }

    private void BoxTapCallBack ()
    {
        Advance ();
    }

    private void ProfileLoaded ()
    {
        isPlaying = false;
    }

    /// <summary>
    /// Returns true and ends the round only when RewardsReady holds; every tap, click and
    /// hero-panel button goes through here.
    /// </summary>
    public bool Advance ()
    {
        if (RewardsReady) {
            EndRewardsProcess ();

            return true;
        }
        return false;
    }

    void OnClick ()
    {
        Advance ();
    }

    /// <summary>
    /// Shows the unlock panel and loads the hero's altar object under rewardHeroUnlockAnchor. The
    /// label text defaults to the altar title, and the Invoker check is made after the titan check,
    /// so it wins if both match.
    /// </summary>
    void ShowHeroUnlock (string heroUnlock)
    {
        this.heroUnlock = heroUnlock;
        if (panelNewHeroUnlocked) {
            panelNewHeroUnlocked.SetActive (true);
            if (lbl_newHeroUnlocked) {
                var tid = "TID_UNLOCK_ALTAR_TITLE";
                if (Content.UnitsData [heroUnlock].category.IsTitan ())
                    tid = "TID_TIER_TITAN_UNLOCKED";
                if (Content.UnitsData [heroUnlock].category == UnitCategory.Invoker)
                    tid = "TID_TIER_TOTEM_UNLOCKED";

                lbl_newHeroUnlocked.text = LocUtils.Localize (tid);
            }
        }
        if (tap_to_continue) {
            tap_to_continue.SetActive (false);
        }

        var invoker = MainMenuCamera.instance.LoadNewUnlockedHeroAltarObj (heroUnlock, rewardHeroUnlockAnchor);
        var copy = rewardHeroUnlockAnchor.GetComponent<CopyComponents> ();
        if (copy != null)
            copy.CopyTo (invoker);
    }

    /// <summary>
    /// Closes a round. Every trigger is reset except End, which is set, so the animator leaves the
    /// reward states. rewardsReceived goes false so further taps do nothing until the next answer,
    /// and a profile update is requested. isPlaying is not cleared here.
    /// </summary>
    void EndRewardsProcess ()
    {
        DestroyEpicFx ();
        heroUnlock = string.Empty;
        rewardsReceived = false;

        if (panelNewHeroUnlocked) {
            panelNewHeroUnlocked.SetActive (false);
        }

        if (gatcha3d) {
            if (animHasParam.IsPlaying) {
                gatcha3d.ResetTrigger (AnimHash.IsPlaying);
            }
            if (animHasParam.OpenBox) {
                gatcha3d.ResetTrigger (AnimHash.OpenBox);
            }
            if (animHasParam.RegularReward) {
                gatcha3d.ResetTrigger (AnimHash.RegularReward);
            }
            if (animHasParam.NewHero) {
                gatcha3d.ResetTrigger (AnimHash.NewHero);
            }
            if (animHasParam.End) {
                gatcha3d.SetTrigger (AnimHash.End);
            }
        }

        if (title)
            title.text = string.Empty;

        // Fades the arrow back in; OpenBoxCoroutine faded it to zero.
        TweenAlpha.Begin (arrow, 1f, 1f);

        if (dragToOpen)
            dragToOpen.SetActive (true);

        Destroy (prize);
        Destroy (newUnitUnlocked);

        UpdateThrows ();
        ChangeBoxMesh ();

        if (tap_to_continue) {
            tap_to_continue.SetActive (false);
        }
        LabelsManager.instance.UpdateHeader ();
        Messenger.Broadcast (MessengerEventsEnum.REWARD_OBTAINED);

        // Request profile update.
        Lanes.ClientSession.instance.Send ("ProfileRequest", new object[0]);
        Messenger<bool>.Broadcast (MessengerEventsEnum.UPDATE_INVENTORY_NOTIFICATIONS, true);
    }

    /// <summary>
    /// Destroys the children of every reward anchor and of the hero anchor, plus every stored
    /// widget that still exists; the Where filters drop null or destroyed objects.
    /// </summary>
    private void CleanRewards ()
    {
        foreach (var anchor in rewardAnchors.Union (rewardHeroUnlockAnchor.AsSingleElement ()).Where (o => o)) {
            NGUITools.DestroyChildren (anchor);
        }

        foreach (var widget in widgetsToDestroy.Where(o => o))
            Destroy(widget);
    }
    
    /// <summary>
    /// Frees the slot claimed by ShowRewards, letting a waiting ShowRewards continue.
    /// </summary>
    public void TokensReceived ()
    {
        CleanRewards ();

        waitingForPrevReward = false;

        Messenger<bool>.Broadcast (
            MessengerEventsEnum.UPDATE_INVENTORY_NOTIFICATIONS, true);
    }

    /// <summary>
    /// Treats each unpacked bundle as one reward and checks categories in the order materials,
    /// tokens, clan coins, gems, looking only at the first entry of each list. An entry named
    /// "None" counts as empty, and with nothing matched both the result and the widget are null.
    /// </summary>
    GameObject InstantiateReward (Bundle bundle, List<string> unlockedHeroes, out GameObject widget)
    {
        if (bundle.materials.Count > 0 && bundle.materials [0].id != "None") {
            return InstantiateRewardMaterial (bundle, out widget);
        }
        if (bundle.tokens.Count > 0 && bundle.tokens [0].id != "None") {
            return InstantiateRewardToken (bundle, unlockedHeroes, out widget);
        }
        if (bundle.clanCoins.Count > 0 && bundle.clanCoins [0].type != "None") {
            return InstantiateRewardClanCoins (bundle, out widget);
        }
        if (bundle.gems > 0) {
            return InstantiateRewardGems (bundle, out widget);
        }
        widget = null;
        return null;
    }

    GameObject InstantiateRewardGems (Bundle bundle, out GameObject widget)
    {
        var path = "Gatcha/Gems/Gem";
        // Reward objects are loaded from Resources paths under "Gatcha/".
        GameObject originalGO = Instantiate (Resources.Load (path)) as GameObject;
        if (originalGO) {
            originalGO.name = "Gem";
            if (widgetPrefabGems) {
                widget = NGUITools.AddChild (this.gameObject, widgetPrefabGems);
                // The info widget is parented to this object. Each optional label is only filled
                // when it is assigned, and the total is read from the profile after the reward was
                // applied.
                var gachaInfo = widget.GetComponent<GachaRewardInfo> ();
                gachaInfo.rewardObject = originalGO;
                gachaInfo.name = "Gem_tooltip";
                if (gachaInfo.newNotification)
                    gachaInfo.newNotification.SetActive (false);
                if (gachaInfo.amount)
                    gachaInfo.amount.text = bundle.gems.ToString ();
                if (gachaInfo.rewardType)
                    gachaInfo.rewardType.gameObject.SetActive (false);
                if (gachaInfo.rewardName)
                    gachaInfo.rewardName.text = LocUtils.Localize ("TID_GEMS");
                if (gachaInfo.description)
                    gachaInfo.description.gameObject.SetActive (false);
                if (gachaInfo.totalAmount)
                    gachaInfo.totalAmount.text = PlayerProfile.Instance.data.gems.ToString ();
                if(gachaInfo.sprite)
                    gachaInfo.sprite.gameObject.SetActive(false);

                gachaInfo.DisableTooltip ();

                var progressionInfo = widget.GetComponent<GachaProgressionInfo>();
                progressionInfo.InitProgressionOthersInfo(PlayerProfile.Instance.data.gems, bundle.gems);
            } else {
                widget = null;
            }
            return originalGO;
        } else {

            Debug.LogError ("Resource not found: " + path);
            widget = null;
            return null;
        }
    }

    /// <summary>
    /// Picks the unit whose id matches the token, using FirstInOrder by its order value, and
    /// chooses the prefab and label by rarity. Any rarity other than Rare or Epic uses the common
    /// token.
    /// </summary>
    GameObject InstantiateRewardToken (Bundle bundle, List<string> unlockedHeroes, out GameObject widget)
    {
        var token = bundle.tokens [0];

        var unit = Content.UnitsData.Values.Where (u => u.id == token.id).FirstInOrder (u => u.order);
        var path = string.Empty;
        var rarity = unit.rarity;
        var rewardName = string.Empty;
        switch (rarity) {
            case Rarity.Rare:
                path = "Gatcha/Tokens/Token_Rare";
                rewardName = LocUtils.Localize ("TID_TOKEN_RARE");
                break;
            case Rarity.Epic:
                path = "Gatcha/Tokens/Token_Epic";
                rewardName = LocUtils.Localize ("TID_TOKEN_EPIC");
                break;
            default:
                path = "Gatcha/Tokens/Token_common";
                rewardName = LocUtils.Localize ("TID_TOKEN_COMMON");
                break;
        }
        GameObject originalGO = Instantiate (Resources.Load (path)) as GameObject;
        if (originalGO) {
            originalGO.name = "Token_" + unit.id;
            // The child named "token" gets the unit's circular avatar mapped onto its material.
            Transform icon = originalGO.transform.FindChild ("token");
            if (icon) {
                ChangeUVtoken (icon.GetComponent ("MeshRenderer") as MeshRenderer, unit.id);
            }

            if (widgetPrefabTokens) {
                widget = NGUITools.AddChild (this.gameObject, widgetPrefabTokens);
                var gachaInfo = widget.GetComponent<GachaRewardInfo> ();
                gachaInfo.rewardObject = originalGO;
                gachaInfo.name = originalGO.name + "_tooltip";
                if (gachaInfo.newNotification)
                    gachaInfo.newNotification.SetActive (unlockedHeroes.Contains (unit.id));
                if (gachaInfo.amount)
                    gachaInfo.amount.text = token.quantity.ToString ();
                if (gachaInfo.rewardType)
                    gachaInfo.rewardType.text = rewardName;
                if (gachaInfo.rewardName)
                    gachaInfo.rewardName.text = LocUtils.Localize (unit.name);
                if (gachaInfo.description)
                    gachaInfo.description.text = LocUtils.Localize ("TID_USE_TOKENS_FOR");
                if (gachaInfo.totalAmount)
                    gachaInfo.totalAmount.text = PlayerProfile.Instance.data.tokens.First (t => t.id == token.id).quantity.ToString ();
                if (gachaInfo.sprite)
                    gachaInfo.sprite.sprite2D = unit.GetAvatarS (Avatar.Hud);

                var progressionInfo = widget.GetComponent<GachaProgressionInfo>();
                progressionInfo.InitProgressionTokensInfo(unit.id, token.quantity);
            } else {
                widget = null;
            }
            return originalGO;
        } else {

            Debug.LogError ("Resource not found: " + path);
            widget = null;
            return null;
        }
    }

    /// <summary>
    /// The prefab path is the material id under "Gatcha/GatchaMaterials/".
    /// </summary>
    GameObject InstantiateRewardMaterial (Bundle bundle, out GameObject widget)
    {
        var material = bundle.materials [0];
        var path = "Gatcha/GatchaMaterials/" + material.id;
        GameObject originalGO = Instantiate (Resources.Load (path)) as GameObject;
        if (originalGO) {
            originalGO.name = material.id;

            if (widgetPrefabMaterials) {
                widget = NGUITools.AddChild (this.gameObject, widgetPrefabMaterials);
                var gachaInfo = widget.GetComponent<GachaRewardInfo> ();
                gachaInfo.rewardObject = originalGO;
                gachaInfo.name = material.id + "_toolTip";
                if (gachaInfo.newNotification)
                    gachaInfo.newNotification.SetActive (false);
                if (gachaInfo.amount)
                    gachaInfo.amount.text = material.quantity.ToString ();
                if (gachaInfo.rewardType)
                    gachaInfo.rewardType.text = LocUtils.Localize ("TID_MATERIALS");
                // Name and description are filled only when the material id is in
                // Content.Materials; otherwise the labels keep their prefab text.
                if (Content.Materials.ContainsKey (material.id)) {
                    if (gachaInfo.rewardName)
                        gachaInfo.rewardName.text = LocUtils.Localize (Content.Materials [material.id].tid_name);
                    if (gachaInfo.description)
                        gachaInfo.description.text = LocUtils.Localize (Content.Materials [material.id].text_long);
                }
                if (gachaInfo.totalAmount)
                    gachaInfo.totalAmount.text = PlayerProfile.Instance.data.materials.First (m => m.id == material.id).quantity.ToString ();
                if (gachaInfo.sprite)
                    gachaInfo.sprite.gameObject.SetActive (false);

                var progressionInfo = widget.GetComponent<GachaProgressionInfo>();
                progressionInfo.InitProgressionOthersInfo(PlayerProfile.Instance.data.materials.First (m => m.id == material.id).quantity, material.quantity);
            } else {
                widget = null;
            }
            return originalGO;
        } else {

            Debug.LogError ("Resource not found: " + path);
            widget = null;
            return null;
        }
    }

    /// <summary>
    /// Clan coins reuse the gem widget prefab and hide its type, name and description labels.
    /// </summary>
    GameObject InstantiateRewardClanCoins (Bundle bundle, out GameObject widget)
    {
        var coin = bundle.clanCoins [0];

        var path = "Gatcha/ClanCoin/ClanCoin";
        GameObject originalGO = Instantiate (Resources.Load (path)) as GameObject;
        if (originalGO) {
            originalGO.name = coin.type;
            if (widgetPrefabGems) {
                widget = NGUITools.AddChild (this.gameObject, widgetPrefabGems);
                var gachaInfo = widget.GetComponent<GachaRewardInfo> ();
                gachaInfo.rewardObject = originalGO;
                gachaInfo.name = coin.type + "_toolTip";
                if (gachaInfo.newNotification)
                    gachaInfo.newNotification.SetActive (false);
                if (gachaInfo.amount)
                    gachaInfo.amount.text = coin.value.ToString ();
                if (gachaInfo.rewardType)
                    gachaInfo.rewardType.gameObject.SetActive (false);
                if (gachaInfo.rewardName)
                    gachaInfo.rewardName.gameObject.SetActive (false);
                if (gachaInfo.description)
                    gachaInfo.description.gameObject.SetActive(false);

                // The profile's clan-coin entry is matched by coin type; its value is the running
                // total shown and passed to the progression widget.
                var cc = PlayerProfile.Instance.data.clanCoins.First (m => m.type == coin.type);
                if (gachaInfo.totalAmount)
                    gachaInfo.totalAmount.text = cc.value.ToString ();
                if (gachaInfo.sprite)
                    gachaInfo.sprite.gameObject.SetActive (false);

                var progressionInfo = widget.GetComponent<GachaProgressionInfo>();
                progressionInfo.InitProgressionOthersInfo(cc.value, coin.value);
            } else {
                widget = null;
            }
            return originalGO;
        } else {

            Debug.LogError ("Resource not found: " + path);
            widget = null;
            return null;
        }
    }

    /// <summary>
    /// Puts a sprite's atlas texture on the material and sets scale and offset so that only the
    /// sprite's rectangle shows. Example: a 1024×512 texture with rect x 256, y 128, width 128,
    /// height 128 gives scale (0.125, 0.25) and offset (0.25, 0.25).
    /// </summary>
    void ChangeUVtoken (Renderer renderer, string heroName)
    {
        if (renderer != null && renderer.material) {
            Sprite sprite = heroName.GetUnitAvatar (Avatar.Circle);
            if (sprite && sprite.texture) {
                float width = (float) sprite.texture.width;
                float height = (float) sprite.texture.height;
                renderer.material.SetTexture ("_MainTex", sprite.texture);
                float newTextureWidth = sprite.rect.width / width;
                float newTextureHeight = sprite.rect.height / height;
                float uOffset = sprite.rect.x / width;
                float vOffset = sprite.rect.y / height;
                renderer.material.SetTextureScale ("_MainTex", new UnityEngine.Vector2 (newTextureWidth, newTextureHeight));
                renderer.material.SetTextureOffset ("_MainTex", new UnityEngine.Vector2 (uOffset, vOffset));
            }
        }
    }

    /// <summary>
    /// Switches from "empty" to "empty_over" only when the animator is in "empty" and the target
    /// state exists, starting at the current normalized time so the spin keeps its phase.
    /// </summary>
    public void OnDragOver ()
    {
        if (gatcha3d) {
            var info = gatcha3d.GetCurrentAnimatorStateInfo (0);
            if (gatcha3d.HasState (0, AnimHash.EmptyOver) && info.fullPathHash == AnimHash.Empty)
                gatcha3d.CrossFade (AnimHash.EmptyOver, boxRotateAccelerationTime, 0, info.normalizedTime);
        }
    }

    /// <summary>
    /// Reverses OnDragOver under the same conditions, with the same phase carry-over.
    /// </summary>
    public void OnDragOut ()
    {
        if (gatcha3d) {
            var info = gatcha3d.GetCurrentAnimatorStateInfo (0);
            if (gatcha3d.HasState (0, AnimHash.Empty) && info.fullPathHash == AnimHash.EmptyOver)
                gatcha3d.CrossFade (AnimHash.Empty, boxRotateAccelerationTime, 0, info.normalizedTime);
        }
    }

    public void OpenBox ()
    {
        StartCoroutine (OpenBoxCoroutine ());
    }

    /// <summary>
    /// Hides the drag prompt and blocks dragging, then waits until no other open is in progress
    /// before claiming isPlaying. It removes the first queued box from the profile before the
    /// server answers, so the profile must hold at least one box; UpdateThrows blocks dragging when
    /// it holds none.
    /// </summary>
    IEnumerator OpenBoxCoroutine ()
    {
        if (dragToOpen)
            dragToOpen.SetActive (false);
        if (gatchaBoxDragDrop) {
            gatchaBoxDragDrop.interactable = false;
        }

        while (isPlaying) {
            yield return null;
        }
        isPlaying = true;

        if (epicFx && !showEpicFxOnBoxExplode)
            epicFx.SetActive (true);

        // Tween group 39 plays on opening, and group 40 when rewards arrive.
        PlayTweens.ResetAndPlay (this.gameObject, 39);
        
        rewardsReceived = false;
        // Restarts the minimum wait that ShowRewards honours.
        boxOpenWait = minimumWaitBoxOpen;
        
        if (animHasParam.End) {
            gatcha3d.SetTrigger (AnimHash.End);
        }

        boxId = Content.Boxes [PlayerProfile.Instance.data.gachas [0].type].id;
        PlayerProfile.Instance.data.gachas.RemoveAt (0);

        TweenAlpha.Begin (arrow, 1f, 0f);

        if (gatcha3d)
            gatcha3d.speed = 1f;
        if (animHasParam.IsPlaying) {
            gatcha3d.SetTrigger (AnimHash.IsPlaying);
        }

        if (title)
            title.text = LocUtils.Localize ("TID_GATCHA_UNLOCKING");

        // The timeout is armed just before the request is sent.
        timeOut = gachaTimeOutTime;
        Lanes.ClientSession.instance.Send ("GachaThrow", new object[] { 1 });
        Messenger.Broadcast (MessengerEventsEnum.GATCHA_BOX_UPDATE_COUNTER);

        Messenger<Parameters>.Broadcast (MessengerEventsEnum.TUTORIAL_GACHA_THROW, new Parameters ());
    }

    /// <summary>
    /// Refreshes the slots, arrow, title and drag flag from the box count. skip hides that many
    /// leading slots, and when there are no boxes the arrow and dragging are turned off whatever
    /// showArrow and interactable say.
    /// </summary>
    public void UpdateThrows (int skip = 0, bool showArrow = true, bool interactable = true)
    {
        if (PlayerProfile.Instance == null || PlayerProfile.Instance.data == null)
            return;
        var throws = PlayerProfile.Instance.data.gachas.Count;
        ChangeBoxesImages (throws, skip);
        if (arrow) {
            arrow.SetActive (throws <= 0 ? false : showArrow);
        }

        if (title) {
            title.text = throws <= 0 ? LocUtils.Localize ("TID_GATCHA_NO_MAGIC_BOXES") : LocUtils.Localize ("TID_GATCHA_DRAG_MAGICBOX");
        }

        if (gatchaBoxDragDrop) {
            gatchaBoxDragDrop.interactable = throws <= 0 ? false : interactable;
        }
    }

    /// <summary>
    /// Fills the three slots from the profile. Example: 5 boxes, skip 0 shows slots 0–2 with "×5";
    /// 2 boxes, skip 1 hides slot 0, shows slot 1, hides slot 2 and shows "×1". A count of 0 clears
    /// the label, and the boxes UI is shown only above 0.
    /// </summary>
    private void ChangeBoxesImages (int throws, int skip)
    {
        var displayedThrows = throws - skip;

        for (int i = 0; i < 3; i++) {
            if (boxes [i]) {
                if (i >= skip && i < throws) {
                    boxes [i].SetActive (true);
                    var box = PlayerProfile.Instance.data.gachas [i];
                    // An unknown box type, or any exception while styling the slot, rewrites the
                    // box's type in the profile data to "ChestBronze" and styles it again.
                    try {
                        if (!Content.Boxes.ContainsKey (box.type)) {
                            throw new System.Exception ("ChangeBoxesImages -> box type error: " + box.type);
                        }
                        ChangeBoxAppearance (box, i);
                    } catch (System.Exception) {
                        box.type = "ChestBronze";
                        ChangeBoxAppearance (box, i);
                    }
                } else {
                    boxes [i].SetActive (false);
                }
            }
        }

        if(boxesUI)
            boxesUI.SetActive(displayedThrows > 0);

        if (boxesNum) {
            boxesNum.text = (displayedThrows != 0) ? "×" + displayedThrows.ToString () : string.Empty;
        }
    }

    /// <summary>
    /// Sets the slot sprite from the box definition. For "Guaranteed" boxes that have a "token"
    /// child, tier 2 appends "2" to the sprite name and the token sprite is
    /// "&lt;token&gt;_token2d"; the spark and epic children show only for their box type.
    /// </summary>
    private void ChangeBoxAppearance (ServiceMessages.Gacha box, int i)
    {
        if (box == null || !boxes [i])
            return;

        var curBox = Content.Boxes [box.type];
        boxes[i].GetComponent<UISprite>().spriteName = curBox.image;
        Transform token = boxes[i].transform.FindChild("token");
        if (token != null)
        {
            if(box.type == "Guaranteed")
            {
                var nameOfToken = Content.GuaranteedBoxes[box.guaranteed_id.ToString()].token + "_token2d";
                var suffix = box.guaranteed_tier == 2 ? "2" : string.Empty;

                boxes[i].GetComponent<UISprite>().spriteName = curBox.image + suffix;
                
                token.GetComponent<UISprite>().spriteName = nameOfToken;
                token.gameObject.SetActive(true);
            }
            else
            {
                token.gameObject.SetActive(false);
            }
        }

        Transform sparks_1 = boxes[i].transform.FindChild("sparks_1");
        if(sparks_1 != null)
        {
            sparks_1.gameObject.SetActive(box.type == "ChestPlatinum");
        }

        Transform sparks_2 = boxes[i].transform.FindChild("sparks_2");
        if(sparks_2 != null)
        {
            sparks_2.gameObject.SetActive(box.type == "ChestEpic");
        }

        Transform epicBox = boxes[i].transform.FindChild("epic_box");
        if(epicBox != null)
        {
            epicBox.gameObject.SetActive(box.type == "ChestEpic");
        }
    }

    /// <summary>
    /// Replaces the "box" child of gatcha_box with the prefab
    /// "Gatcha/Boxes/&lt;image&gt;&lt;tier&gt;" for the first queued box; with no boxes the old
    /// mesh is left. A new epic effect is created inactive for "ChestEpic" boxes, after any
    /// previous one is released.
    /// </summary>
    private void ChangeBoxMesh ()
    {
        if (PlayerProfile.Instance.data.gachas.Count > 0) {
            var box = PlayerProfile.Instance.data.gachas [0];

            var guaranteed = box.type == "Guaranteed";
            var tokenTier = "";
            if (guaranteed)
                tokenTier = box.guaranteed_tier == 2 ? "2" : string.Empty;

            string boxImageName = Content.Boxes [PlayerProfile.Instance.data.gachas [0].type].image;

            GameObject box3dGo = gatcha_box.transform.FindChild ("box").gameObject;
            var boxPrefab = Resources.Load<GameObject>("Gatcha/Boxes/" + boxImageName + tokenTier);
            GameObject newBox = Instantiate<GameObject> (boxPrefab);
            newBox.name = "box";
            newBox.transform.parent = box3dGo.transform.parent;
            newBox.transform.localPosition = Vector3.zero;
            Destroy (box3dGo);

            if (epicFxPrefab && box.type == "ChestEpic") {
                if (epicFx)
                    DestroyEpicFx ();

                var epicFxObj = gatcha_scene.transform.FindChild ("epicFx").gameObject;

                if (epicFxObj) {
                    epicFx = Instantiate<GameObject> (epicFxPrefab);
                    epicFx.transform.parent = epicFxObj.transform;
                    epicFx.transform.localPosition = Vector3.zero;
                    epicFx.gameObject.SetActive (false);
                }
            }

            // For guaranteed boxes, both token faces get the token unit's avatar, all frames are
            // hidden, and one is shown by the unit's rarity. Rarities other than Rare and Epic,
            // and token names with no matching unit, get the common frame.
            if(guaranteed) {
                var item = newBox.GetComponent<GuaranteedGachaBoxPrefab> ();
                string tokenName = Content.GuaranteedBoxes [box.guaranteed_id.ToString ()].token;
                if (item.token_side_1)
                    ChangeUVtoken (item.token_side_1, tokenName);
                if (item.token_side_2)
                    ChangeUVtoken (item.token_side_2, tokenName);

                if (item.frameCommon)
                    item.frameCommon.SetActive (false);
                if (item.frameRare)
                    item.frameRare.SetActive (false);
                if (item.frameEpic)
                    item.frameEpic.SetActive (false);
                if (item.frameLegendary)
                    item.frameLegendary.SetActive (false);

                var unitDataKv = Content.UnitsData.FirstOrDefault (kv => kv.Value.id == tokenName);
                if(unitDataKv.Key != null)
                {
                    var information = newBox.transform.FindChild ("Box/token");
                    switch (unitDataKv.Value.rarity) {
                        case Rarity.Rare:
                            if (item.frameRare)
                                item.frameRare.SetActive (true);
                            break;
                        case Rarity.Epic:
                            if (item.frameEpic)
                                item.frameEpic.SetActive (true);
                            break;
                        default:
                            if (item.frameCommon)
                                item.frameCommon.SetActive (true);
                            break;
                    }
                }
                else
                {
                    if (item.frameCommon)
                        item.frameCommon.SetActive (true);
                }
            }
        }
    }

    /// <summary>
    /// Either hands the effect to AutoDestroyOnProjectileImpact, so it can finish before it is
    /// removed, or destroys it at once; the field is cleared in both cases.
    /// </summary>
    void DestroyEpicFx ()
    {
        if (epicFx) {
            if (waitForEpicFxParticles) {
                var autoDestroy = epicFx.AddMissingComponent<InGame.View.AutoDestroyOnProjectileImpact> ();
                autoDestroy.OnImpact ();
            } else {
                Destroy (epicFx);
            }
            epicFx = null;
        }
    }

    public void OnButtonContinuePressed ()
    {
        UpdateThrows ();
    }

    /// <summary>
    /// Hides the panel, then ends the round if rewards are ready.
    /// </summary>
    public void HeroUnlockViewLater ()
    {
        panelNewHeroUnlocked.SetActive (false);
        Advance ();
    }

    /// <summary>
    /// The hero id is copied first because Advance ends the round and EndRewardsProcess clears
    /// heroUnlock.
    /// </summary>
    public void HeroUnlockViewNow ()
    {
        var unlockedHero = heroUnlock;
        Advance ();
        PanelHeaderManager.instance.HeroButtonClicked (unlockedHero, true, false);

        panelNewHeroUnlocked.SetActive (false);
    }
}
