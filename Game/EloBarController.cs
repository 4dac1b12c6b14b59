/*
 * On enable, shows the player's Elo between the current rank's descend value and the Elo needed
 * for the next rank up, and fills a bar to match. A lower rank number is a higher rank, so the
 * next rank is rank minus one. At rank 1 or below the bar disables itself.
 */
using UnityEngine;
using Lanes;
using Model;

public class EloBarController : MonoBehaviour {
	public UILabel ascend;
	public UILabel descend;
	public UILabel current;

	public UIProgressBar progressBar;

	void OnEnable () {
		var profile = PlayerProfile.Instance.data;
		if (profile.pub.rank <= 1)
		{
			gameObject.SetActive(false);
			return;
		}
		
		var rank = profile.pub.rank;
		var rankData = Content.Ranks[rank.ToString()];
		var nextRank = Content.Ranks[(rank - 1).ToString()];

		ascend.text = nextRank.elo.ToString();
		current.text = profile.pub.elo.ToString();
		descend.text = rankData.descend.ToString();

		// For example, descend 1000, next-rank Elo 1200 and player Elo 1150 give 0.75. InverseLerp
		// clamps values outside that range to 0 or 1.
		progressBar.value = Mathf.InverseLerp((float)rankData.descend, (float)nextRank.elo, (float)profile.pub.elo);
	}
	
}
