/*
 * When shown, hides the reward popup and title, plays the show tween, and fills in the player's
 * rank sprite and Roman-numeral label. After six seconds it deactivates both itself and
 * panelEndSeason.
 */
using UnityEngine;
using System.Collections;

public class NewSeasonPopup : MonoBehaviour 
{
	public GameObject popupEndSeasonReward;
	public GameObject container_title;
	public GameObject panelEndSeason;
	
	public UISprite rank_avatar;
    public UILabel rank_value;	
	
	private void OnEnable()
	{		
		popupEndSeasonReward.SetActive(false);		
		container_title.SetActive(false);		
				
		PlayTweens.ResetAndPlay(gameObject, (int)TweenID.show);
		FillPanelNewSeason();
		
		StartCoroutine(closeThisPanel());
	}
	
	private void FillPanelNewSeason()
	{
		var rank = PlayerProfile.Instance.data.pub.rank;
		
		// rank_avatar is optional, but rank_value must be assigned.
		if(rank_avatar){
			rank_avatar.spriteName = Model.Rank.GetSprite(rank);
		}
        // A rank of 0 leaves the label blank.
        rank_value.text = rank == 0 ? string.Empty : Model.Rank.ConvertRankToRomanNumbers(rank);
		if(rank_avatar)
			rank_avatar.gameObject.SetActive(true);
	}
    private IEnumerator closeThisPanel() 
	{
        yield return new WaitForSeconds(6);
        gameObject.SetActive(false);	
        panelEndSeason.SetActive(false);		
    }
}
