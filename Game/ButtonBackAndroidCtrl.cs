/*
 * Keeps a stack of registered buttons and maps the Escape key, which is Android's back key, onto
 * the topmost one. With no live button, it broadcasts a back event instead.
 */
using UnityEngine;
using System.Collections.Generic;

public class ButtonBackAndroidCtrl : MonoBehaviour {

    public UIButton warLobbyButton;
    private List<UIButton> buttons = new List<UIButton>();

    void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            // Drops destroyed buttons from the top first, so the click goes to the newest button
            // that still exists.
            while (buttons.Count > 0 && buttons[buttons.Count - 1] == null)
                buttons.RemoveAt(buttons.Count - 1);
            if (buttons.Count > 0)
                buttons[buttons.Count - 1].SendMessage("OnClick");
            else {                                
                Messenger.Broadcast(MessengerEventsEnum.BACK_BUTTON_CLICKED);
            }
        }
    }

    void InitializeButtons(){
        if(buttons == null){
            buttons = new List<UIButton>();
        }
    }

    public void AddButtonToList(UIButton button) {
        InitializeButtons();
        buttons.Add(button);
    }

    /// <summary>
    /// Removes the button only if it is on top. A button unregistered from deeper in the stack
    /// stays in the list.
    /// </summary>
    public void RemoveFromList(UIButton button) {
        InitializeButtons();
        if (buttons.Count > 0 && buttons[buttons.Count - 1] == button)
            buttons.RemoveAt(buttons.Count - 1);
    }
}
