using UnityEngine;

/// <summary>
/// The progress part of a reward's info card (GachaRewardInfo). For tokens it shows how far the
/// tokens now held go towards the hero's next level: a bar, "held/needed", and a mark once they pay
/// for it. Gems, materials and clan coins lead to no level, so their card shows only the total held.
/// </summary>
public class GachaProgressionInfo : MonoBehaviour
{
	public UIProgressBar bar;
	public UILabel progressLabel;
	public GameObject levelUpReady;

	/// <summary>
	/// won is already counted in the tokens held; a hero at its last level needs nothing more and
	/// reads as a full bar.
	/// </summary>
	public void InitProgressionTokensInfo(string unitId, int won)
	{
		var profile = PlayerProfile.Instance.data;
		var content = Lanes.Content.Parser;
		var upgrade = Model.Unit.FindUpgrade(unitId, profile, content);

		int have = Lanes.UnitExtensions.GetNumTokens(profile, content, unitId);
		int needed = (upgrade != null && upgrade.cost.tokens.Count != 0) ? upgrade.cost.tokens[0].quantity : 0;

		if (bar)
		{
			bar.gameObject.SetActive(true);
			bar.value = needed > 0 ? Mathf.Clamp01((float)have / needed) : 1f;
		}
		if (progressLabel)
			progressLabel.text = needed > 0 ? have + "/" + needed : have.ToString();
		if (levelUpReady)
			levelUpReady.SetActive(needed > 0 && have >= needed);
	}

	/// <summary>
	/// total already counts the won amount.
	/// </summary>
	public void InitProgressionOthersInfo(int total, int won)
	{
		if (bar)
			bar.gameObject.SetActive(false);
		if (progressLabel)
			progressLabel.text = total.ToString();
		if (levelUpReady)
			levelUpReady.SetActive(false);
	}
}
