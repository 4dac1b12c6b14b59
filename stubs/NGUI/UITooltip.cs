// Stand-in for UITooltip (NGUI, Tasharen): the one tooltip of the UI, holding the text it shows and whether it is shown; it draws nothing.
using UnityEngine;

public class UITooltip : MonoBehaviour
{
	static string mText;
	static bool mVisible;

	public static bool isVisible { get { return mVisible; } }

	/// <summary>The text the tooltip shows (null while hidden).</summary>
	public static string text { get { return mVisible ? mText : null; } }

	public static void Show(string tooltipText)
	{
		mText = tooltipText;
		mVisible = !string.IsNullOrEmpty(tooltipText);
	}

	public static void Hide()
	{
		mText = null;
		mVisible = false;
	}
}
