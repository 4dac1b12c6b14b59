/*
 * Drives the friend challenge lobby view through a small ChallengeState machine. Activate resets
 * the state, sets IsPlaying and picks the broadcast or the direct challenge layout from
 * ChallengeClient. The challenge callbacks then switch labels and buttons only when changeState
 * accepts the move. The static Instance points to the most recently awakened copy so callers can
 * reach these callbacks. IsPlaying stays true until the object is disabled or the challenge is
 * rejected.
 */
using UnityEngine;

public class FriendsChallengeManager : MonoBehaviour
{

    public UILabel LabelWaiting;
    public UILabel LabelWaitingFriend;
    public GameObject ButtonCancel;

    public GameObject TextFriendsOnline;
    public UILabel LabelFriendsOnline;

    public GameObject LabelFriendJoined;
    public GameObject LabelFriendRejected;
    public GameObject ButtonReady;

    public UILabel LabelFriendName;
    public PlayerAvatarDisplay LabelFriendAvatar;

    public GameObject LabelFriendNotReady;
    public GameObject LabelFriendReady;

    public GameObject FriendAvatarMask;

    public UIButton buttonPrevTeam;
    public UIButton buttonNextTeam;

    public GameObject yourAvatarMask;
    public UILabel yourName;

    /// <summary>
    /// The current lobby state; changeState is the only place that updates it after Activate resets
    /// it to None.
    /// </summary>
    private ChallengeState curState;

    public static FriendsChallengeManager Instance { get { return instance; } }
    static FriendsChallengeManager instance;

    public static bool IsPlaying { get; private set; }

    void Awake()
    {
        instance = this;
    }

    public void Activate()
    {
        gameObject.SetActive(true);
        // Resetting to None lets a new challenge enter Waiting even if the last one ended Accepted
        // or Rejected.
        curState = ChallengeState.None;
        IsPlaying = true;
        if (FriendAvatarMask != null)
        {
            AvatarManager.Instance.Show(
                yourAvatarMask,
                PlayerProfile.Instance.data.pub.avatar,
                AvatarManager.Type.sprite);
        }
        
        if (yourName != null)
            yourName.text = PlayerProfile.Instance.data.pub.username.ToUpper();
        
        // Broadcast challenges show the waiting layout without entering a state. When this client
        // is the sender, the friends-online counter is hidden.
        if (ChallengeClient.Instance.IsBroadcastChallenge)
        {
            LabelWaiting.gameObject.SetActive(true);
            LabelFriendJoined.SetActive(false);
            LabelFriendRejected.SetActive(false);
            ButtonCancel.SetActive(true);
            ButtonReady.SetActive(false);

            if (ChallengeClient.Instance.IsSendingBroadcastChallenge)
            {
                TextFriendsOnline.gameObject.SetActive(false);
                LabelFriendsOnline.gameObject.SetActive(false);
            }
        }
        else
        {
            // A direct challenge with no accepted id yet waits. Otherwise it is shown as already
            // accepted, using the stored name and avatar.
            if (string.IsNullOrEmpty(ChallengeClient.Instance.ChallengeAcceptedId))
                OnChallengeSent();
            else
                OnChallengeResponse(true, ChallengeClient.Instance.ChallengeAcceptedName, ChallengeClient.Instance.ChallengeAcceptedAvatar);
        }
                
        SetTeamButtonsEnabled(true);
    }
    
    void OnDisable()
    {
        IsPlaying = false;
    }

    /// <summary>
    /// Enabling only switches the ChangeTeamButton scripts on. Disabling also sets isEnabled to
    /// false on both buttons, which enabling does not undo here.
    /// </summary>
    private void SetTeamButtonsEnabled(bool active)
    {
        buttonNextTeam.GetComponent<ChangeTeamButton>().enabled = active;
        buttonPrevTeam.GetComponent<ChangeTeamButton>().enabled = active;

        if (!active)
        {
            buttonNextTeam.isEnabled = false;
            buttonPrevTeam.isEnabled = false;
        }
    }

    private enum ChallengeState
    {
        None,
        Waiting,
        Accepted,
        Rejected,
        Ready
    }

    public void OnChallengeSent()
    {
        if (!changeState(ChallengeState.Waiting)) {
            return;
        }

        LabelWaiting.gameObject.SetActive(true);
        LabelWaiting.enabled = false;
        LabelWaitingFriend.gameObject.SetActive(true);
        LabelFriendJoined.SetActive(false);
        LabelFriendRejected.SetActive(false);
        TextFriendsOnline.SetActive(false);
        LabelFriendsOnline.gameObject.SetActive(false);
    }

    public void OnChallengeBroadcast()
    {
        if (!this.changeState(ChallengeState.Waiting)) {
            return;
        }

        LabelWaiting.gameObject.SetActive(true);
        TextFriendsOnline.gameObject.SetActive(true);
        LabelFriendsOnline.gameObject.SetActive(true);
        LabelFriendsOnline.text = ChallengeClient.Instance.ChallengedFriends.ToString();
        LabelFriendJoined.SetActive(false);
    }

    public void OnChallengeResponse(bool accepted, string username = "", string avatar = "")
    {
        if (accepted) {
            
            if (!changeState(ChallengeState.Accepted)) {
                return;
            }

            if (LabelWaiting)
                LabelWaiting.gameObject.SetActive(false);
            if (LabelFriendJoined)
                LabelFriendJoined.SetActive(true);
            if (LabelFriendRejected)
                LabelFriendRejected.SetActive(false);
            if (LabelFriendNotReady)
                LabelFriendNotReady.SetActive(true);
            if (LabelFriendReady)
                LabelFriendReady.SetActive(false);
            if (ButtonReady)
                ButtonReady.SetActive(true);
            if (LabelFriendName)
                LabelFriendName.text = username;
            // The avatar label is used only when there is no FriendAvatarMask; with a mask,
            // AvatarManager shows the avatar there instead.
            if (LabelFriendAvatar && FriendAvatarMask == null)
                LabelFriendAvatar.SetAvatarName(avatar, true);

            if ( FriendAvatarMask != null)
            {
                AvatarManager.Instance.Show(
                        FriendAvatarMask,
                        avatar,
                        AvatarManager.Type.sprite);
            }
        }
        else {
            
            if (!changeState(ChallengeState.Rejected)) {
                return;
            }

            if (LabelWaiting)
                LabelWaiting.gameObject.SetActive(false);
            if (LabelFriendJoined)
                LabelFriendJoined.SetActive(false);
            if (LabelFriendRejected)
                LabelFriendRejected.SetActive(true);
            // A rejection clears IsPlaying, while acceptance leaves it set.
            IsPlaying = false;
        }
    }

    public void OnChallengeReadyReceived()
    {
        if (!changeState(ChallengeState.Ready)) {
            return;
        }

        if (LabelFriendNotReady)
            LabelFriendNotReady.SetActive(false);
        if (LabelFriendReady)
            LabelFriendReady.SetActive(true);
    }

    public void OnButtonCancelClick()
    {
        // Cancelling is treated locally as a rejection before the challenge is cancelled on
        // ChallengeClient.
        OnChallengeResponse(false);
        ChallengeClient.Instance.CancelChallengeFriends();
    }

    public void OnButtonReadyClick()
    {
        // The ready click hides the button and locks team switching but does not change curState;
        // only OnChallengeReadyReceived moves the state to Ready.
        ButtonReady.SetActive(false);
        SetTeamButtonsEnabled(false);
        ChallengeClient.Instance.OnChallengeReady();
    }

    #region Private methods
    /// <summary>
    /// Refuses Waiting once a response has arrived, and from Waiting allows only Accepted or
    /// Rejected; every other move is allowed. So Waiting to Ready is refused, Accepted to Ready is
    /// allowed, and even Rejected to Accepted is allowed. A refused move leaves curState unchanged
    /// and returns false, so the caller skips its UI changes.
    /// </summary>
    private bool changeState(ChallengeState state)
    {
        if (curState == ChallengeState.Accepted || curState == ChallengeState.Rejected) {
            if (state == ChallengeState.Waiting) {
                // Don't allow the user to go wait if he already responded
                return false;
            }
        }

        if (curState == ChallengeState.Waiting) {
            if (state != ChallengeState.Accepted && state != ChallengeState.Rejected) {
                // We are allowed to change to accepted or rejected only from waiting
                return false;
            }
        }

        curState = state;
        return true;
    }
    #endregion
}
