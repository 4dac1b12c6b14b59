/*
 * Compares the scroll view's drag amount on the chosen axis with threshold and snaps that axis to
 * 1 for open or 0 for closed, leaving the other axis unchanged.
 */
using UnityEngine;
using InGame.Utils;

public class DrawerKnobScroll : DrawerKnob
{
	[Header("UIScrollView")]
	public UIScrollView scroll;
	public bool spring = true;

	protected override bool Valid { get { return scroll; } }

	protected override bool Release()
	{
		float x, y;
		scroll.GetDragAmount(out x, out y);

		bool open;
		switch (direction) {
		case Direction.Horizontal:
		default:
			open = x > threshold;
			scroll.SetDragAmount(open ? 1 : 0, y, true, spring);
			break;
		case Direction.Vertical:
			open = y > threshold;
			scroll.SetDragAmount(x, open ? 1 : 0, true, spring);
			break;
		}

		return open;
	}

}
