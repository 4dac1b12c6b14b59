/*
 * Requests a player's battle list from the server, then rebuilds a scrolling grid of battle slots
 * from the answer, newest first. It also totals victories, defeats and draws. The message handler
 * and the detail listener are attached only while the panel is enabled. A request resent after
 * five seconds covers a lost first answer.
 */
using Lanes;
using ServiceMessages;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class PanelBattleLog : MonoBehaviour
{
	public GameObject scrollView;
	public GameObject grid;
	public GameObject slotbattle_prefab;
	public UILabel victories;
	public UILabel defeats;
	public UILabel draws;
	int n_victories;
	int n_defeats;
	int n_draws;
	private string battleLogUID;
	private bool battlelogLoaded;

	/// <summary>
	/// Clears old slots and counters on every enable so a previous player's log never shows while
	/// the new one loads.
	/// </summary>
	void OnEnable()
	{
		ClientSession.instance.OnMessage += OnMessage;
		NGUITools.DestroyChildren(grid.transform);
		scrollView.SetActive(true);
		victories.text = "0";
		draws.text = "0";
		defeats.text = "0";
		Messenger<BattleLog>.AddListener(MessengerEventsEnum.DISPLAYING_BATTLELOG_DETAILS, showBattleLogDetails);
	}

	void OnDisable()
	{
		Messenger<BattleLog>.RemoveListener(MessengerEventsEnum.DISPLAYING_BATTLELOG_DETAILS, showBattleLogDetails);
		ClientSession.instance.OnMessage -= OnMessage;
	}
	
	public void showBattleLog (string uid)
	{
		battleLogUID = uid;
		ClientSession.instance.Send("BattleLogList", uid);
		StartCoroutine(makeSure());
	}

	void OnMessage (Message m)
	{
		Debug.Log("Battlelog.OnMessage : m.Type=" + m.Type);
		if (m.Type == "BattleLogListAnswer") {
			// Counters and slots reset on each answer, so a second answer from the retry replaces
			// the totals instead of adding to them.
			n_victories = n_draws = n_defeats = 0;
			NGUITools.DestroyChildren(grid.transform);
			BattleLogList logList = new BattleLogList();
			logList.ParseFromMessage(m);
			Debug.Log("n battles in the log: " + logList.battles.Count);
			// Sorts by finish time in descending order, so the newest battle is at the top.
			logList.battles.Sort((BattleLog x, BattleLog y) => y.finished.CompareTo(x.finished));
			foreach (var battle in logList.battles)
			{
				// Battles with fewer than two teams get no slot and are not counted.
				if (battle.teams.Count >= 2)
				{
					GameObject battleContainer = NGUITools.AddChild (grid.gameObject, slotbattle_prefab);
					battleContainer.name = battleLogUID;
					battleContainer.GetComponent<SlotBattleLog>().Initialize(battle, battleLogUID);
					// The slot's result is -1, 0 or +1, and countResult adds one to the matching
					// total.
					countResult(battleContainer.GetComponent<SlotBattleLog>().battleResult());
				}
			}
			grid.GetComponent<UIGrid>().repositionNow = true;
			scrollView.GetComponent<UIScrollView>().ResetPosition();
			victories.text = n_victories.ToString();
			draws.text = n_draws.ToString();
			defeats.text = n_defeats.ToString();
			battlelogLoaded = true;
			Messenger.Broadcast(MessengerEventsEnum.BATTLELOG_LOADED);
		}
	}
	
	void showBattleLogDetails (BattleLog battle)
	{
		DynamicPanelsController.Instance.showPlayerBattleLogDetail(battle, battleLogUID);
	}
	
	void countResult (int r)
	{
		if (r == 0)
			n_draws++;
		if (r < 0)
			n_defeats++;
		if (r > 0)
			n_victories++;
	}

	IEnumerator makeSure()
	{
		yield return new WaitForSeconds(5.0f);
		if(!battlelogLoaded && !string.IsNullOrEmpty(battleLogUID))
			ClientSession.instance.Send("BattleLogList", battleLogUID);
	}
	
}
