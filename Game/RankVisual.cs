using UnityEngine;

public class RankVisual : MonoBehaviour
{
	public UISprite rank_sprite;
	public UILabel rank_value;
	public UILabel elo_value;

	public void init(int rank, bool showScore = false, string scoreValue = "0", bool ShowScoreOnlyElite = false)
	{

		// Rank is clamped to 0..15; rank 0 is shown without a numeral, and with
		// ShowScoreOnlyElite true the score is shown only for rank 0.
		rank = Mathf.Clamp(rank, 0, Model.Rank.MAX_RANK);
		rank_value.text = rank == 0 ? string.Empty : Model.Rank.ConvertRankToRomanNumbers(rank);
		if (elo_value)
		{
			// The score text is set even when hidden, so toggling the label later shows the latest
			// value.
			elo_value.text = scoreValue.ToString();
		}

		if (elo_value)
		elo_value.gameObject.SetActive(showScore);
		
		if (rank > 0)
		{
			if (ShowScoreOnlyElite && elo_value)
			{
				elo_value.gameObject.SetActive(false);
			}
		}

		rank_sprite.spriteName = Model.Rank.GetSprite(rank);
		rank_sprite.gameObject.SetActive(true);
	}
}
