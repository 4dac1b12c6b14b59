/*
 * Editor tool that places this object on a lane at a given distance along it, using the lane
 * settings of the scene's LevelData.
 */
using CoreGame;
using UnityEngine;

[ExecuteInEditMode]
public class LaneAttach : MonoBehaviour
{
    public float position;
    public int lane;

    public Vector3 offset;

    private Common.Globals globals;

    /// <summary>
    /// Needs a LevelData in the scene; the Globals object is created once and reused on later runs.
    /// </summary>
    [ContextMenu("Execute")]
    protected void Execute()
    {
        if (globals == null)
        {
            globals = new Common.Globals();
        }

        var level = FindObjectOfType<LevelData>();
        globals.invokerOffset = level.invokerOffset;
        globals.laneLength = level.laneLength;
        globals.commonZone = level.commonZone;
        var halfLength = level.laneLength / 2;

        // With laneLength 100, a position of 70 is clamped to 50.
        position = Mathf.Clamp(position, -halfLength, halfLength);

        var savedTeam = GameUtils.GetPlayerTeam();

        // Force red team which is the one using the coordinate system
        GameUtils.SetPlayerTeam(Common.PlayerTeam.Red);
        transform.position = GameUtils.GetPosition(globals, position, lane) + offset;

        // Restores the saved team so running the tool leaves the player team unchanged.
        GameUtils.SetPlayerTeam(savedTeam);
    }
}
