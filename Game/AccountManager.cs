/*
 * Runs the account-linking popups. Once the client session is connected and the player profile is
 * loaded, it subscribes to server messages and asks whether the account is linked. A link starts
 * from a button or from a changed game-service id, which sends AccountLinkSocial with force false.
 * The server's replies open either a panel comparing both accounts or a result panel. There the
 * player forces the link, keeps the current account or cancels. curAccountId and curService carry
 * the pending request between these steps, and a successful link or restore restarts the client
 * when the result popup closes.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ServiceMessages;
using Lanes;
using InGame.Utils;

public class AccountManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake to the last AccountManager that woke; PanelSettingsController reaches this
	/// component through it.
	/// </summary>
	public static AccountManager Instance { get; private set; }

	public const string FACEBOOK_ID =  "fb";
	/// <summary>
	/// Prepended to a game-service id to form the account id sent to the server, while
	/// GAMESERVICE_ID names that service in tracking events.
	/// </summary>
	public const string GAMESERVICE_PREFIX_ID =  "<gp>";
	public const string GAMESERVICE_ID =  "gp";

	public GameObject panelChooseService;
	public GameObject panelChooseAccount;
	public GameObject panelAccountConfirmation;
	public GameObject panelAccountInformation;
	public FillProfileFields curAccount;
	public FillProfileFields linkAccount;
	public UILabel labelAccountHeader;
	public UILabel labelAccountMessage;

	/// <summary>
	/// Updated from AccountIsLinked replies and from link results; when true, the link button
	/// starts a restore instead of opening the service choice.
	/// </summary>
	public bool IsLinked { get; private set; }

	/// <summary>
	/// Id sent with AccountLinkSocial and resent when the player confirms; LinkRestore empties it,
	/// and an empty value sends the confirm and keep-current buttons down the restore path.
	/// </summary>
	string curAccountId;
	string curService;
	bool isStarted;
	/// <summary>
	/// Set by a successful link or restore and consumed when the result popup is closed.
	/// </summary>
	bool restartClient;

	void Awake()
	{
		// Each panel is null-checked, so unassigned references are skipped while the rest start
		// hidden.
		AccountManager.Instance = this;
		if (panelChooseAccount) {
			panelChooseAccount.SetActive(false);
		}
		if (panelChooseService) {
			panelChooseService.SetActive(false);
		}
		if (panelAccountConfirmation) {
			panelAccountConfirmation.SetActive(false);
		}
		if (panelAccountInformation) {
			panelAccountInformation.SetActive(false);
		}
	}

	/// <summary>
	/// Polls once per frame until connected with a loaded profile, then hides the manager and
	/// subscribes.
	/// </summary>
	IEnumerator Start()
	{
		// Wait until logged in...
		while (!(ClientSession.IsConnected && PlayerProfile.IsLoaded))
			yield return null;

		// Hiding the object also runs OnDisable, which closes every panel.
		gameObject.SetActive(false);

		OnConnected();
	}

	void OnConnected()
	{
		// isStarted stops the handler from being added twice, since both link paths also call this
		// and may run before Start gets here.
		if (!isStarted)
		{
			isStarted = true;
			ClientSession.instance.OnMessage += OnMessage;
			ClientSession.instance.Send("AccountIsLinked");
		}
	}

	void OnDisable()
	{
		panelChooseAccount.SetActive(false);
		panelChooseService.SetActive(false);
		panelAccountConfirmation.SetActive(false);
		panelAccountInformation.SetActive(false);
	}

	void OnDestroy()
	{
		// Only unsubscribes when OnConnected actually subscribed.
		if (isStarted)
		{
			ClientSession.instance.OnMessage -= OnMessage;
		}
	}

	public void CheckGameServiceIdChanged(string gameServiceId)
	{
		if (Tutorial.Running) {
			return;
		}

		if (string.IsNullOrEmpty(gameServiceId))
		{
			return;
		}

		// Only a changed id is saved and linked; an unchanged or empty id, or a running tutorial,
		// sends nothing.
		if (PlayerProfile.Instance.data.gameservice_id != gameServiceId)
		{
			// Update local value
			PlayerProfile.Instance.data.gameservice_id = gameServiceId;
			PlayerProfile.Instance.Save();
			OnGameServiceIdChanged(gameServiceId);
		}
	}

	void OnGameServiceIdChanged(string gameServiceId)
	{
		Debug.Log("AccountManager.OnGameServiceIdChanged = " + gameServiceId);
		curService = GAMESERVICE_ID;
		// For an id abc this gives <gp>abc.
		curAccountId = GAMESERVICE_PREFIX_ID+gameServiceId;
		// Subscribes first so the reply is handled even if Start is still waiting.
		OnConnected();
		ClientSession.instance.Send("AccountLinkSocial", curAccountId, false);
	}

	void OnMessage(ServiceMessages.Message msg)
	{
		if (msg.Type == "AccountIsLinked")
		{
			// Argument 0 carries the linked flag.
			IsLinked = msg.GetBoolean(0);
		}
		else if (msg.Type == "AccountUpdateSocialIdAnswer")
		{
			labelAccountHeader.text = LocUtils.Localize("TID_LINK_SELECT_ACCOUNT_SUCCESS_HEADER");
			labelAccountMessage.text = LocUtils.Localize("TID_LINK_SELECT_ACCOUNT_SUCCESS_DESC");
			gameObject.SetActive(true);
			panelAccountConfirmation.SetActive(true);
		}
		else if (msg.Type == "AccountLinkSocialProfile")
		{
			// Fills linkAccount from the reply's summary and curAccount from the local profile,
			// then opens the choice panel; only linkAccount gets a timestamp.
			AccountSummary data = new AccountSummary();
			data.ParseFromMessage(msg);
			linkAccount.UpdateProfile(data.pub);
			linkAccount.UpdateGems(data.gems);
			linkAccount.UpdateTimestamp(data.timestamp);
			curAccount.UpdateProfile(PlayerProfile.Instance.data.pub);
			curAccount.UpdateGems(PlayerProfile.Instance.data.gems);
			gameObject.SetActive(true);
			panelChooseAccount.SetActive(true);
		}
		else if (msg.Type == "AccountLinkSocialAnswer" || msg.Type == "AccountLinkRestoreAnswer")
		{
			// Argument 0 is the success flag; either way the result panel opens.
			if (msg.GetBoolean(0))
			{
				restartClient = true;
				labelAccountHeader.text = LocUtils.Localize("TID_LINK_SELECT_ACCOUNT_SUCCESS_HEADER");
				labelAccountMessage.text = LocUtils.Localize("TID_LINK_SELECT_ACCOUNT_SUCCESS_PREVIOUS_DESC");
				// A successful social link marks the account linked, while a successful restore
				// leaves it unlinked.
				IsLinked = msg.Type == "AccountLinkSocialAnswer";
				// Lets the settings panel refresh its link label.
				Messenger.Broadcast(MessengerEventsEnum.LINK_ACCOUNT_CHANGED);
				TrackingClient.trackCustomEvent("link_account", Tracking.Parameters("target_sns", curService));
				TrackingClient.trackEvent("linkDevice", Tracking.Params("networkID", curService), true);
			}
			else
			{
				labelAccountHeader.text = LocUtils.Localize("TID_LINK_FAILURE_HEADER");
				labelAccountMessage.text = LocUtils.Localize("TID_LINK_FAILURE_DESC");
			}

			gameObject.SetActive(true);
			panelAccountConfirmation.SetActive(true);
		}
	}

	public void LinkRestore(bool force)
	{
		// An empty id marks the pending request as a restore, so confirming later sends
		// AccountLinkRestore with force true.
		curAccountId = string.Empty;
		ClientSession.instance.Send("AccountLinkRestore", force);
	}

	// --> UI

	public void OnButtonLinkAccountClick()
	{
		// When already linked, the same button starts a non-forced restore instead of opening the
		// service choice.
		if (IsLinked)
		{
			LinkRestore(false);
		}
		else
		{
			gameObject.SetActive(true);
			panelChooseService.SetActive(true);
		}
	}

	public void OnButtonChooseServiceCancelClick()
	{
		gameObject.SetActive(false);
		panelChooseService.SetActive(false);
	}

	public void OnButtonFacebookClick()
	{
		// Does nothing until the social login has completed.
		if (SocialManager.Instance.IsUserLoginComplete)
		{
			gameObject.SetActive(false);
			panelChooseService.SetActive(false);
			OnButtonFacebookLogin(SocialManager.Instance.FacebookId);
		}
	}

	public void OnButtonGameServiceClick()
	{
		// Unlike CheckGameServiceIdChanged, this saves and links even when the id equals the
		// stored one.
		if (GameServicesManager.instance.IsLoggedIn)
		{
			var gameServiceId = GameServicesManager.instance.GameServiceId;

			// Update local value
			PlayerProfile.Instance.data.gameservice_id = gameServiceId;
			PlayerProfile.Instance.Save();

			gameObject.SetActive(false);
			panelChooseService.SetActive(false);
			OnGameServiceIdChanged(gameServiceId);
		}
	}

	public void OnButtonFacebookLogin(string facebookId)
	{
		Debug.Log("AccountManager.OnButtonFacebookLogin : facebookId="+facebookId);
		curService = FACEBOOK_ID;
		// The token, not the facebookId argument, becomes the account id sent to the server; the
		// argument is only logged.
		curAccountId = SocialManager.Instance.FacebookToken;
		OnConnected();
		ClientSession.instance.Send("AccountLinkSocial", curAccountId, false);
	}

	public void OnButtonLinkAccountConfirmationClick()
	{
		// Repeats the pending request with force true: a stored link id is resent, otherwise the
		// restore is forced.
		if (!string.IsNullOrEmpty(curAccountId))
		{
			ClientSession.instance.Send("AccountLinkSocial", curAccountId, true);
		}
		else
		{
			LinkRestore(true);
		}
		gameObject.SetActive(false);
		panelChooseAccount.SetActive(false);
	}

	public void OnButtonLinkAccountCurrentClick()
	{
		// With a pending link id, keeps the current account by sending AccountUpdateSocialId; in
		// the restore case nothing is sent and a no-change message is shown.
		if (!string.IsNullOrEmpty(curAccountId))
		{
			ClientSession.instance.Send("AccountUpdateSocialId", curAccountId);
			gameObject.SetActive(false);
			panelChooseAccount.SetActive(false);
		}
		else
		{
			labelAccountHeader.text = LocUtils.Localize("TID_LINK_SELECT_ACCOUNT_UNLINK_NOCHANGE_HEADER");
			labelAccountMessage.text = LocUtils.Localize("TID_LINK_SELECT_ACCOUNT_UNLINK_NOCHANGE_DESC");
			panelAccountConfirmation.SetActive(true);
			panelChooseAccount.SetActive(false);
		}
	}

	public void OnButtonLinkAccountCancelClick()
	{
		gameObject.SetActive(false);
		panelChooseAccount.SetActive(false);
	}

	public void OnPopupLinkAccountConfirmationClick()
	{
		gameObject.SetActive(false);
		panelAccountConfirmation.SetActive(false);

		// Clearing the flag first means a second close does not restart again.
		if (restartClient)
		{
			restartClient = false;
			ClientSession.instance.RestartClient();
		}
	}

	public void OnButtonLinkAccountInformationClick()
	{
		gameObject.SetActive(false);
		panelAccountInformation.SetActive(false);
	}
}
