using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using InGame.Utils;

/**
 * Shows a loading tip. Tips are in Localization files numbered between 1 and n.
 * With the next loadings, the tips are cycled in order from 1 to n.
 * The id of the current tip is stored in PlayerPrefs.
 */
public class TipsLabelController : MonoBehaviour
{
	/// <summary>
	/// PlayerPrefs key holding the 1-based index of the tip to show, growing without bound.
	/// </summary>
	const string TIP_KEY = "LanesTipCurrentKey";
	const float MIN_TIME_TO_CHANGE_TIP = 10f; //secs

	public UILabel label;

	/// <summary>
	/// Static so the time of the previous tip survives scene loads within one session.
	/// </summary>
	private static float lastTipTime;

	private IEnumerator Start()
	{
		label.text = string.Empty;

		while (!LocUtils.Downloaded)
		{
			yield return new WaitForEndOfFrame();
		}

		string tid = Tutorial.Running ? "TID_LOADING_TIP_TUTO_{0}" : "TID_LOADING_TIP_{0}";
		int count = Count(tid);

		if (count > 0)
		{
			ReplaceTidIfRequired();
			ShowTID(tid, count);
		}
		else
		{
			Debug.LogWarning("No loading tips found in content.");
		}
	}

	private void ShowTID(string tid, int count)
	{
		// Wraps the stored index into 1..count; with count 5, stored 5 gives 0, mapped to 5, and 6
		// gives 1.
		int tipToShow = GetCurrentTip() % count;

		if (tipToShow == 0)
		{
			tipToShow = count;
		}

		label.text = LocUtils.Localize(String.Format(tid, tipToShow));
	}

	private int Count(string tid)
	{
		int count = 0;

		// Tips must be numbered without gaps; counting stops at the first missing number.
		while (LocUtils.HasKey(string.Format(tid, count + 1)))
		{
			count++;
		}

		return count;
	}
	
	private void ReplaceTidIfRequired()
	{
		// The first loading of a session never advances, and a new tip is shown only when at least
		// 10 seconds passed since the last one.
		if (lastTipTime > 0f && Time.realtimeSinceStartup >= MIN_TIME_TO_CHANGE_TIP + lastTipTime)
		{
			PlayerPrefs.SetInt(TIP_KEY, GetCurrentTip() + 1);
		}

		lastTipTime = Time.realtimeSinceStartup;
	}

	private int GetCurrentTip()
	{
		return PlayerPrefs.GetInt(TIP_KEY, 1);
	}
}
