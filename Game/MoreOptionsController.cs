using UnityEngine;

/// <summary>
/// Marks the "more options" button of the main menu bar: a click on an object that carries it
/// opens its options over the current panel, so the bar's highlight stays where it is
/// (SelectedSpriteController checks for this component).
/// </summary>
public class MoreOptionsController : MonoBehaviour
{
	// The options shown over the current panel.
	public GameObject options;

	/// <summary>
	/// Closes the options, as a screen that opens over them does (the hero upgrade speed-up).
	/// </summary>
	public void Hide()
	{
		if (options != null)
			options.SetActive(false);
	}
}
