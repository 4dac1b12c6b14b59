using System.Collections;
using System.Linq;
using UnityEngine;
using InGame.Utils;
using Lanes;

public class XPcontroller : MonoBehaviour
{
	public UILabel xp_level;
	public UILabel xp_points;
	public UILabel xp_points_max;
	public UISprite bar_fill;

	void OnEnable()
	{
		// Settings
		Messenger.AddListener(MessengerEventsEnum.UPDATE_XP_BAR, updateXPbar);
		// Logic
		StartCoroutine (WaitForProfile ());
	}

	void OnDisable()
	{
		Messenger.RemoveListener(MessengerEventsEnum.UPDATE_XP_BAR, updateXPbar);
	}

	/// <summary>
	/// Waits for the profile to load before the first bar update.
	/// </summary>
	IEnumerator WaitForProfile()
	{
		while (PlayerProfile.Instance==null || PlayerProfile.Instance.data == null) {
			yield return null;
		}
		updateXPbar ();		
	}

	private void updateXPbar()
	{		
		xp_level.text = Model.Profile.GetLevel (PlayerProfile.Instance.data, Content.Parser).ToString ();
		int current_points = PlayerProfile.Instance.data.pub.xp;
		if(xp_points != null) {
			xp_points.text = current_points.ToString();
		}

		// The first level whose threshold is above the current xp is the target level. When the
		// xp is at or past the last threshold, the last level is used.
		var current_level = Content.Parser.xp.ToList().SkipWhile(p => p.Value.xp <= current_points).DefaultIfEmpty(Content.Parser.xp.Last()).First().Key;
		int actual_level = int.Parse(current_level);
		int previous_level = actual_level - 1;
		int xp_level_max = Content.Parser.xp[actual_level.ToString()].xp;
		int xp_previous_level = previous_level <= 0 ? 0 : Content.Parser.xp[previous_level.ToString()].xp;
		if(xp_points_max != null) {
			xp_points_max.text = xp_level_max.ToString();
		}
		// Worked example: thresholds of 100 and 250 with 175 xp give a fill of 0.5.
		bar_fill.fillAmount = (float)(current_points - xp_previous_level) / (xp_level_max - xp_previous_level);
	}
}
