/*
 * Closes the panel when it loses focus. Enabling makes it UICamera's selected object, and on
 * deselection it waits 0.2 seconds, then sends itself OnClick.
 */
using UnityEngine;
using System.Collections;

public class CloseWarLobbyPanel : MonoBehaviour
{
    bool bPanelShowed = false;

    void OnEnable()
    {
        bPanelShowed = true;
        UICamera.selectedObject = gameObject;
    }

    void OnSelect(bool isSelected)
    {
        if (isSelected == false && bPanelShowed == true)
        {
            StartCoroutine(WaitAndSendClick());
        }
    }

    IEnumerator WaitAndSendClick()
    {
        yield return new WaitForSeconds(0.2f);
        gameObject.SendMessage("OnClick");
    }
}
