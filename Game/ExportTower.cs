/*
 * Lane attachment tagged with its owning team and coop player index.
 */
using CoreGame;
using UnityEngine;

public class ExportTower : LaneAttach
{
    [Tooltip("Side")]
    public Common.PlayerTeam team;
    [Tooltip("Player within the same team (i.e. coop)")]
    public int subteam = 0;
}
