/*
 * Starts empty and hidden. Once the profile is loaded, it copies target_value's text and active
 * state onto value every second, for as long as it is enabled.
 */
using System.Collections;
using UnityEngine;

public class WarLobbyNotifications : MonoBehaviour {

    public UILabel value;
    public UILabel target_value;
   
    void OnEnable()
    {
        value.text = string.Empty;
        value.gameObject.SetActive(false);
        StartCoroutine(CheckNewMissions());
    }

    IEnumerator CheckNewMissions() {
        while (PlayerProfile.Instance.data == null) {
            yield return null;
        }

        if (value != null && target_value != null) {
            value.text = target_value.text;
            value.gameObject.SetActive(target_value.gameObject.activeSelf);
        }

        yield return new WaitForSeconds(1);
        StartCoroutine(CheckNewMissions());
    }
}
