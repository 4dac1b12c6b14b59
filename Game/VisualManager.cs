/*
 * Scene-wide singleton that selects and unselects units. Selecting adds the selection effect once
 * and shows the hint for the local player's own unit, or hides the current hint for any other
 * unit; it can also make the camera follow. Unselecting stops the follow and hides the hint.
 */
using CoreGame;
using UnityEngine;
using System.Linq;
using InGame.Utils;

public class VisualManager : MonoBehaviour
{
    public GameObject tapHUDLane;
    public GameObject spotlight;
    public CameraController camc;
    public LaneSelectionController laneSelectionController;

    public bool SelectedUnitChanged
    {
        get;set;
    }

    public static VisualManager Instance
    {
        get;
        private set;
    }

    void Awake()
    {
        Instance = this;
        // The lane selection controller is switched on in Awake, before any Start runs.
        laneSelectionController.gameObject.SetActive(true);
    }

    void Start()
    {
        // Replaces any inspector value with the CameraController on this object.
        camc = GetComponent<CameraController>(); 
        SelectedUnitChanged = false;
        tapHUDLane.SetActive(false);
    }

    public void SelectUnit(GameObject unit, bool follow = true)
    {
        if (unit == null) {
            return;
        }
        Common.GameObject model = unit.GetComponent<ModelConnection>().model;
        
        if (ViewEffectsData.Instance.selectedFXPrefab)
        {
            var children = unit.transform.Children();
            // Checks the unit's children for one tagged SELECTED_LIGHT; the effect is added only
            // when no child has that tag.
            var hasLight = children.Any(t =>
            {
                Tags tags = t.GetComponent<Tags>();
                return tags && tags.Check("SELECTED_LIGHT");
            });
            if (hasLight == false)
            {
                NGUITools.AddChild(unit, ViewEffectsData.Instance.selectedFXPrefab);
            }
        }

        if (model.owner == GameManager.Instance.GetPlayerConfig().profile.id)
        {
            HintViewer hv = unit.GetComponent<HintViewer>();
            if (hv)
            {
                hv.Activate();
            }
        }
        else if (HintViewer.Current)
        {
            HintViewer.Current.Deactivate();
        }
        if (follow) {
            camc.StartFollow(unit, false);
        }
    }

    public void UnSelect()
    {
        camc.EndFollow(false);
        if (HintViewer.Current)
        {
            HintViewer.Current.Deactivate();
        }
    }
}
