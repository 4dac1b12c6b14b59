/*
 * Shows a countdown for a pending bonus spawn. Init reads the spawn task named by a server
 * command, places this object at the command's lane position at the hint height, and can build a
 * UI widget with the bonus icon. FixedUpdate drains the countdown, gives the widget the fraction
 * left, and destroys both at zero. LateUpdate keeps the widget over the anchor on screen.
 */
using System;
using System.Linq;
using CoreGame;
using Common;
using InGame.Utils;
using Lanes;
using Messages;
using UnityEngine;
using Math = System.Math;
using GameUtils = CoreGame.GameUtils;

public class PickupAnticipation : MonoBehaviour
{
    [Comment("All optional")]
    public UnityEngine.GameObject uiPrefab;

    public Transform anchor;

    private Camera cameraUI;
    private Camera cameraGame;
    private PickupAnticipationUI ui;

    float time;
    float startTime;

    public void Init(PlayerCommand serverCommand, Common.Globals globals)
    {
        var st = GameManager.Instance.GetSimulation().GetSpawnBonusTask(serverCommand.key);
        // The countdown starts at the shorter of the task's original time and the bonus charge.
        // Init must run before the first FixedUpdate, or time starts at zero and the object is
        // destroyed at once.
        time = startTime = Math.Min(st.originalTime, st.description.stats.charge);
        transform.position = GameUtils.GetPosition(globals, serverCommand.posx, serverCommand.laneId)
            .WithY(LevelData.Instance.hintY);

        if (uiPrefab)
        {
            cameraUI = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("Ui menus"));
            cameraGame = NGUITools.FindCameraForLayer(gameObject.layer);

            ui = NGUITools.AddChild(cameraUI.transform.parent.gameObject, uiPrefab).GetComponent<PickupAnticipationUI>();
            ui.SetIcon(st.description.stats.name);
        }
    }

    void FixedUpdate()
    {
        time -= Time.fixedDeltaTime;

        if (ui)
        {
            // For example, a startTime of 2 and a time of 0.5 give 0.25.
            ui.SetValue(Mathf.Clamp01(time / startTime));
        }

        if (time <= 0f)
        {
            if (ui) Destroy(ui.gameObject);
            Destroy(gameObject);
        }
    }

    void LateUpdate()
    {
        if (ui && anchor)
        {
            var pos = cameraGame.WorldToViewportPoint(anchor.position);
            var inViewport = InViewport(pos);

            if (inViewport)
            {
                // The viewport z is a distance from the camera. A UI camera at z = -10 therefore
                // places the widget 10 units in front of it.
                pos.z = -cameraUI.transform.position.z;
                ui.transform.position = cameraUI.ViewportToWorldPoint(pos);
            }
            ui.gameObject.SetActive(inViewport);
        }
    }

    bool InViewport(Vector3 pos)
    {
        return pos.z > 0 && pos.x > 0 && pos.x < 1 && pos.y > 0 && pos.y < 1;
    }
}
