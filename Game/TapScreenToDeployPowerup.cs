/*
 * Turns lane clicks into powerup deployment for the unit type selected in the deploy HUD. It
 * subscribes to LANE_CLICK only while enabled, checks the selection, the simulation and the
 * player's units of that type, enforces a lane rule that depends on team, then asks GameManager to
 * deploy and broadcasts feedback.
 */
using Common;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

class TapScreenToDeployPowerup : MonoBehaviour
{
    LaneSelectionController laneSelection;

    void OnEnable()
    {
        Messenger<int>.AddListener(MessengerEventsEnum.LANE_CLICK, OnLaneClick);
    }

    void OnDisable()
    {
        Messenger<int>.RemoveListener(MessengerEventsEnum.LANE_CLICK, OnLaneClick);
    }

    private void OnLaneClick(int lane)
    {
        if (Hud_HeroDeploy.UnitSelected == UnitType.None)
        {
            Messenger.Broadcast(MessengerEventsEnum.FEEDBACK_NO_UNIT_SELECTED);
            return;
        }

        Simulation simulation = GameManager.Instance.GetSimulation();
        if (simulation == null)
        {
            return;
        }

        IEnumerable<Common.GameObject> playerUnits = simulation
            .GetObjectsByType(GameObjectType.Unit, GameManager.Instance.GetPlayerTeam())
            .Where(o => o.unitType == Hud_HeroDeploy.UnitSelected);

        // With no units of the selected type on the player's team there is no lane to compare
        // with, so the click is ignored without feedback.
        if (playerUnits.Count() == 0)
        {
            return;
        }

        // Only the first matching unit's lane is used: a Red player must click that lane and a
        // Blue player any other lane; with the unit in lane 1, a click on lane 2 is rejected for
        // Red and allowed for Blue.
        if (lane != playerUnits.First().lane && GameManager.Instance.GetPlayerTeam() == PlayerTeam.Red
            ||
            lane == playerUnits.First().lane && GameManager.Instance.GetPlayerTeam() == PlayerTeam.Blue)
        {
            Messenger.Broadcast(MessengerEventsEnum.FEEDBACK_POWERUP_DEPLOY_WRONG_LANE);
            return;
        }

        GameManager.Instance.DeployPowerup(Hud_HeroDeploy.UnitSelected);
        ShowFeedback(lane);
    }

    void ShowFeedback(int lane)
    {
        // Mana is checked before cooldown, so when both fall short only the no-mana message is
        // sent; these reads happen after DeployPowerup has been called.
        if (GameManager.Instance.GetPlayerMana() < GameManager.Instance.GetPowerupMana(Hud_HeroDeploy.UnitSelected))
        {
            Messenger.Broadcast(MessengerEventsEnum.FEEDBACK_NO_MANA);
        }
        else if (GameManager.Instance.GetPowerupCooldown(Hud_HeroDeploy.UnitSelected) > 0)
        {
            Messenger.Broadcast(MessengerEventsEnum.FEEDBACK_POWERUP_COOLDOWN);
        }
        else
        {
            ShowDeployFeedback(lane);
        }
    }

    void ShowDeployFeedback(int lane)
    {
        // Found once by scene search and reused on later deploys.
        if (laneSelection == null)
        {
            laneSelection = UnityEngine.Object.FindObjectOfType<LaneSelectionController>();
        }

        laneSelection.Show(false);
        laneSelection.SelectLane(lane, false);
    }
}
