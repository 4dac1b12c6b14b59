/*
 * Shows or hides a target once the player's battle count passes a content-defined threshold. It
 * can also make the target appear only the first time that happens.
 */
using UnityEngine;
using System.Collections;
using System;

public class DisableByBattles : MonoBehaviour{

	public string contentId;

    public bool invert;

    public bool enableOnce;
    public string enableOnceId;

    public GameObject target;
	
	void OnEnable () {
        if (target == null)
        {
            target = gameObject;
        }
        StartCoroutine(DisableIfRequired());
	}

    /// <summary>
    /// Polls each frame until the content and the profile are ready. Then active = numBattles &gt;
    /// threshold, where a missing key counts as 0. For example, a threshold of 5 with 6 battles is
    /// active. With enableOnce, the first active run records enableOnceId and saves the profile,
    /// and later runs are treated as inactive. invert flips the final state.
    /// </summary>
    IEnumerator DisableIfRequired()
    {
        while (!Lanes.Content.Downloaded || PlayerProfile.Instance.data == null)
        {
            yield return null;
        }

        bool active = PlayerProfile.Instance.data.numBattles > Lanes.Content.Globals.GetInt(contentId, 0);
        if (active && enableOnce)
        {
            if (!PlayerProfile.Instance.data.completed_tutorials.Contains(enableOnceId))
            {
                PlayerProfile.Instance.data.completed_tutorials.Add(enableOnceId);
                PlayerProfile.Instance.Save();
            } else {
                active = false;
            }            
        }
        target.SetActive(!invert ? active : !active);
    }

}
