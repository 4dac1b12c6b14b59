/*
 * While enabled, runs updateNotification on enable and on each gacha box counter broadcast.
 */
using UnityEngine;
using System.Collections;

public class RankNotification : MonoBehaviour
{
	public GameObject notification;
	
	private void OnEnable()
	{
		Messenger.AddListener(MessengerEventsEnum.GATCHA_BOX_UPDATE_COUNTER, updateNow);
		updateNow();
	}
	
	private void OnDisable()
	{
		Messenger.RemoveListener(MessengerEventsEnum.GATCHA_BOX_UPDATE_COUNTER, updateNow);
	}
	
	void updateNow()
	{
		StartCoroutine(updateNotification());
	}
	
	IEnumerator updateNotification()
	{
		yield break;
	}
}
