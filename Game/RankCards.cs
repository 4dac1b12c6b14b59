/*
 * Rebuilds a grid of cards for the units of one rank that are not disabled, and hides the
 * container when there are none. Every old card is detached and returned to the pool before new
 * ones are taken. Cards are then sorted by name and laid out.
 */
using UnityEngine;
using Lanes;
using System.Linq;
using InGame.Utils;

public class RankCards : MonoBehaviour {
	public GameObject container;
    public GameObjectPool pool;
	public UIGrid grid;
    
    // Qual o modelo a ser usado na exibição, o modelo de personagem ligado à um ranking, ou no wiki/biblioteca
    public bool isRankUp = false;

	public void Refresh(int rank)
	{
		// The query is lazy, so Any and the later foreach each read UnitsData again.
		var units = Content.UnitsData.Values.Where(v => v.rank == rank && !v.disabled);
		container.SetActive(units.Any());

        var children = grid.GetChildList();
        for (int n = 0; n < children.Count; n++)
        {
            grid.RemoveChild(children[n]);
        }

        pool.ReturnAll();
        pool.Free.ToList().ForEach(c => c.SetActive(false));
        foreach (var unitData in units)
        {
            var card = pool.Get(rank.ToString());
			if (isRankUp)
			{
                // In rank-up mode, removes whichever of UIButton, BoxCollider and UIPlaySound the
                // card has. The Where step skips component types the card lacks.
                foreach(var c in LinqEx.Sequence(typeof(UIButton), typeof(BoxCollider), typeof(UIPlaySound)).Select(c => card.GetComponent(c)).Where(c => c))
				{
					DestroyImmediate(c);
				}
			}

            card.SetActive(true);
            card.GetComponent<RankCardController>().InitWithUnit(unitData);
            UnityUtils.AddChild(grid.gameObject, card);
            // The name starts with the rarity number, so alphabetic sorting groups cards by rarity
            // and then by unit id.
            card.name = "Rarity " + ((int)unitData.rarity) + "." + unitData.id;
        }

        grid.sorting = UIGrid.Sorting.Alphabetic;
		grid.Reposition();
	}
}
