/*
 * Holds a level's lane measurements and hint layers and exposes the measurements as a
 * Common.Globals object; the live instance is reachable through Instance.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LevelData : MonoBehaviour
{
    public float commonZone;
    public float invokerOffset;
    public float laneLength;

    public Transform redLeaderPosition;
    public Transform blueLeaderPosition;

    public GameObject topLaneHintLayer;
    public GameObject bottomLaneHintLayer;

    public float invokerStripWidth = 6;
    public float hintLayerLength = 84;
    public float hintLayerWidth = 20;
    public float hintLayerAspectRatio = 1;
    public float hintY;
    private Common.Globals globals;

    public static LevelData Instance { get; private set; }

    public IEnumerable<GameObject> LaneHintLayers
    {
        get { return InGame.Utils.LinqEx.Sequence(new[] { bottomLaneHintLayer, topLaneHintLayer }); }
    }

    /// <summary>
    /// Hides both hint layers until something shows them and moves the level object to the world
    /// origin.
    /// </summary>
    public void Awake()
    {
        Instance = this;
        if (topLaneHintLayer)
        {
            topLaneHintLayer.SetActive(false);
        }
        if (bottomLaneHintLayer)
        {
            bottomLaneHintLayer.SetActive(false);
        }
        transform.position = Vector3.zero;
    }

    public void OnDestroy()
    {
        // Clears Instance only if no other LevelData has replaced it meanwhile.
        if (Instance == this)
        {
            Instance = null;
        }
    }


    /// <summary>
    /// Editor tool: measures every SWS path in the scene and stores the longest as laneLength. With
    /// no paths it logs an error and sets 0; unequal lengths log an error but still take the
    /// longest, so 84 and 84.5 give 84.5.
    /// </summary>
    [ContextMenu("Calculate Lane Length")]
    protected void CalculateLaneLength()
    {
        float? maxLength = null;
        float? minLength = null;

        foreach (var pathManager in FindObjectsOfType<SWS.PathManager>())
        {
            var lanePos = pathManager.waypoints.Select(wp => wp.position).ToArray();
            var pathLength = SWS.WaypointManager.GetPathLength(lanePos);

            if (!maxLength.HasValue || (maxLength.HasValue && pathLength > maxLength.Value))
            {
                maxLength = pathLength;
            }

            if (!minLength.HasValue || (minLength.HasValue && pathLength < minLength.Value))
            {
                minLength = pathLength;
            }
        }

        if (!maxLength.HasValue || !minLength.HasValue)
        {
            Debug.LogError("No lanes found! Couldn't find any SWS.PathManager component!");
            maxLength = 0;
        }
        else if (!Mathf.Approximately(maxLength.Value, minLength.Value))
        {
            Debug.LogError(string.Format("Lane length ranging from {0:0.000} to {1:0.000}", minLength, maxLength));
            
        }
        laneLength = maxLength.Value;
    }

    /// <summary>
    /// Returns the same Globals object on every get, refreshed from the current fields each time,
    /// so holders of an earlier reference also see the new values.
    /// </summary>
    public Common.Globals Globals
    {
        get
        {
            if (globals == null)
            {
                globals = new Common.Globals();
            }
            globals.commonZone = commonZone;
            globals.invokerOffset = invokerOffset;
            globals.laneLength = laneLength;
            return globals;
        }
    }
}
