using UnityEngine;

public class PanelTotemUnitsMaxLevel : MonoBehaviour {

}
