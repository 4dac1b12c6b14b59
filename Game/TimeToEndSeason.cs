/*
 * Shows a countdown to the end of the season. Once connected, it asks the server for the remaining
 * seconds and stores the reply together with the device time it arrived. Each frame then subtracts
 * the time passed since that reply.
 */
using Lanes;
using System;
using UnityEngine;

public class TimeToEndSeason : MonoBehaviour
{
    public UILabel label;

    private int secondsToEndSeason;

    private bool isInitialized;

    public UILabel labelDescription;

    private TimeSpan remainingTime;

    private DateTime deviceCurrentTime = DateTime.MinValue;

    private System.Collections.IEnumerator Start()
    {
        while (!ClientSession.IsConnected)
            yield return null;

        isInitialized = true;

        ClientSession.instance.OnMessage += OnMessage;

        ClientSession.instance.Send("SesonRemainingSeconds");

        secondsToEndSeason = 0;
        label.text = string.Empty;
    }

    private void OnDestroy()
    {
        // Unsubscribes only if Start got far enough to subscribe.
        if (isInitialized)
        {
            ClientSession.instance.OnMessage -= OnMessage;
        }
    }


    void Update()
    {
        if (secondsToEndSeason > 0)
        {
            TimeSpan diff = DateTime.Now - deviceCurrentTime;
            // This reduces to the received seconds minus the time since the reply: 3600 received
            // 600 s ago leaves 3000 s.
            remainingTime = (DateTime.Now.AddSeconds(secondsToEndSeason) - diff) - DateTime.Now;

            label.text = DateTimeTools.countDownDHMS(remainingTime);
            // Once the time runs out, the description switches to the finished text and the
            // countdown object is turned off.
            if (remainingTime.TotalSeconds < 0)
            {
                labelDescription.GetComponent<LocalizeLabel>().SetText("TID_SEASON_FINISHED");
                this.gameObject.SetActive(false);
                this.enabled = false;
            }

        }
    }

    void OnMessage(ServiceMessages.Message m)
    {
        if (m.Type == "SesonRemainingSeconds")
        {
            secondsToEndSeason = m.GetInt(0);
            deviceCurrentTime = DateTime.Now;
        }
    }
}
