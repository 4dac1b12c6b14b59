/*
 * Shows friend-request and challenge notifications one panel at a time and queues further
 * challenges while one is on screen. A challenge records its sender in the challengeFriend fields
 * and opens its panel through SetActiveOnIdle, which waits while IsLocked is true. Update hides
 * the visible panel and queues it again if a lock starts later. Accepting, rejecting or cancelling
 * clears the sender through EndChallengeRequest, which shows the next queued request at end of
 * frame or closes everything. No notification is shown while Tutorial.Running is true.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public class NotificationController : MonoBehaviour
{

    public GameObject PanelFriendRequest;
    public GameObject PanelFriendChallenge;
    public GameObject PanelCoopChallenge;
    public GameObject PanelOfflineChallenge;
	public UILabel LabelRequestUser;
	public UILabel LabelChallengeUser;
    public PlayerAvatarDisplay AvatarChallengeUser;
    public UILabel LabelOfflineChallengeUser;
    /// <summary>
    /// The panel currently shown; Update checks it to hide the panel when a lock starts.
    /// </summary>
    private GameObject activeObject;
	/// <summary>
	/// Set at the start of SetActiveOnIdle and cleared only by Close; while it is true and a sender
	/// is recorded, new challenges go into the queue.
	/// </summary>
	private bool isOpen = false;
    /// <summary>
    /// Stops Update from starting a second wait coroutine for the same panel while the first one is
    /// still waiting.
    /// </summary>
    private bool isHidden = false;
	/// <summary>
	/// Empty when no challenge is recorded; cancel and accept calls compare against it to find the
	/// request on screen.
	/// </summary>
	private string challengeFriendId = string.Empty;
	private string challengeFriendName = string.Empty;
	private string challengeFriendAvatar = string.Empty;
	private RequestType challengeType = RequestType.Type_Challenge;
    /// <summary>
    /// Challenges postponed while another is shown, served oldest first, with at most one entry per
    /// friend id.
    /// </summary>
    private List<PendingRequest> pendingRequests = new List<PendingRequest>();

	#region Data

	private enum RequestType {
        Type_Friend,
        Type_Challenge,
        Type_ChallengeOffline,
        Type_MissingComplete
    }

	private class PendingRequest {
        public RequestType type;
		public string friendId;
		public string friendName;
		public string friendAvatar;
    }

	#endregion

	#region Internal

	private bool IsLocked() {
		return (GachaController.isPlaying || FriendsChallengeManager.IsPlaying || DynamicPanelsController.IsLoading);
	}

	#endregion

	#region Unity Callbacks

    void Update() {
		// SetActiveOnIdle calls Reset, so the panel disappears at once and comes back when the
		// lock clears.
		if ((activeObject != null) && !isHidden && IsLocked()) {
            isHidden = true;
            StartCoroutine(SetActiveOnIdle(activeObject));
        }
    }

	#endregion
	#region Common

	/// <summary>
	/// isOpen is set before the wait, so a Close during the wait ends the loop and the final
	/// SetActive hides the panel instead of showing it.
	/// </summary>
	private IEnumerator SetActiveOnIdle(GameObject targetObject) {
		Reset();
        isOpen = true;
		while (IsLocked() && isOpen) {
			yield return null;
		}
        isHidden = false;
        activeObject = targetObject;
        targetObject.SetActive(isOpen);
    }

    /// <summary>
    /// Hides all four panels but leaves isOpen and the challenge fields as they are.
    /// </summary>
    private void Reset() {
        activeObject = null;
        PanelFriendRequest.SetActive(false);
        PanelFriendChallenge.SetActive(false);
        PanelCoopChallenge.SetActive(false);
        PanelOfflineChallenge.SetActive(false);
    }

    private void Close() {
        Reset();
        isOpen = false;
        isHidden = false;
        activeObject = null;
    }

    #endregion
    #region Friend Request
    
    public void OnFriendRequest(string publicId, string username) {
        if (Tutorial.Running) return;
        // Friend requests are shown at once without the idle wait and do not set isOpen.
        if (isOpen) return;
        gameObject.SetActive(true);
        LabelRequestUser.text = username;
        Reset();
        PanelFriendRequest.SetActive(true);
    }

    public void OnButtonFriendRequestClick(bool accept) {

    }

    #endregion
	#region Challenge

	private void EndChallengeRequest() {
		challengeFriendId = string.Empty;
		challengeFriendName = string.Empty;
		challengeFriendAvatar = string.Empty;
		StartCoroutine(CheckPendingRequests());
	}

	private IEnumerator CheckPendingRequests() {
		yield return new WaitForEndOfFrame();
		if (pendingRequests.Count > 0) {
			// This is the oldest entry; only challenge types can be queued, because
			// OnChallengeNotification drops every other type.
			var request = pendingRequests.First();
			pendingRequests.Remove(request);
            if (request.type == RequestType.Type_Challenge) {
                OnChallengeRequest(request.friendId, request.friendName, request.friendAvatar);
            } else if (request.type == RequestType.Type_ChallengeOffline) {
                OnChallengeOfflineAvailable(request.friendId, request.friendName, request.friendAvatar);
            }
		} else {
			// Once the queue is empty, Close clears isOpen so the next challenge opens straight
			// away.
			Close();
		}
	}

	private void RejectPendingRequests() {
		foreach (var request in pendingRequests) {
            // Only live challenges get a reject sent to ChallengeClient; queued offline entries
            // are simply dropped by Clear.
            if (request.type == RequestType.Type_Challenge) {
			    ChallengeClient.Instance.OnRejectChallenge(request.friendId);
            }
		}
		pendingRequests.Clear();
	}

	public void OnChallengeRequest(string publicId, string username, string avatar) {
        OnChallengeNotification(publicId, username, avatar, RequestType.Type_Challenge);
	}

    private void OnChallengeNotification(string publicId, string username, string avatar, RequestType type) {
        Debug.Log(string.Format("OnChallengeNotification({0}, {1}, {2}, {3})", publicId, username, avatar, type));
        if (Tutorial.Running) {
            Debug.Log("Notification ignored because Tutorial.Running=true");
            return;
        }
        // Type_Friend and Type_MissingComplete requests are dropped here.
        if ((type != RequestType.Type_Challenge) && (type != RequestType.Type_ChallengeOffline)) {
            Debug.Log("Notification ignored because type=" + type);
            return;
        }
        // For example, while A is shown, two requests from B queue B once, and a repeat request
        // from A is not queued at all.
        if (isOpen && !string.IsNullOrEmpty(challengeFriendId)) {
            var initialRequest = pendingRequests.Where(p => p.friendId == publicId).FirstOrDefault();
            if ((initialRequest == null) && (challengeFriendId != publicId)) {
                pendingRequests.Add(new PendingRequest { type = type, friendId = publicId, friendName = username, friendAvatar = avatar });
            }
            Debug.Log("Notification postponed because isOpen=" + isOpen + " challengeFriendId=" + challengeFriendId);
            return;
        }
        gameObject.SetActive(true);

		// A repeat notification from the sender already recorded does nothing; after
		// EndChallengeRequest the field is empty, so that friend can be shown again.
		if (this.challengeFriendId != publicId) {
			this.challengeFriendId = publicId;
			this.challengeFriendName = username;
			this.challengeFriendAvatar = avatar;
			this.challengeType = type;
            if (AvatarChallengeUser) {
                AvatarChallengeUser.SetAvatarName(avatar, true);
            }
            if (type == RequestType.Type_Challenge) {
			    LabelChallengeUser.text = username;
			    StartCoroutine(SetActiveOnIdle(PanelFriendChallenge));
            } else if (type == RequestType.Type_ChallengeOffline) {
			    LabelOfflineChallengeUser.text = username;
                StartCoroutine(SetActiveOnIdle(PanelOfflineChallenge));
            }
		}
	}

	public void OnChallengeRequestCancel(string publicId) {
		// Cancelling the sender on screen hides the panel and moves to the next request;
		// cancelling a queued sender only removes the entry.
		if (challengeFriendId == publicId) {
			Reset();
			EndChallengeRequest();
		} else {
			var pendingRequest = pendingRequests.Where(p => p.friendId == publicId).FirstOrDefault();
			if (pendingRequest != null) {
				pendingRequests.Remove(pendingRequest);
			}
		}
	}

	/// <summary>
	/// Returns false when the id is neither shown nor queued. When a queued request is accepted,
	/// the one on screen is first rejected if it is a live challenge, and the queued sender takes
	/// its place.
	/// </summary>
	public bool OnAcceptPendingRequest(string publicId) {
		if (challengeFriendId == publicId) {
            OnAcceptChallenge();
            return true;
        } else {
			var pendingRequest = pendingRequests.Where(p => p.friendId == publicId).FirstOrDefault();
			if (pendingRequest != null) {
				pendingRequests.Remove(pendingRequest);
				if (!string.IsNullOrEmpty(challengeFriendId) && (challengeType == RequestType.Type_Challenge)) {
					ChallengeClient.Instance.OnRejectChallenge(challengeFriendId);
				}
				challengeFriendId = pendingRequest.friendId;
				challengeFriendName = pendingRequest.friendName;
				challengeFriendAvatar = pendingRequest.friendAvatar;
				OnAcceptChallenge();
                return true;
			}
		}
        return false;
	}

	private void OnAcceptChallenge() {
		ChallengeClient.Instance.OnAcceptChallenge(challengeFriendId, challengeFriendName, challengeFriendAvatar);
		RejectPendingRequests();
		EndChallengeRequest();
	}

	public void OnButtonAcceptChallengeClick() {
		// Close runs first so isOpen is false when the next pending check runs.
		Close();
		OnAcceptChallenge();
	}

	public void OnButtonCancelChallengeClick() {
		Reset();
		ChallengeClient.Instance.OnRejectChallenge(challengeFriendId);
		EndChallengeRequest();
	}

    #endregion
    #region Challenge Offline
    public void OnChallengeOfflineAvailable(string publicId, string username, string avatar) {
        OnChallengeNotification(publicId, username, avatar, RequestType.Type_ChallengeOffline);
    }


    public void OnButtonAcceptChallengeOfflineClick() {
		Close();
		// Accepting an offline challenge sends a new challenge to that friend through
		// ChallengeFriend.
		ChallengeClient.Instance.ChallengeFriend(challengeFriendId);
		RejectPendingRequests();
		EndChallengeRequest();
    }

    public void OnButtonCancelChallengeOfflineClick() {
        Reset();
		// Declining an offline challenge sends nothing to ChallengeClient.
		EndChallengeRequest();
    }

    #endregion
}
