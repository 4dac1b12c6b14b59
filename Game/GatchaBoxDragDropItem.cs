using UnityEngine;

/// <summary>
/// The held box the player drags onto the gacha altar to open it. Dropped on the altar (the object
/// of a GachaController, which also gets the drag-over and drag-out events) it opens the box;
/// wherever it is dropped, it goes back to where it was picked up. GachaController turns it off
/// (interactable) while a box opens or none is held.
/// </summary>
public class GatchaBoxDragDropItem : UIDragDropItem
{
	private Vector3 startPosition;

	protected override void OnDragDropStart()
	{
		startPosition = transform.localPosition;
		base.OnDragDropStart();
	}

	protected override void OnDragDropRelease(GameObject surface)
	{
		base.OnDragDropRelease(surface);
		transform.localPosition = startPosition;

		GachaController altar = NGUITools.FindInParents<GachaController>(surface);
		if (altar != null)
			altar.OpenBox();
	}
}
