/*
 * Shows the gem cost of finishing the running upgrade, based on the server's time. On enable and
 * on each UNIT_UPGRADING event, the label is hidden and "QuestsNow" is sent to the server. The
 * reply handler runs only once per request, computes the cost from the reply's time and shows the
 * label.
 */
using UnityEngine;
using System;

public class CostFinishLevelUp : MonoBehaviour {

	private UILabel cost_value;
	
	void OnEnable () {
		Messenger.AddListener(MessengerEventsEnum.UNIT_UPGRADING, UpdateValue);
		cost_value = GetComponent<UILabel>();
		cost_value.enabled = false;
		
		UpdateValue();	
	}

	void OnDisable () {
		Messenger.RemoveListener(MessengerEventsEnum.UNIT_UPGRADING, UpdateValue);
	}

	/// <summary>
	/// The handler is attached before the request is sent, so the reply can't arrive unobserved.
	/// </summary>
	void UpdateValue () {
		Lanes.ClientSession.instance.OnMessage += OnMessage;
		Lanes.ClientSession.instance.Send("QuestsNow");
	}
	
	void OnMessage(ServiceMessages.Message m)
	{
		if(m.Type == "QuestsNow")
		{
			var now = Common.StringDate.DateTime(m.GetString(0));
			// The handler detaches on the first "QuestsNow" reply. Other message types leave it
			// attached until that reply comes.
			Lanes.ClientSession.instance.OnMessage -= OnMessage;
			
			int cost = Model.Unit.CostToFinishUpgrade(PlayerProfile.Instance.data, Lanes.Content.Parser, now);
			cost_value.text = cost.ToString();
			cost_value.enabled = true;
		}
	}
}
