/*
 * On an NGUI click, notifies the tutorial once, then clears the reference so later clicks do
 * nothing.
 */
using UnityEngine;

public class TutorialButton : MonoBehaviour
{
    public Tutorial tutorial;

    void OnClick()
    {
        if (tutorial)
        {
            tutorial.OnWaitTap(this);
            tutorial = null;
            enabled = false;
        }
    }
}
