/*
 * Plain inspector data tagging an object with a unit type and lane ID.
 */
using CoreGame;
using UnityEngine;

public class HudGenericData : MonoBehaviour
{
    public Common.UnitType unitType;
    public int laneID;
}
