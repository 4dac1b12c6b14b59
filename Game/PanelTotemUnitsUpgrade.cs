using UnityEngine;

public class PanelTotemUnitsUpgrade : MonoBehaviour {

}
