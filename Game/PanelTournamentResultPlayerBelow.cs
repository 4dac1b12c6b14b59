/*
 * Fills one below-top-three results row with the player's name and flag, and picks the "you"
 * background only for the local player.
 */
using UnityEngine;
using ServiceMessages;

public class PanelTournamentResultPlayerBelow : MonoBehaviour
{
    public UILabel textName;

	public PlayerCountryDisplay flag;

	public GameObject bgYou;

	public GameObject bgOther;

	public void Set(TournamentPlayer data)
	{
		textName.text = data.username;
		flag.SetFlag(data.flag);
		if (data.id == PlayerProfile.Instance.data.pub.id)
		{
			bgYou.SetActive(true);
			bgOther.SetActive(false);
		}
		else
		{
			bgYou.SetActive(false);
			bgOther.SetActive(true);
		}
	}
}
