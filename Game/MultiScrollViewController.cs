/*
 * Shares one drag surface between a horizontal scroll view and the vertical scroll view inside the
 * centred container. On press it looks up that container's vertical view; each drag then goes to
 * one view by its larger axis, and the first axis chosen stays locked until release.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiScrollViewController : MonoBehaviour {
    public UIScrollView HorizontalScrollView;
    UIScrollView VerticalScrollView;

    public UIGrid grid;

    bool startDragHorizontal;
    bool startDragVertical;

    void OnEnable() {
        Messenger<Vector2>.AddListener(MessengerEventsEnum.MULTISCROLL_DRAG, OnDrag);
        Messenger<bool>.AddListener(MessengerEventsEnum.MULTISCROLL_PRESS, OnPress);
    }

    void OnDisable() {
        Messenger<bool>.RemoveListener(MessengerEventsEnum.MULTISCROLL_PRESS, OnPress);
        Messenger<Vector2>.RemoveListener(MessengerEventsEnum.MULTISCROLL_DRAG, OnDrag);
    }


    void OnPress(bool pressed) {
        getVerticalScrollView();
        // Presses reach both views so each can begin or end its own drag.
        if ((HorizontalScrollView) != null && enabled && NGUITools.GetActive(gameObject)) {
            HorizontalScrollView.Press(pressed);
        }
        if ((VerticalScrollView) != null && enabled && NGUITools.GetActive(gameObject)) {
            VerticalScrollView.Press(pressed);
        }
        if (!pressed) {
            startDragHorizontal = false;
            startDragVertical = false;
        }
    }

    /// <summary>
    /// An out-of-range index keeps the previous vertical view.
    /// </summary>
    void getVerticalScrollView() {
        List<Transform> containers = grid.GetChildList();

        int selected_container = getCenteredContainer(containers.Count);
        if (selected_container < containers.Count)
            VerticalScrollView = containers[selected_container].GetComponentInChildren<UIScrollView>();
    }

    void OnDrag(Vector2 delta) {
        // A drag with equal x and y movement goes to neither view.
        if ((HorizontalScrollView) != null && NGUITools.GetActive(this) && Mathf.Abs(delta.x) > Mathf.Abs(delta.y) && !startDragVertical) {
            startDragHorizontal = true;
            HorizontalScrollView.Drag();
        }
        if ((VerticalScrollView) != null && NGUITools.GetActive(this) && Mathf.Abs(delta.x) < Mathf.Abs(delta.y) && !startDragHorizontal) {
            startDragVertical = true;
            VerticalScrollView.Drag();
        }
    }

    void OnScroll(float delta) {

    }

    public void OnPan(Vector2 delta) {
        if ((HorizontalScrollView) != null && NGUITools.GetActive(this) && Mathf.Abs(delta.x) > Mathf.Abs(delta.y) && !startDragVertical) {
            startDragHorizontal = true;
            HorizontalScrollView.OnPan(delta);
        }
        if ((VerticalScrollView) != null && NGUITools.GetActive(this) && Mathf.Abs(delta.x) < Mathf.Abs(delta.y) && !startDragHorizontal) {
            startDragVertical = true;
            VerticalScrollView.OnPan(delta);
        }
    }

    /// <summary>
    /// Converts the horizontal panel's clip offset to a container index. Example: 4 containers of
    /// width 200 give start -400; offset -100 gives (-400 + 100) / 200 = -1.5, truncated to -1, so
    /// container 1.
    /// </summary>
    public int getCenteredContainer(int numContainers) {
        float size = grid.GetComponent<UIGrid>().cellWidth;

        float start = -(numContainers * size) / 2.0f;

        float position = HorizontalScrollView.GetComponent<UIPanel>().clipOffset.x;

        int respectiveContainer = (int) ((start - position) / size);

        return Mathf.Abs(respectiveContainer);
    }

}
