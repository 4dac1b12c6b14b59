using UnityEngine;

/// <summary>
/// The help desk (FAQ) screens. This player has no help desk, so they never open.
/// </summary>
public class HelpShiftManager : MonoBehaviour
{
	/// <summary>
	/// True while the help screens are open over the game.
	/// </summary>
	public static bool IsOpen { get; private set; }

	/// <summary>
	/// Opens the FAQ screens. With no help desk in this player, the request is only logged and
	/// nothing opens, so IsOpen stays false.
	/// </summary>
	public void ShowFAQ()
	{
		Debug.Log("HelpShiftManager.ShowFAQ : no help desk, FAQ not shown");
	}
}
