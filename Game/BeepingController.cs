/*
 * Listens through the microphone for a beep code, sends it to the server and shows the reward or
 * an error. Enabling asks for microphone permission until it has been granted once, then
 * initializes and starts listening directly. A decoded beep's data goes out as
 * Beeping.BeepReceived, and the server's BeepError or BeepReward reply ends the flow. Every error
 * path goes through OnError, which hides the panels and the object, so OnDisable stops listening.
 */
using Gacha = ServiceMessages.Gacha;
using UnityEngine;
using System.Linq;
using ServiceMessages;
using Lanes;

public class BeepingController : MonoBehaviour {

	public GameObject panelWaiting;
	public GameObject panelReward;

	public LocalizeLabel labelWaiting;
	public UILabel labelWaitingTip;

	public UILabel labelReward;
	public UISprite iconReward;

	/// <summary>
	/// Child component found in OnEnable and kept inactive until Initialize switches it on.
	/// </summary>
	BeepingUnity beeping;
	bool isInitialized = false;
	/// <summary>
	/// True between OnEnable and OnDisable; guards removal of the permission listener.
	/// </summary>
	bool isEnabled = false;

	private void Initialize()
	{
		// With no microphone device, show the access error and close.
		if (Microphone.devices.Length == 0)
		{
			OnError("TID_BEEPING_MICROPHONE_ACESS");
			return;
		}


		// Subscriptions happen once; later calls only reactivate the beeping child.
		if (!isInitialized)
		{
			Debug.Log("Beeping : Initializing...");

			//---- Initialize beeping listeners
			beeping = GetComponentInChildren<BeepingUnity>(true);
			beeping.OnBeep += OnBeepReceived;
			string appId = "YOUR_BEEPING_APP_ID";
			beeping.setAppId(appId);

			// Listen server messages
			ClientSession.instance.OnMessage += OnServerMessage;
			isInitialized = true;
		}
		beeping.gameObject.SetActive(true);
	}

	void OnDestroy()
	{
		if (isInitialized)
		{
			isInitialized = false;
			ClientSession.instance.OnMessage -= OnServerMessage;
		}
	}

	void OnEnable()
	{
		beeping = GetComponentInChildren<BeepingUnity>(true);
		beeping.gameObject.SetActive(false);

		// Listen permissions
		isEnabled = true;

		// Setup UI
		labelWaiting.SetText("TID_BEEPING_LISTENING_TIP");
		labelWaitingTip.gameObject.SetActive(true);

		Messenger<string, bool>.AddListener(MessengerEventsEnum.GAME_ON_GRANTED_PERMISSION, OnPermissionGranted);

		// 0 means permission was never granted, so request it and wait for OnPermissionGranted; 1
		// is stored after a grant.
		int ask_camera_permission = PlayerPrefs.GetInt("Beeping.AskForMicrophonePermission", 0);

		if(ask_camera_permission == 0){
			Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_NEEDS_PERMISSION, AndroidPermission.RECORD_AUDIO.ToString());
		}else {
			Initialize();

			if (isInitialized)
			{
				Debug.Log("Beeping.OnEnable : Start listening...");
				beeping.startListening();
			}
		}
	}

	void OnDisable()
	{
		if (isEnabled)
		{
			isEnabled = false;

			Messenger<string, bool>.RemoveListener(MessengerEventsEnum.GAME_ON_GRANTED_PERMISSION, OnPermissionGranted);
		}

		if (isInitialized)
		{
			Debug.Log("Beeping.OnDisable : Stop listening...");
			beeping.stopListening();
		}
	}

	void OnPermissionGranted(string permission, bool isPermitted)
	{
		Debug.Log("Beeping.OnPermissionGranted : permission=" + permission + ", isPermitted=" + isPermitted);
		if (isPermitted)
		{
			// Remembered so later enables skip the permission request.
			PlayerPrefs.SetInt("Beeping.AskForMicrophonePermission", 1);

			Initialize();

			if (isInitialized)
			{
				Debug.Log("Beeping.OnPermissionGranted : Start listening...");
				beeping.startListening();
			}
		}
		else
		{
			OnError("TID_BEEPING_MICROPHONE_ACESS");
		}
	}

	void OnBeepReceived(int id, int error, string beep_info)
	{
		Debug.Log("Beeping.OnBeepReceived : id=" + id + ", error=" + error + ", info=" + beep_info);
		// id 1 with error 0 is a decoded beep whose info is JSON; id 0 only switches the label to
		// the detected text and hides the tip.
		if (id == 1)
		{
			if (error == 0)
			{
	            var board = JsonUtility.FromJson<BeepStoryBoard>(beep_info);
				var vol = beeping.getReceivedBeepsVolume();
				var confidence = beeping.getConfidence();
				Debug.Log("Beeping.OnBeepReceived : ok! [vol:" + vol.ToString("F2") + "dB] [conf:" + confidence.ToString("F2") + "]");
				// Only the parsed data field goes to the server, and listening stops so no further
				// beep is sent.
				ClientSession.instance.Send("Beeping.BeepReceived", board.data);
				beeping.stopListening();
			}
			else
			{
				OnError("TID_BEEPING_CODE_NOT_VALID");
			}
		}
		else if (id == 0)
		{
			labelWaiting.SetText("TID_BEEPING_CODE_DETECTED");
			labelWaitingTip.gameObject.SetActive(false);
		}
	}

	void OnError(string tidMessage)
	{
		Debug.LogError("Beeping.OnError : " + tidMessage);
		Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_DISPLAY_MESSAGE, tidMessage);
		panelWaiting.SetActive(false);
		panelReward.SetActive(false);
		// Deactivating the object runs OnDisable, which stops listening once initialized.
		gameObject.SetActive(false);
	}

	void OnServerMessage(Message m)
	{
		if (m.Type == "Beeping.BeepError")
		{			
			string error = m.GetString(0);
			Debug.LogWarning("Beeping.OnServerMessage : error: " + error);
			// Known server error codes map to their own messages; anything else is reported as an
			// invalid code.
			if (error == "BeepErrorDuplicate")
			{
				OnError("TID_BEEPING_CODE_ALREADY_CLAIMED");
			}
			else if (error == "BeepErrorExpired")
			{
				OnError("TID_BEEPING_CODE_EXPIRED");
			}
			else
			{
				OnError("TID_BEEPING_CODE_NOT_VALID");
			}
		} else if (m.Type == "Beeping.BeepReward")
		{
			Debug.Log("Beeping.OnServerMessage : reward received!");
			Bundle bundle = new Bundle();
			bundle.ParseFromMessage(m);

			// Applies the bundle to the local profile before the reward is displayed.
			Model.Profile.Reward(bundle, PlayerProfile.Instance.data, Lanes.Content.Parser, "Beeping");

			panelWaiting.SetActive(false);
			panelReward.SetActive(true);
			// Gems take precedence: the box branch runs only when the bundle has no gems.
			if (bundle.gems > 0)
			{
				labelReward.text = string.Format("+{0}", bundle.gems);
				iconReward.spriteName = "gems_sack_small";
			}
			else if (bundle.gachas.Count > 0)
			{
				// Counts boxes of the first box's type; types A, A, B show +2 with A's image.
				int amount = bundle.gachas.Count((Gacha box) => { return box.type == bundle.gachas[0].type; });
				labelReward.text = string.Format("+{0}", amount);
				iconReward.spriteName = Lanes.Content.Boxes[bundle.gachas[0].type].image;
			}

		}
	}
}
