/*
 * Tracks the player's skull box as a persistent singleton. Start waits until the session is
 * connected, the profile and content are loaded and the profile holds a skull box, then takes a
 * local copy. When a ranked game finishes, its score becomes pending skulls, but only while the
 * status is EMPTY. UpdateSkullBox moves the pending skulls into the copy and, once the box is
 * full, asks the server whether it can be collected. Server replies reach SkullBoxAnswer, which
 * sets readyToCollect or adjusts the copy. SkullBoxPrefab polls that flag.
 */
using UnityEngine;
using System.Collections;
using Model;
using ServiceMessages;
using Lanes;

public class SkullBoxController : MonoBehaviour
{
    /// <summary>
    /// Pending skulls from the last ranked game that have not yet been added to the box.
    /// </summary>
    private int _earnt;

    /// <summary>
    /// Local copy of the profile's box; added skulls go here, and Initialize replaces it.
    /// </summary>
    private ServiceMessages.SkullBox skull_box;
    /// <summary>
    /// The user the copy belongs to; OnProfileLoaded re-initializes when it changes.
    /// </summary>
    private string userId;

    public SkullBoxStatus Status;

    public static SkullBoxController Instance { get; private set; }

    public int skulls_earnt {
        get {
            return _earnt;
        }

        set {
            _earnt = value;
        }
    }

    public bool Initialized { get; private set; }

    public bool readyToCollect { get; private set; }

    /// <summary>
    /// The listeners are added before the singleton check, so a duplicate that destroys itself
    /// still removes them in OnDestroy.
    /// </summary>
    void Awake() {
        Messenger.AddListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinished);
        Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, OnProfileLoaded);

        if(Instance == null) {
            Instance = this;

            DontDestroyOnLoad(gameObject); // GameObject with script attached (if script is attached to a component, it is this GameObject that has to be taken)
        } else {
            Destroy(gameObject); // There can be only one of this GameObject in the scene
        }
    }

    void OnDestroy() {
        Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinished);
        Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, OnProfileLoaded);
    }

    /// <summary>
    /// Polls every frame until everything Initialize reads is available.
    /// </summary>
    IEnumerator Start() {
        while(!ClientSession.IsConnected || !PlayerProfile.IsLoaded || !Content.Downloaded)
            yield return null;

        while(PlayerProfile.Instance.data.skull_box == null)
            yield return null;

        // If a user switch was already handled in OnProfileLoaded, the copy is not taken again.
        if(skull_box == null) {
            userId = PlayerProfile.Instance.UserId;
            Initialize();
        }
    }

    void OnProfileLoaded() {
        // An empty userId means Start has not initialized yet, so only a switch to a different
        // user reloads here.
        if(!string.IsNullOrEmpty(userId) && userId != PlayerProfile.Instance.UserId) {
            userId = PlayerProfile.Instance.UserId;
            Initialize();
        }
    }

    /// <summary>
    /// Clears the pending skulls, copies the box again and recomputes the status; SkullBoxPrefab
    /// waits for Initialized.
    /// </summary>
    void Initialize() {
        skulls_earnt = 0;
        skull_box = PlayerProfile.Instance.data.skull_box.Copy();
        SetStatus();
        Initialized = true;
    }

    void OnGameFinished() {
        if(GameManager.NextGameMode != Common.EGameMode.Ranked)
            return;

        // Only ranked games count, and a READY or WAIT box gets 0, so the score is discarded.
        skulls_earnt = Status == SkullBoxStatus.EMPTY ? GameManager.Instance.GetPlayerInvoker().ScoreComponent.GetScore() : 0;
        Debug.Log("OnGameFinished --> Added skulls: " + skulls_earnt + " box status = " + Status.ToString());
    }

    public void SetStatus()
    {
        // With no more boxes available the status is WAIT; otherwise a full box is READY and any
        // other box is EMPTY.
        if (Model.SkullBox.MoreBoxesAvailable(skull_box, Lanes.Content.Parser))
            Status = Model.SkullBox.IsBoxFull(skull_box, Lanes.Content.Parser) ? SkullBoxStatus.READY : SkullBoxStatus.EMPTY;
        else
            Status = SkullBoxStatus.WAIT;
    }

    public void UpdateSkullBox() {
        // Cleared first, so BoxIsReady in the prefab waits for a fresh server answer.
        readyToCollect = false;
        AddSkulls();

        if(IsFull()) 
            CanCollect();
    }

	public int GetCurrentSkulls(){
		return skull_box.skulls;
	}
	
	/// <summary>
	/// Clears the pending count after adding it, so a second call adds nothing.
	/// </summary>
	public void AddSkulls(){
        skull_box.skulls += skulls_earnt;
        skulls_earnt = 0;
	}
	
	public bool IsFull()
    {
        return Model.SkullBox.IsBoxFull(skull_box, Lanes.Content.Parser);
    }
	
	public int GetMaxSkulls(){
		// Falls back to 30 when the global is missing.
		return Content.Parser.Globals.GetInt("SKULLS_TO_OPEN", 30);
	}

    public void CanCollect() {
        if(Model.SkullBox.CanCollect(skull_box, Lanes.Content.Parser)) {
            // Subscribes before sending so the reply is caught; SkullBoxAnswer unsubscribes when
            // the reply arrives.
            ClientSession.instance.OnMessage += SkullBoxAnswer;
            ClientSession.instance.Send("SkullBoxCanCollect");
        }
    }

    /// <summary>
    /// Sends the request, applies the same collection locally to the profile's box through the
    /// model, and copies it again. When the model reports the run finished, the reward bundle is
    /// tracked.
    /// </summary>
    public void CollectBox() {
        ClientSession.instance.Send("SkullBoxCollectBox");

        var has_finished = Model.SkullBox.CollectBox(PlayerProfile.Instance.data, Lanes.Content.Parser, PlayerProfile.Instance.data.skull_box);
        Initialize();

        if (has_finished)
        {
            var bundle = Model.SkullBox.GetRewardBundle(Lanes.Content.Parser);
            TrackingClient.trackReward(bundle, "skull_box", bundle.id);
            TrackingClient.trackEvent("skullBoxReward", Tracking.Params("reward", Tracking.RewardFromBundle("skull_box", bundle), "dayCounter", PlayerProfile.Instance.data.skull_box.box_collected));
        }
    }

    /// <summary>
    /// One handler serves both requests; each reply type removes the subscription.
    /// </summary>
    private void SkullBoxAnswer(ServiceMessages.Message m) {
        if(m.Type == "SkullBoxCanCollect") {
            ClientSession.instance.OnMessage -= SkullBoxAnswer;
            readyToCollect = m.GetBoolean(0);
            Debug.Log("Skull box ready to be claimed!!! " + readyToCollect);
        }

        if(m.Type == "SkullBoxHasExpired") {
            ClientSession.instance.OnMessage -= SkullBoxAnswer;

            // A false reply sets the copy's collected count to the daily limit, which is 2 if the
            // global is missing.
            if(!m.GetBoolean(0)) {
                skull_box.box_collected = Content.Parser.Globals.GetInt("SKULL_BOXES_PER_DAY", 2);
            }
        }
    }

    public System.DateTime GetTimer() {
        return skull_box.expiration;
    }

    /// <summary>
    /// The server is asked only when the model finds the local copy expired against server time.
    /// </summary>
    public void HasExpired() {
        if(Model.SkullBox.HasExpired(skull_box, Lanes.Content.Parser, CurrentServerTime.Instance.now())) {
            ClientSession.instance.OnMessage += SkullBoxAnswer;
            ClientSession.instance.Send("SkullBoxHasExpired");
        }
    }

    /// <summary>
    /// EMPTY collects skulls, READY can be collected, and WAIT counts down while no more boxes are
    /// available.
    /// </summary>
    public enum SkullBoxStatus {
        EMPTY = 0,
        READY = 1,
        WAIT = 2
    }
}
