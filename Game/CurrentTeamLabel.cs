using UnityEngine;

/// <summary>
/// Shows the team number counted from 1 out of the team total, for example 0 and 3 teams give
/// "1/3".
/// </summary>
public class CurrentTeamLabel : MonoBehaviour {        
    private UILabel label;
        
    // Use this for initialization
    void Awake () {
        label = GetComponent<UILabel>();            	                	
    }
    
    // Update is called once per frame
    void Update () {
		label.text = (PlayerProfile.Instance.data.currentArmy+1) + "/" + PlayerProfile.Instance.data.armies.Count;
	}    
}
