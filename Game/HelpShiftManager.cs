using UnityEngine;
using Helpshift;

/// <summary>
/// The help desk (FAQ) screens, shown by the help desk service over the game.
/// </summary>
public class HelpShiftManager : MonoBehaviour
{
	/// <summary>
	/// True while the help screens are open over the game.
	/// </summary>
	public static bool IsOpen { get { return HelpshiftSdk.IsOpen; } }

	/// <summary>
	/// Opens the FAQ screens of the help desk.
	/// </summary>
	public void ShowFAQ()
	{
		Debug.Log("HelpShiftManager.ShowFAQ");
		HelpshiftSdk.ShowFAQs();
	}
}
