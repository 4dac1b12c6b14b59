/*
 * Declares a drag-and-drop item subclass that adds no members of its own.
 */
using UnityEngine;
using ServiceMessages;

public class HeroCardController : UIDragDropItem {           
}
