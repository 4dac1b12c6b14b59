/*
 * Relays NGUI press and drag events through Messenger, disabling its box collider while dragging
 * and re-enabling it on release.
 */
using UnityEngine;

public class MultiScrollView : MonoBehaviour {
    void OnPress(bool pressed) {
        Messenger<bool>.Broadcast(MessengerEventsEnum.MULTISCROLL_PRESS, pressed);
        if (!pressed) {
            gameObject.GetComponent<BoxCollider>().enabled = true;
        }
    }

    void OnDrag(Vector2 delta) {
        gameObject.GetComponent<BoxCollider>().enabled = false;
        Messenger<Vector2>.Broadcast(MessengerEventsEnum.MULTISCROLL_DRAG, delta);
    }
}
