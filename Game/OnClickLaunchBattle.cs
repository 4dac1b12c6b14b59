/*
 * On click, finds the first PanelWarLobbyManager in the scene and starts a casual match through
 * it.
 */
using UnityEngine;

public class OnClickLaunchBattle : MonoBehaviour {



    void OnClick() {

        FindObjectOfType<PanelWarLobbyManager>().OnButtonCasualPressed();

    }
}
