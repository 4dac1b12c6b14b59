/*
 * Saves the name typed during the tutorial to the profile, then notifies the server, tutorial
 * listeners and the header.
 */
using UnityEngine;


public class EnterName : MonoBehaviour
{
	public UIInput input;
	
	void Start () 
	{
	
	}
	
	void Update() 
	{
	
	}

    public void OnNameEntered()
	{		
		PlayerProfile playerProfile = PlayerProfile.Instance;
		playerProfile.data.pub.username = input.value;

        // Force to complete tutorial commit because error on load
        try
        {
            // Any exception from marking the tutorial step complete is swallowed, so the name is
            // still saved and sent.
            Tutorial.Instance.SetTutorialCompleted("10_Menu_QuestsSkip", true);
        }
        catch (System.Exception)
        {
            
        }

        playerProfile.Save();

        Lanes.ClientSession.instance.Send("ProfileSetUsername");
        
		Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.TUTORIAL_NAME_ENTERED,new Common.Parameters());
        FindObjectOfType<LabelsManager>().UpdateHeader();
	}
}
