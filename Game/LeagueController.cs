/*
 * Creates one empty, named container per rank in a grid, from the highest rank number down to 1.
 * Each frame it puts pooled rank slots only into containers near the viewport and returns
 * off-screen slots to the pool. Init waits for the player profile and builds the containers once
 * per component lifetime. One frame later it snaps the scroll view to the player's rank. The
 * "Container N" names link rank numbers to grid children for both ScrollTo methods.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using Lanes;
using InGame.Utils;
using Model;

public class LeagueController : MonoBehaviour
{
    public UIGrid grid;
    public UIScrollView scrollView;

    public GameObjectPool pool;

    /// <summary>
    /// Prevents rebuilding the containers when the component is re-enabled. Update also does
    /// nothing until this is set.
    /// </summary>
    private bool loaded = false;

    void OnEnable()
    {
        StartCoroutine(Init());
    }

    IEnumerator Init()
    {
        yield return new WaitUntil(() => PlayerProfile.Instance && PlayerProfile.Instance.data != null);
        if (!loaded)
        {
            CreateContainers();
            loaded = true;
        }

        yield return new WaitForEndOfFrame();
        ScrollToImmediate(PlayerProfile.Instance.data.pub.rank);
    }

    private void CreateContainers()
    {
        // No container is made for rank 0. For example, with 5 entries in Ranks the containers are
        // 4, 3, 2 and 1, in that order.
        for (int i = Content.Ranks.Count - 1; i >= 1; i--)
        {
            GameObject Row = new GameObject();
            Row.name = "Container " + i;
            UnityUtils.AddChild(grid.gameObject, Row);
        }

        grid.Reposition();
    }

    void Update()
    {
        if(!loaded) return;

        var camera = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("Ui menus"));
        // In viewport space this rectangle spans x from -0.2 to 1.2 and y from 0 to 1. That adds a
        // 20% margin on each side, so slots are placed before they scroll fully into view.
        var clippingArea = new Rect(-0.2f, 0, 1.4f, 1);

        // Remove todos os elementos já usados que estiverem fora de visão
        pool.Used.Where(u => !clippingArea.Contains(camera.WorldToViewportPoint(u.transform.position))).ToList().ForEach(u => pool.Return(u));
        // Hides every free pooled object, including slots that were just returned.
        pool.Free.ToList().ForEach(c => c.SetActive(false));

        // Alocar personagem
        for (int i = 0; i < grid.transform.childCount; i++)
        {
            var child = grid.transform.GetChild(i);
            // Se o grid estiver dentro da área de clipping
            if (clippingArea.Contains(camera.WorldToViewportPoint(child.position)))
            {
                // Se o grid precisar de personagem instanciar
                if (child.transform.Children().Where(c => c.gameObject.activeSelf).Count() == 0)
                {
                    var go = pool.Get(child.name);
                    go.SetActive(true);
                    // Maps the child index back to a rank, reversing the creation order. For
                    // example, with Count 5, index 0 is rank 4.
                    go.GetComponent<RankSlotController>().RefreshComponents(Content.Ranks.Count - 1 - i);
                    UnityUtils.AddChild(child.gameObject, go);
                }
            }
        }
    }

    public void ScrollTo(int rank)
    {
        // First throws InvalidOperationException when no container has the name, for example rank
        // 0, which never gets a container.
        scrollView.centerOnChild.CenterOn(grid.GetChildList().Where(c => c.name == "Container " + rank).First());
    }

    public void ScrollToImmediate(int rank)
    {
        scrollView.centerOnChild.CenterOnImmediate(grid.GetChildList().Where(c => c.name == "Container " + rank).First());
    }
}
