/*
 * Keeps a label showing the gem cost of finishing the running upgrade, and takes the gem payment
 * when a speed-up is requested. A coroutine recomputes the cost from the current server time and
 * reschedules itself. payGemsToUpgrade checks gems against the last computed cost, records
 * tracking and asks the server to finish the upgrade.
 */
using Common;
using GameObject = UnityEngine.GameObject;
using Lanes;
using ServiceMessages;
using UnityEngine;
using System;
using System.Collections;
using Model;

public class CostSpeedUp : MonoBehaviour
{
	private UILabel cost_value;
	private int cost;
	/// <summary>
	/// Seconds between refreshes. It drops to 0.1 once the cost falls below 5 and returns to 1 only
	/// on the next enable.
	/// </summary>
	private float delay;
	public GameObject gemsIcon;

	void OnDisable () {
		Messenger<string>.RemoveListener(MessengerEventsEnum.PAY_GEMS_TO_UPGRADE, payGemsToUpgrade);
	}

	void OnEnable () {
		Messenger<string>.AddListener(MessengerEventsEnum.PAY_GEMS_TO_UPGRADE, payGemsToUpgrade);

		cost_value = GetComponent<UILabel> ();
		cost_value.enabled = true;
		cost = 0;
		delay = 1.0f;
		StartCoroutine (updateCost ());
	}
	
	IEnumerator updateCost () {
		cost = Model.Unit.CostToFinishUpgrade (PlayerProfile.Instance.data, Lanes.Content.Parser, CurrentServerTime.Instance.now ());
		
		if (cost < 5) {
			delay = 0.1f;
		}

		// A zero cost empties the label and hides the gem icon instead of showing "0".
		cost_value.text = cost == 0 ? string.Empty : cost.ToString();
		if (gemsIcon != null)
		{
			gemsIcon.SetActive(cost != 0);
		}

		yield return new WaitForSeconds (delay);
		// Each pass starts a fresh coroutine instead of looping, so the refresh goes on until the
		// coroutine is stopped.
		StartCoroutine (updateCost ());
	}

	/// <summary>
	/// The parameter is the remaining time in milliseconds as text, sent by the level panel's
	/// speed-up button.
	/// </summary>
	void payGemsToUpgrade(string parameters)
	{
		var player = PlayerProfile.Instance;

		// The check uses the cost from the last refresh, which is at most one delay old.
		if (player.data.gems < cost)
		{
			DynamicPanelsController.Instance.showPanelNoGems();
			return;
		}

		TimeSpan milliseconds = TimeSpan.FromMilliseconds(Convert.ToDouble(parameters));
		
		TrackingClient.trackSkipTimer(milliseconds, "hero_upgrade", PlayerProfile.Instance.data.unit_upgrade.unit, cost);


		int unitToLevel = Model.Unit.FindUnit(player.data.unit_upgrade.unit, player.data, false).level;
		// The tracked level is the hero's current level + 1, the level the finished upgrade
		// reaches.
		TrackingClient.trackSpendCurrency("gems", cost, "speedup_upgrade", player.data.unit_upgrade.unit, (unitToLevel + 1).ToString());

		TrackingClient.trackTransaction(player.data.unit_upgrade.unit, "speedup_upgrade", "PURCHASE", Tracking.ProductFromTime(Convert.ToInt32(milliseconds.TotalSeconds)), Tracking.ProductFromGems(cost));
		ClientSession.instance.Send("UnitFinishUpgrade");
	}
}
