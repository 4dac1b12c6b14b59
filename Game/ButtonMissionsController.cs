/*
 * Keeps a missions-button badge current by polling quest state. A coroutine started on enable
 * waits for the player profile and its data, then rechecks every reloadTime seconds. Any claimable
 * quest shows the claim text. Otherwise a quest whose next one can be fetched shows the
 * new-mission text, and with neither the badge is hidden.
 */
using System.Collections;
using Lanes;
using Model;
using InGame.Utils;
using ServiceMessages;
using UnityEngine;

public class ButtonMissionsController : MonoBehaviour
{
    public UILabel notification;
    public float reloadTime = 1f;

    void OnEnable()
    {
        notification.gameObject.SetActive(false);
        StartCoroutine (nextUpdate());
    }

    void UpdateQuestButtonState()
    {
        // Falls back to three quest slots when the global content table isn't loaded.
        int num_quests = Content.Globals != null ? Content.Globals.GetInt("NUM_QUESTS") : 3;
        bool comeback = false; bool claim = false;

        for(int i = 0; i < num_quests; ++i)
        {
            if(Quests.CanClaim(PlayerProfile.Instance.data, Content.Parser, i))
                claim = true;
            if(Quests.CanGetNext(PlayerProfile.Instance.data, Content.Parser, i, CurrentServerTime.Instance.now()))
                comeback = true;
        }
        notification.text = claim ? LocUtils.Localize("TID_MISSION_CLAIM") : LocUtils.Localize("TID_NEW_MISSION_SHORT");
        notification.gameObject.SetActive(claim || comeback ? true : false);
    }

    IEnumerator nextUpdate()
    {
        while (true) {
            // Checked on every pass, so a missing profile pauses the updates without ending the
            // loop.
            while (PlayerProfile.Instance == null || PlayerProfile.Instance.data == null)
                yield return null;

            UpdateQuestButtonState();

            yield return new WaitForSeconds(reloadTime);
        }
    }
}
