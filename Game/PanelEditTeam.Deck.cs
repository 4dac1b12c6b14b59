using System.Linq;
using UnityEngine;

using Lanes;

public partial class PanelEditTeam
{
	/// <summary>
	/// Puts a card for every owned unit that is not in the current team into the deck grid of its
	/// tier (0 invokers, 1 heroes, 2 titans): unlocked units first, then higher level, then higher
	/// rarity, then by name.
	/// </summary>
	private void PopulateDeck()
	{
		var data = PlayerProfile.Instance.data;
		var team = data.armies[data.currentArmy].heroes;
		var deck = data.units
			.Where(u => !team.Contains(u.name))
			.Select(u => new UnitAndDesc(u, Content.UnitsData.ContainsKey(u.name) ? Content.UnitsData[u.name] : null))
			.OrderByDescending(ud => ud.unit.level > 0)
			.ThenByDescending(ud => ud.unit.level)
			.ThenByDescending(ud => ud.desc != null ? (int)ud.desc.rarity : 0)
			.ThenBy(ud => ud.unit.name)
			.ToList();

		foreach (UnitAndDesc ud in deck)
		{
			GameObject heroCard = addCard(deckGrid(ud.unit.GetTier()), ud.unit.name);
			heroCard.GetComponent<HeroCardManager>().initialize(ud.unit.name);
			heroCard.GetComponent<HeroCardManager>().isInTeam = false;
		}
	}

	private UIGrid deckGrid(int tier)
	{
		switch (tier)
		{
		case 0: return grid_invokers;
		case 2: return grid_titans;
		default: return grid_heroes;
		}
	}

	/// <summary>
	/// Records, once, each deck card's place in its grid, so restoreSiblingIndex puts a card back
	/// there on later shows; swaps exchange these indexes afterwards.
	/// </summary>
	private void setDeckSiblingsIndex()
	{
		if (deckSiblingsIndexDone)
		{
			return;
		}
		foreach (GameObject card in cardsPool)
		{
			HeroCardManager heroCard = card.GetComponent<HeroCardManager>();
			if (!heroCard.isInTeam)
			{
				heroCard.DeckSiblingIndex = card.transform.GetSiblingIndex();
			}
		}
		deckSiblingsIndexDone = true;
	}
}
