/*
 * Keeps this UI object over a 3D world point each frame, adding an offset combined with
 * lossyScale.
 */
using UnityEngine;

public class StayOnWorldPosition : MonoBehaviour
{
    public Camera camera3D;
    public Camera cameraUI;
    public Vector3 position;
    public Vector3 delta2DPosition;

    public void UpdatePosition()
    {
        if (camera3D && cameraUI)
        {
            var vp = camera3D.WorldToViewportPoint(position);
            // ViewportToWorldPoint treats z as distance from the camera, so a UI camera at z -10
            // gives a distance of 10.
            vp.z = -cameraUI.transform.position.z;
            transform.position = cameraUI.ViewportToWorldPoint(vp) + InGame.Utils.UnityUtils.Multiply(transform.lossyScale, delta2DPosition);
        }
    }

    void Update()
    {
        UpdatePosition();
    }
}
