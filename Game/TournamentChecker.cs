/*
 * Waits until the profile is loaded, the session is connected and content is downloaded. It then
 * opens the tournament view from cached data, or requests it from the server and opens the view
 * when a parseable Tournament.Update arrives.
 */
using Lanes;
using ServiceMessages;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TournamentChecker : MonoBehaviour {
	private void OnEnable() {
		StartCoroutine(OnEnableCoroutine());
	}

	private IEnumerator OnEnableCoroutine() {
		while(!PlayerProfile.IsLoaded || !Lanes.ClientSession.IsConnected || !Content.Downloaded) yield return null;
		if(PanelTournamentManager.data != null) Open();
		else {
			// Removing the handler before adding it keeps repeated enables from subscribing twice.
			ClientSession.instance.OnMessage -= OnServerMessage;
			ClientSession.instance.OnMessage += OnServerMessage;
			ClientSession.instance.Send("Tournament.Get");
		}
	}

	private void OnDisable() {
		if(ClientSession.instance) ClientSession.instance.OnMessage -= OnServerMessage;
	}

	private void OnServerMessage(Message m) {
		switch(m.Type) {
			case "Tournament.Update" : OnServerUpdate(m); break;
		}
	}

	private void OnServerUpdate(Message m) {
		Tournament t = null;
		try {
			t = new Tournament();
			t.ParseFromMessage(m);
		} catch { t = null; }

		PanelTournamentManager.data = t;
		if(t != null) Open();
	}

	private void Open() {
		var trigger = GetComponent<AddGameObjectOnClick>();
		// The cached object is reactivated if present; otherwise Go creates it.
		if(trigger.cached != null) trigger.cached.SetActive(true);
		else trigger.Go();
	}
}
