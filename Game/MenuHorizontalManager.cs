/*
 * Links tab buttons to panels of a horizontally centring scroll view by array index. Clicking a
 * button centres its panel; when scrolling stops, the centred panel's button is highlighted and
 * the others dimmed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuHorizontalManager : MonoBehaviour {

    /// <summary>
    /// Tween group ids passed to PlayTweens.ResetAndPlay; buttons_status remembers the last one per
    /// button so tweens replay only on change.
    /// </summary>
    private const int buttonActive   = 32;
    private const int buttonDeactive = 33;
    public GameObject grid;
    public UIScrollView scroll;
    public GameObject[] panels;
    public UIButton[] buttons;
    private List<int> buttons_status;
    UICenterOnChild centerOnChild;
    int currentPanel;

    void OnEnable() {
        centerOnChild = grid.GetComponent<UICenterOnChild>();
        scroll.onStoppedMoving += scrollFinished;
        initButtons(buttons);
        // Reset to -1 so the first scrollFinished always highlights a button, after waiting a
        // frame for centring to settle.
        currentPanel = -1;
        StartCoroutine(setupInitialPosition());
    }


    void OnDisable() {
        scroll.onStoppedMoving -= scrollFinished;
    }


    void initButtons(UIButton[] buttons) {
        buttons_status = new List<int>();
        for (int i = 0; i < buttons.Length; i++) {
            // Each delegate carries its button's index, so buttons and panels must line up one to
            // one.
            EventDelegate newEvent = new EventDelegate(this, "OnButtonClick");
            newEvent.parameters[0].value = i;
            EventDelegate.Set(buttons[i].onClick, newEvent);

            buttons_status.Add(buttonDeactive);
        }
    }


    void OnButtonClick(int i) {
        centerOnChild.CenterOn(panels[i].transform);
        activateButton(i);
    }

    void activateButton(int i) {
        if (i == -1)
            return;
        for (int j = 0; j < buttons.Length; j++) {
            int newStatus = j == i ? buttonActive : buttonDeactive;
            if (buttons_status[j] != newStatus) {
                buttons_status[j] = newStatus;
                PlayTweens.ResetAndPlay(buttons[j].gameObject, newStatus);
            }
        }
    }

    /// <summary>
    /// Finds the centred panel's index, or -1 when none matches; activateButton ignores -1.
    /// </summary>
    void scrollFinished() {
        int panel = -1;
        for (int i = 0; i < panels.Length; i++) {
            if (panels[i] == centerOnChild.centeredObject)
                panel = i;
        }

        if(currentPanel != panel) {
            activateButton(panel);
            currentPanel = panel;
        }
    }

    IEnumerator setupInitialPosition() {
        yield return new WaitForEndOfFrame();
        scrollFinished();
    }
}
