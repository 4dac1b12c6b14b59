/*
 * Declares no members of its own beyond those inherited from MonoBehaviour.
 */
using UnityEngine;

public class PanelAbilityMaxLevel : MonoBehaviour {

}
