/*
 * Shows a countdown for the player's current unit upgrade. While time remains, it refreshes the
 * label every 0.1 seconds. When time runs out, it shows zero and broadcasts that the upgrade timer
 * finished.
 */
using UnityEngine;
using System.Collections;
using System;
using Lanes;

public class TimerHeroUpgrade : MonoBehaviour 
{
    public TimeSpan remainingTime;

	void OnEnable()
	{
		if(PlayerProfile.Instance.data.unit_upgrade != null)
		{
			if(PlayerProfile.Instance.data.unit_upgrade.unit != null) 
				StartCoroutine(UpdateRemainingTime(0.1f));
		}
	}

	IEnumerator UpdateRemainingTime(float delay)
	{
		if(PlayerProfile.Instance.data.unit_upgrade == null ) yield break;

		remainingUpgradeTime();

        if (remainingTime.TotalSeconds > 0)
        {
            gameObject.GetComponent<UILabel>().text = DateTimeTools.countDownDHMS(remainingTime);
            yield return new WaitForSeconds(delay);
            // Each pass starts a new coroutine after the delay, until the time runs out.
            StartCoroutine(UpdateRemainingTime(delay));
        }
        else
        {
            gameObject.GetComponent<UILabel>().text = DateTimeTools.countDownDHMS(new TimeSpan(0, 0, 0, 0));
            Messenger.Broadcast(MessengerEventsEnum.TIMER_HERO_UPGRADE_FINISHED);
        }
	}

	private void remainingUpgradeTime()
	{
		if(PlayerProfile.Instance.data.unit_upgrade == null ) return;
		
        ServiceMessages.Upgrade upgrade = Model.Unit.FindUpgrade(PlayerProfile.Instance.data.unit_upgrade.unit, PlayerProfile.Instance.data, Content.Parser);
        TimeSpan time = new TimeSpan(0, 0, upgrade.time);
        DateTime remainingDateTime = PlayerProfile.Instance.data.unit_upgrade.started + time;
		// The end time is the start plus the upgrade's duration in seconds, with one extra second
		// added. Example: a 60-second upgrade begun 30 seconds ago leaves 31 seconds.
		remainingTime = remainingDateTime - CurrentServerTime.Instance.now() + TimeSpan.FromSeconds(1);
	}
}
