/*
 * Static helpers for pointer input over units: a screen-space side test against a unit, and a
 * physics raycast from the main camera that finds the unit under the mouse and checks whether the
 * local player owns it.
 */
using UnityEngine;

class ControlsHelper
{
    static GameManager gameManager;

    /// <summary>
    /// False whenever no unit is selected in the deploy HUD; otherwise true when the unit's
    /// projected screen x lies to the right of the mouse x.
    /// </summary>
    public static bool IsBehindUnit(Camera camera, Vector3 mousePosition, GameObject unit)
    {
        if (Hud_HeroDeploy.UnitSelected == Common.UnitType.None)
        {
            return false;
        }

        return camera.WorldToScreenPoint(unit.transform.position).x > mousePosition.x;
    }

    /// <summary>
    /// Looks the component up on the object tagged MainCamera once and reuses it afterwards.
    /// </summary>
    private static GameManager GameManager()
    {
        if (gameManager != null) { return gameManager; }
        gameManager = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<GameManager>();
        return gameManager;
    }

    public static bool IsOverFriendlyUnit()
    {
        ModelConnection model = UnderMouseModel();
        if (model == null) { return false; }
        return model.model.owner == GameManager().GetPlayerConfig().profile.id;
    }

    public static ModelConnection UnderMouseModel()
    {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        // Only the nearest hit within 10000 units counts, and it must be tagged Unit; the result
        // is still null if that object has no ModelConnection.
        if (Physics.Raycast(ray, out hit, 10000))
        {
            GameObject obj = hit.collider.gameObject;
            if (obj.tag == "Unit")
            {
                ModelConnection model = obj.GetComponent<ModelConnection>();
                return model;
            }
        }
        return null;
    }
}
