/*
 * Keeps a UI element over a world object. SetParent picks the target, and each frame the target's
 * position is projected by the camera rendering its layer into viewport space. It is then
 * re-centred and converted to screen units of the camera rendering this element's layer, which
 * become the element's local position. UpdatePosition reads parentTransform directly, so a target
 * must be set first.
 */
using UnityEngine;

public class WorldToUIPosition : MonoBehaviour
{
    private Transform parentTransform;
    private Camera mGameCamera;
    private Camera mUICamera;
    private Transform prevTargetObject = null;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (parentTransform == null)
        {
            return;
        }
        UpdatePosition();
    }

    /// <summary>
    /// A null argument clears the target, after which Update does nothing.
    /// </summary>
    public void SetParent(GameObject parentObj)
    {
        if (parentObj != null)
        {
            this.parentTransform = parentObj.transform;
            UpdatePosition();
        }
        else
        {
            this.parentTransform = null;
        }
    }

    
    public void UpdatePosition()
    {
        if (prevTargetObject != parentTransform)
        {
            mGameCamera = NGUITools.FindCameraForLayer(parentTransform.gameObject.layer);
            mUICamera = NGUITools.FindCameraForLayer(this.gameObject.layer);
        }
        Vector3 localPos = mGameCamera.WorldToViewportPoint(parentTransform.position);
        // Viewport coordinates run from 0 to 1 from the bottom left, so subtracting 0.5 measures
        // the result from the centre. For example, a viewport x of 0.75 on a 1920-pixel-wide
        // camera becomes 480.
        localPos.x = localPos.x - 0.5f;
        localPos.y = localPos.y - 0.5f;
        Vector3 pos = mUICamera.ViewportToScreenPoint(localPos);
        pos.z = -mUICamera.transform.position.z;
        transform.localPosition = pos;
    }
}
