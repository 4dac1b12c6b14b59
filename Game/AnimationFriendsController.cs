/*
 * Keeps a list of ranking profiles and shows them in one of five layouts, chosen by how many
 * profiles there are. showFriends must run before OnClick or rotatePics, because it sets the
 * container that both of them use. rotatePics cycles the list so that the next profile leads, then
 * renders the list again.
 */
using UnityEngine;
using System.Collections.Generic;


public class AnimationFriendsController : MonoBehaviour 
{
	public UILabel		friendname; 
	public GameObject	friend1;	
	public GameObject	friend2;
	public GameObject	friend3;
	public GameObject	friend4;
	public GameObject	friend5;

	GameObject	container;

	List<ServiceMessages.RankingProfile> friendsList = new List<ServiceMessages.RankingProfile>();



	public void addFriend( ServiceMessages.RankingProfile Friend)
	{
		friendsList.Add(Friend);

	
	}

	public bool hasFriends()
	{
		return friendsList.Count==0?false:true;
	}

	public void showFriends()
	{
		friend1.SetActive(false);
		friend2.SetActive(false);
		friend3.SetActive(false);
		friend4.SetActive(false);
		friend5.SetActive(false);



   

	    // For example, a count of 3 picks friend3, and any count of five or more shares friend5.
	    switch(friendsList.Count)
	    {
		    case 0:
			
			    container = null;
			    break;
		
		    case 1:
                
				container = friend1;

			break;
		
		    case 2:
			
                container = friend2;

			break;
		
		    case 3:
			
			    container = friend3;
			break;
		
		    case 4:
			
			    container = friend4;
			break;
		
		    default:
			
			    container = friend5;
			break;

	    }

		if (container == null)
		{
			return;
		}

		container.SetActive(true);

		renderFriendsInfo(friendsList);
	}


	void renderFriendsInfo(List<ServiceMessages.RankingProfile> friendsList)
	{
		// Only the leading profile is named, and rotatePics changes which profile that is.
		friendname.text = friendsList[0].username.ToUpper();


		container.GetComponent<AnimationFriendsLogic>().showFriendList(friendsList);
	}

	void OnClick()
	{
		PlayTweens.ResetAndPlay(container, 5);
	}
	public void rotatePics()
	{
		PlayTweens.ResetTweens(container, 5);

		// The list must hold at least one profile; for example, [A,B,C] becomes [B,C,A].
		ServiceMessages.RankingProfile friend = friendsList[0];
		friendsList.RemoveAt(0);
		friendsList.Add(friend);

		renderFriendsInfo(friendsList);

	}

	public void clear()
	{
		friendsList.Clear();
	}
}
