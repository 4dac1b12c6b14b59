/*
 * Drag-and-drop handler for a hero deploy button. While a drag is active, each frame it raycasts
 * from the dragged item's screen position into the lane layer and broadcasts the lane under it, or
 * -1. Starting a drag selects the unit and sets the Dragged animator flag. Release clears the flag
 * and the lane highlight, then unselects, falls back to a lane click, or deploys the unit through
 * GameManager.
 */
using UnityEngine;
using System.Linq;
using Common;
using GameObject = UnityEngine.GameObject;

public class DragDropUnit : UIDragDropItem {
	
	Hud_HeroDeploy hudCharacter;
    [HideInInspector]
    public bool isCopy = false;
	int uiLanesMask;
	Camera gameCamera;

	protected override void Awake() {
        isCopy = false;
		hudCharacter = GetComponent<Hud_HeroDeploy>();
		if(hudCharacter) {
			hudCharacter.dragDrop = this;
		}
		base.Awake();
		uiLanesMask = LayerMask.NameToLayer("UI scenario");
        gameCamera = NGUITools.FindCameraForLayer(uiLanesMask);
    }

    private void Update() {
        if (isCopy) {
            // The viewport point taken from the UI camera is reused on the scenario camera, so the
            // ray passes through the same screen spot in the lane view.
            Vector3 icoordinates = UICamera.currentCamera.WorldToViewportPoint(transform.position);
            Ray ray = gameCamera.ViewportPointToRay(icoordinates);
            RaycastHit hit;
            int newLaneId = -1;
            if (Physics.Raycast(ray, out hit, float.PositiveInfinity, 1 << uiLanesMask)) {
                HudGenericData hitData = hit.transform.GetComponent<HudGenericData>();
                if (hitData != null) {
                    newLaneId = hitData.laneID;
                    Messenger<int>.Broadcast(MessengerEventsEnum.LANE_DRAG_MOUSEOVER, newLaneId);
                }
            }
            // Broadcasts -1 when no lane was hit, clearing any lane highlight.
            if (newLaneId == -1) {
                Messenger<int>.Broadcast(MessengerEventsEnum.LANE_DRAG_MOUSEOVER, -1);
            }
        }
        base.Update();
	}

    protected override void OnDragDropStart() {
        isCopy = true;
		// Selects the unit if it is not already active, so that a drop can deploy it.
		if(!Hud_HeroDeploy.Get(hudCharacter.UnitType).IsActive()) {
			hudCharacter.ActivateUnit(false);
		}
		Animator anim = GetComponent<Animator>();

		// Dragged is only set when the animator declares that parameter, so animators without it
		// are skipped.
		bool hasDragged = anim.parameters.FirstOrDefault(a=>a.nameHash == Hud_HeroDeploy.AnimHash.Dragged)!=null;
		if(hasDragged)
			anim.SetBool(Hud_HeroDeploy.AnimHash.Dragged, true);

		Hud_HeroDeploy heroAux = Hud_HeroDeploy.Get(hudCharacter.UnitType);
		if(heroAux && heroAux.animHasParams.Dragged) {
			heroAux.animator.SetBool(Hud_HeroDeploy.AnimHash.Dragged, true);
		}
		base.OnDragDropStart();
	}

	protected override void OnDragDropRelease(GameObject surface) {
        Messenger<int>.Broadcast(MessengerEventsEnum.LANE_DRAG_MOUSEOVER, -1);
        Hud_HeroDeploy heroAux = Hud_HeroDeploy.Get(hudCharacter.UnitType);
		if(heroAux && heroAux.animHasParams.Dragged) {
			heroAux.animator.SetBool(Hud_HeroDeploy.AnimHash.Dragged, false);
		}
		base.OnDragDropRelease(surface);

		// Dropping on nothing or back on a hero button cancels the selection.
		if(!surface || surface.GetComponent<Hud_HeroDeploy>()!=null) {
			Hud_HeroDeploy.Unselect();
			return;
		}
		//we can only deploy it on the lane if its selected
		if(!Hud_HeroDeploy.Get(hudCharacter.UnitType).IsActive()) {
			// With the unit not selected the drop is handled as a plain lane click, and a negative
			// result unselects the unit.
			if(CameraController.Instance.ClickLanes() < 0) {
				Hud_HeroDeploy.Unselect();
			}
			return;
		}
		GameManager.Instance.DeployPowerup(hudCharacter.UnitType);
	}
}
