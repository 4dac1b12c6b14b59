/*
 * Tracks XP gained since a baseline: after loading, each frame sets delta_xp to profile xp minus
 * initialXP. Start waits for loading, enables updating, opens the XP panel if the profile flags a
 * level-up, and sets the baseline.
 */
using System.Collections;
using UnityEngine;

public class XPController : MonoBehaviour 
{
	public GameObject xp_panel;
	public int delta_xp;
	
	private int initialXP;
    public bool bUpdate;

    /// <summary>
    /// Set in Awake, so the most recently awakened instance is the one others see.
    /// </summary>
    public static XPController Instance {get; private set;}
	
	void Awake()
	{
		Instance = this;
        bUpdate = false;
	}
	
	IEnumerator Start()
	{
		while(PlayerProfile.Instance.data == null || !Lanes.ClientSession.IsConnected || !Lanes.Content.Downloaded){
			yield return null;
		}
        bUpdate = true;
        if (PlayerProfile.Instance.data.xp_level_up) {
            showPanel();
        }
		resetInitialXP();
	}
	
	void Update()
	{
        if (bUpdate && PlayerProfile.Instance && PlayerProfile.Instance.data != null){
	        delta_xp = PlayerProfile.Instance.data.pub.xp - initialXP;		
	    }
	}

    public bool isNewXP()
    {
        return (delta_xp != 0)? true : false;
    }

	public void showPanel(bool withParticle = false)
	{
		xp_panel.GetComponent<PanelXPManager>().startAnim(withParticle);	
	}
	
	public void resetInitialXP()
	{
		initialXP = PlayerProfile.Instance.data.pub.xp;
	}

}
