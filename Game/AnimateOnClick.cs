/*
 * On a mouse press over this object, fires the Animator's Unlock trigger. It fires only while
 * layer 0 is in the idle state and a ray from the UI camera through the pointer hits no collider.
 */
using InGame.Utils;
using Lanes;
using UnityEngine;
using ServiceMessages;
using Common;
using Model;

public class AnimateOnClick : MonoBehaviour {
    void OnMouseDown()
    {
        if (UICamera.currentCamera == null)
        {
            return;
        }
        Ray r = UICamera.currentCamera.ScreenPointToRay(Input.mousePosition);
        bool allow = !Physics.Raycast(r);
        if (allow)
        {
            Animator an = GetComponent<Animator>();
            if (!an) return;
            if (an.GetCurrentAnimatorStateInfo(0).IsName("idle"))
            {
                an.SetTrigger("Unlock");
            }
        }
    }
}
