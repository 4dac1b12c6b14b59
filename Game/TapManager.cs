/*
 * Handles taps that no UI widget consumes. A tap raycasts from the main camera, and a hit on a
 * "Unit"-tagged object with a ModelConnection selects it unless it is a minion. Own units also
 * toggle their hero deploy button and broadcast PLAYER_UNIT_CLICKED, and every selected unit
 * broadcasts UNIT_CLICKED. The SET_UNITS_CLICKABLE listener, added in Awake and removed in
 * OnDestroy, switches tap handling on or off.
 */
using Common;
using GameObject = UnityEngine.GameObject;
using UnityEngine;

public class TapManager : MonoBehaviour
{
	private VisualManager vm;
	bool unitsClickable = true;

	void Awake()
	{
		vm = VisualManager.Instance;

		// Makes this object the NGUI fall-through target, which is how unhandled taps reach
		// OnClick.
		UICamera.fallThrough = gameObject;

		Messenger<Parameters>.AddListener(MessengerEventsEnum.SET_UNITS_CLICKABLE, OnSetUnitsClickable);
	}

	void OnDestroy()
	{
		Messenger<Parameters>.RemoveListener(MessengerEventsEnum.SET_UNITS_CLICKABLE, OnSetUnitsClickable);
	}

	public void OnClick()
	{
		if (!unitsClickable) return;

		var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;

		if (Physics.Raycast(ray, out hit, 10000f))
		{
			var go = hit.collider.gameObject;
			
		    if (go.tag == "Unit")
			{
				ModelConnection modelConnection = go.GetComponent<ModelConnection>();

				if (modelConnection != null)
				{
					var unitType = modelConnection.model.unitType;
					var team = modelConnection.model.team;

					if (modelConnection.model.type == GameObjectType.Minion) return;

					vm.SelectUnit(go, true);

					// Ownership is decided by comparing the owner with the player's profile id,
					// not by team.
					bool isEnemy = modelConnection.model.owner != GameManager.Instance.GetPlayerConfig().profile.id;

					if (!isEnemy)
					{
						SetToggle(unitType, team);

						Parameters parameters = new Parameters();
						parameters.Add("name", unitType.ToString());

						Messenger<Parameters>.Broadcast(MessengerEventsEnum.PLAYER_UNIT_CLICKED, parameters);
					}

					Messenger<GameObject, string>.Broadcast(MessengerEventsEnum.UNIT_CLICKED, go, modelConnection.model.owner);
				}
				else
				{
					Debug.LogWarning("no model connection found on " + go.name);
				}						
		    }
		}		   		
	}

	void SetToggle(Common.UnitType unitType, Common.PlayerTeam team)
	{
		Hud_HeroDeploy heroDeploy = Hud_HeroDeploy.Get(unitType);

		if (heroDeploy != null)
			heroDeploy.OnClick();		
	}

	void OnSetUnitsClickable(Parameters eventParams)
	{
		// A missing "value" parses as false, which disables tap handling.
		unitsClickable = eventParams.ParseBool("value", false);
	}
}
