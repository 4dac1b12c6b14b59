using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The menus' header bar. Its one instance is reachable from anywhere; bClickableUnit tells
/// whether the hero shown in the menus may be clicked and dragged.
/// </summary>
public class PanelHeaderManager : MonoBehaviour
{
	public static PanelHeaderManager instance;

	public bool bClickableUnit = true;

	// The back arrow: shown while a panel is open over another one.
	public GameObject backButton;
	// The panel shown now.
	public GameObject currentPanel;
	// The hero profile panel, which shows the hero CurrentHero names.
	public GameObject panelProfileHero;
	// The shop, a panel of the menu bar.
	public ShopController shop;
	// The clan's shop, opened over the clan panel.
	public GameObject panelClanShop;
	// The "more options" menu of the bar, hidden when a popup takes its place.
	public MoreOptionsController moreOptions;

	// The panels left behind by SetCurrentPanel, the last one on top: the back arrow returns to it.
	private readonly List<GameObject> previousPanels = new List<GameObject>();

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Selects the menu bar button of that name as a click would: its panel opens, the panels of
	/// the other buttons close, and it becomes the current panel with nothing to go back to.
	/// </summary>
	public void SetButtonSelected(string buttonName)
	{
		GameObject button = Tutorial.FindInEntireHierarchy(buttonName);
		MenuButtonController menuButton = button != null ? button.GetComponent<MenuButtonController>() : null;
		if (menuButton == null)
		{
			Debug.LogWarning("PanelHeaderManager: no menu button " + buttonName);
			return;
		}

		foreach (GameObject panel in previousPanels)
		{
			if (panel != null && panel != menuButton.panel)
				panel.SetActive(false);
		}
		previousPanels.Clear();
		if (currentPanel != null && currentPanel != menuButton.panel)
			currentPanel.SetActive(false);

		menuButton.OnClick();
		currentPanel = menuButton.panel;
		UpdateBackButton();
	}

	/// <summary>
	/// Opens a panel over the current one (from the given button or object); the back arrow returns
	/// to the one it covers.
	/// </summary>
	public void SetCurrentPanel(GameObject panel, GameObject from)
	{
		if (currentPanel != null && currentPanel != panel)
		{
			previousPanels.Add(currentPanel);
			currentPanel.SetActive(false);
		}
		currentPanel = panel;
		if (panel != null)
			panel.SetActive(true);
		UpdateBackButton();
	}

	/// <summary>
	/// Closes the current panel and shows again the one it was opened over.
	/// </summary>
	public void OnBackButtonPressed()
	{
		if (previousPanels.Count == 0)
			return;

		if (currentPanel != null)
			currentPanel.SetActive(false);
		currentPanel = previousPanels[previousPanels.Count - 1];
		previousPanels.RemoveAt(previousPanels.Count - 1);
		if (currentPanel != null)
			currentPanel.SetActive(true);
		UpdateBackButton();
	}

	/// <summary>
	/// Shows that hero's profile. canGoBack: it opens over the current panel and the back arrow
	/// returns there; otherwise it replaces it. closeOthers: the panels left behind earlier are
	/// closed and forgotten first. Already open, the profile just shows the new hero (LOAD_HERO).
	/// </summary>
	public void HeroButtonClicked(string heroName, bool canGoBack, bool closeOthers)
	{
		CurrentHero.id = heroName;

		if (closeOthers)
		{
			foreach (GameObject panel in previousPanels)
			{
				if (panel != null && panel != panelProfileHero)
					panel.SetActive(false);
			}
			previousPanels.Clear();
		}

		if (currentPanel == panelProfileHero && panelProfileHero != null)
		{
			Messenger.Broadcast(MessengerEventsEnum.LOAD_HERO, MessengerMode.DONT_REQUIRE_LISTENER);
			UpdateBackButton();
			return;
		}

		if (!canGoBack && currentPanel != null)
		{
			currentPanel.SetActive(false);
			currentPanel = null;
		}
		SetCurrentPanel(panelProfileHero, null);
	}

	/// <summary>
	/// Opens the shop from the menu bar, scrolled to the gems.
	/// </summary>
	public void openShopGems()
	{
		SetButtonSelected("Button Shop");
		if (shop != null)
			shop.OnButtonGoToShop();
	}

	/// <summary>
	/// Opens the shop from the menu bar, scrolled to the starter pack.
	/// </summary>
	public void openShopStarterPack()
	{
		SetButtonSelected("Button Shop");
		if (shop != null)
			shop.OnButtonGoToStarterPack();
	}

	/// <summary>
	/// Opens the clan panel from the menu bar (the player's clan, or the clan search without one).
	/// </summary>
	public void openClanPanel()
	{
		SetButtonSelected("Button Clan");
	}

	/// <summary>
	/// Opens the clan's shop over the clan panel; the back arrow returns to the clan panel.
	/// </summary>
	public void openClanShop()
	{
		openClanPanel();
		SetCurrentPanel(panelClanShop, null);
	}

	void UpdateBackButton()
	{
		if (backButton != null)
			backButton.SetActive(previousPanels.Count > 0);
	}
}
