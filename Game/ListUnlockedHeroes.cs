using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Lists on a profile panel the heroes another player has unlocked: a card per hero, made from
/// the prefab in the grid, shown in the order the content lists the units; a hero the content
/// does not know is left out. The count goes to the label.
/// </summary>
public class ListUnlockedHeroes : MonoBehaviour
{
	public UIGrid grid;
	public GameObject heroPrefab;
	public UILabel heroCount;

	public void init(List<string> heroes)
	{
		NGUITools.DestroyChildren(grid.transform);

		List<string> shown = heroes == null ? new List<string>()
			: Lanes.Content.UnitsData.Keys.Where(heroes.Contains).ToList();

		foreach (string hero in shown)
		{
			GameObject card = NGUITools.AddChild(grid.gameObject, heroPrefab);
			card.name = hero;
			HeroCardEloRank heroCard = card.GetComponent<HeroCardEloRank>();
			if (heroCard)
			{
				heroCard.init(hero);
			}
		}

		if (heroCount)
		{
			heroCount.text = shown.Count.ToString();
		}
		grid.Reposition();
	}
}
