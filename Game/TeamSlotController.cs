/*
 * Subclasses UIDragDropItem without adding members, so it behaves exactly as that base.
 */
using UnityEngine;
using Lanes;
using Model;

public class TeamSlotController : UIDragDropItem
{
}
