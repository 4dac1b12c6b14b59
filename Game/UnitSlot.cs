/*
 * Inspector data for a slot: object type, team and radius.
 */
using UnityEngine;

public class UnitSlot : MonoBehaviour
{
    public Common.GameObjectType type;
    public Common.PlayerTeam     team;
    public float                 radius;
    public UnitSlot() {}
}
