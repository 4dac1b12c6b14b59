/*
 * On an NGUI click, opens the Facebook invite flow through SocialManager and logs a social_action
 * tracking event with action_id facebook_invite.
 */
using UnityEngine;

public class FacebookInviteButton : MonoBehaviour
{
	private void OnClick()
	{
		SocialManager.Instance.FacebookSendInvites();
		TrackingClient.trackCustomEvent("social_action", Tracking.Parameters("action_id", "facebook_invite", "action_sub_id", string.Empty), null);
	}
}
