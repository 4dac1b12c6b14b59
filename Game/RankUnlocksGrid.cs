/*
 * Fills a grid with one card for each unit whose rank equals the given rank, destroying the old
 * cards first.
 */
using Parser = Lanes.Content;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RankUnlocksGrid : MonoBehaviour
{
    public UIGrid grid;
    public GameObject hero_card_prefab;

    public void init(int rank)
    {
        NGUITools.DestroyChildren(grid.transform);

        // Rank 0 leaves the grid empty, because the old cards are already gone.
        if (rank == 0)
            return; //--> No Rank

        List<string> units = Parser.UnitsData.Where(u => u.Value.rank == rank).Select(u => u.Value.id).ToList<string>();

        foreach (string unit in units)
        {
            GameObject go = NGUITools.AddChild(grid.gameObject, hero_card_prefab);
            go.GetComponent<RankCardController>().InitWithUnit(Parser.UnitsData[unit]);
        }

        grid.repositionNow = true;
    }
}
