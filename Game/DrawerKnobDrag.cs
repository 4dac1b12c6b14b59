/*
 * Decides open or closed from where the dragged content sits inside its panel's clip region, then
 * plays the open or close tweens from their current position.
 */
using UnityEngine;
using InGame.Utils;

public class DrawerKnobDrag : DrawerKnob
{
	public UIDragObject dragObject;

	public GameObject tweens;
	public int openTweens = 55;
	public int closeTweens = 56;

	protected override bool Valid { get { return dragObject && tweens; } }

	protected override bool Release()
	{
		// Calculate drag object screen rect:

		var corners = dragObject.contentRect.worldCorners;
		Vector3 midCorner = 0.5f * (corners[0] + corners[3]);

		Vector4 baseClip = dragObject.panelRegion.baseClipRegion;
		// Builds the clip rect in world space: the panel position plus the clip offset, with both
		// the offset and the size scaled by lossyScale.
		Vector2 pos = (Vector2)dragObject.panelRegion.transform.position + 
			new Vector2(baseClip.x, baseClip.y).Multiply(dragObject.panelRegion.transform.lossyScale);
		Vector2 size = new Vector2(baseClip.z, baseClip.w).Multiply(dragObject.panelRegion.transform.lossyScale);;
		Vector2 posMin = pos - 0.5f * size;
		Vector2 posMax = pos + 0.5f * size;

		// Compute threshold
		float inBounds = 0;

		switch (direction) {
		case Direction.Horizontal:
			// InverseLerp clamps to 0..1. For example, bounds of -100..100 and a midpoint of 40
			// give 0.7, which opens the drawer at a threshold of 0.5.
			inBounds = Mathf.InverseLerp (posMin.x, posMax.x, midCorner.x);
			break;
		case Direction.Vertical:
			inBounds = Mathf.InverseLerp(posMin.y, posMax.y, midCorner.y);
			break;
		}

		var open = inBounds > threshold;

		// Invoke tweens
		PlayTweens.PlayFromCurrentPosition(tweens, open ? openTweens : closeTweens, true);

		return open;
	}

}
