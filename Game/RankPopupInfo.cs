/*
 * Fills a rank popup with the rank's Roman numeral, its icon and its victory, defeat and totem Elo
 * values. It also builds a grid of arena thumbnails for every rank with an equal or higher number
 * that has a scene. Each thumbnail loads its image asynchronously in its own coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Model;
using Lanes;
using System.Linq;
using InGame.Utils;

public class RankPopupInfo : MonoBehaviour {
	public UILabel rankLabel;
    public UISprite rankIcon;
	public UILabel victoryLabel;
	public UILabel defeatLabel;
	public UILabel totemLabel;
    
    public UIGrid scenesGrid;
    public GameObject scenePrefab;

    public void ShowRank(int rank)
    {
        rankLabel.text = Model.Rank.ConvertRankToRomanNumbers(rank);
        rankIcon.spriteName = Model.Rank.GetSprite(rank);

        var data = Content.Ranks[rank.ToString()];
        victoryLabel.text = data.victory_elo.ToString();
        defeatLabel.text = data.defeat_elo.ToString();
        totemLabel.text = data.totem_elo.ToString();

        // Clears the tiles from an earlier call. The loop depends on childCount dropping after
        // each destroy.
        while (scenesGrid.transform.childCount > 0)
        {
            NGUITools.Destroy(scenesGrid.transform.GetChild(0).gameObject);
        }
        // For example, ShowRank(3) lists the scenes of ranks 3, 4, 5 and so on, in the order of
        // the Ranks values.
        var scenes = Content.Ranks.Values.Where(r => r.rank >= rank && !string.IsNullOrEmpty(r.scene)).Select(r => r.scene);
        foreach (var go in scenes)
        {
            var tempGo = NGUITools.AddChild(scenesGrid.gameObject, scenePrefab);
            StartCoroutine(LoadTexture(tempGo, go));
        }
        // Layout runs right after the tiles are added; the textures arrive later, as each load
        // finishes.
        scenesGrid.Reposition();
    }

    IEnumerator LoadTexture(GameObject go, string scene)
    {
        var pic = Content.Scenes[scene].image;
        var request = Resources.LoadAsync("Arenas/" + pic);
        yield return request;
        // The cast gives null when the load returns no asset or an asset that isn't a Texture2D.
        go.GetComponentInChildren<UITexture>().mainTexture = request.asset as Texture2D;
    }
}
