using UnityEngine;

/// <summary>
/// A button of the main menu bar: a click opens its panel, closes the panels of the other buttons
/// of the bar (its siblings) and slides the bar's highlight under it. The "more options" button
/// opens its panel over the others and leaves the highlight where it is.
/// </summary>
public class MenuButtonController : MonoBehaviour
{
	public GameObject panel;
	public SelectedSpriteController selectedSprite;
	public bool bIsMoreOptions;

	public void OnClick()
	{
		if (!bIsMoreOptions && transform.parent != null)
		{
			foreach (MenuButtonController other in transform.parent.GetComponentsInChildren<MenuButtonController>(true))
			{
				if (other != this && other.panel != null && other.panel != panel)
					other.panel.SetActive(false);
			}
		}

		if (panel != null)
			panel.SetActive(true);

		if (selectedSprite != null)
			selectedSprite.OnButtonClicked(gameObject);
	}
}
