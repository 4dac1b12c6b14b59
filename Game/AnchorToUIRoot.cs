/*
 * On every enable, anchors this object's widget to the GameObject tagged UIRoot; RequireComponent
 * guarantees the widget exists.
 */
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
public class AnchorToUIRoot : MonoBehaviour
{
    private void OnEnable()
    {
        var widget = GetComponent<UIWidget>();
        var uiRoot = GameObject.FindGameObjectWithTag("UIRoot");

        widget.SetAnchor(uiRoot);
    }
}
