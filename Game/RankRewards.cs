/*
 * Shows a rank's season reward as one pooled tile per distinct gacha, each with a count. Old tiles
 * are detached and returned to the pool first. With no season reward the container is hidden and
 * the grid is left untouched.
 */
using UnityEngine;
using System.Linq;
using Lanes;
using ServiceMessages;
using InGame.Utils;

public class RankRewards : MonoBehaviour {
    public GameObject container;
    public UIGrid grid;
    public GameObjectPool pool;

    public void Refresh(int rank)
    {
        var bundle = Content.Ranks[rank.ToString()].season_reward;
        container.SetActive(bundle != null);
        if (bundle != null)
        {
            var children = grid.GetChildList();
            for (int n = 0; n < children.Count; n++)
            {
                grid.RemoveChild(children[n]);
            }

            pool.ReturnAll();
            pool.Free.ToList().ForEach(c => c.SetActive(false));

            foreach (var gacha in bundle.gachas.Distinct())
            {
                var go = pool.Get(rank.ToString());
                go.SetActive(true);
                UnityUtils.AddChild(grid.gameObject, go);
                // The count covers every entry in the full gachas list with the same type. For
                // example, two entries of type A give an amount of 2.
                var amount = bundle.gachas.Where(g => g.type == gacha.type).Count();
                go.GetComponent<SeasonRewardController>().StartWithGacha(gacha.type, amount);
            }

            grid.Reposition();
        }
    }
}
