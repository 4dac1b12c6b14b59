/*
 * Raises every UIPanel under this object by an offset over its own base depth and puts the base
 * depths back when the object is disabled. Each panel's base depth is recorded the first time it
 * is seen, so repeated calls are not added together. For example, base 3 after setDepth(10) and
 * then setDepth(20) ends at 23, not 33.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class PanelChangeDepth : MonoBehaviour
{

    private Dictionary<UIPanel, int> panels = new Dictionary<UIPanel, int>();

    void OnDisable()
    {
        DynamicPanelsController.Instance.remove(gameObject);
        // applyDepth(0) puts every recorded panel back to its stored base depth.
        restoreDepths();
    }

    public void setDepth(int depth)
    {
        StartCoroutine(change(depth));
    }

    IEnumerator change(int depth)
    {
        // The depth change waits until end of frame, so panels added as children before then are
        // picked up.
        yield return new WaitForEndOfFrame();
        getDepths();
        applyDepth(depth);
    }
    
    void applyDepth(int depth)
    {
        foreach(KeyValuePair<UIPanel, int> kv in panels)
        {
            kv.Key.depth = kv.Value + depth;
        }
    }

    void getDepths()
    {
        UIPanel[] ps = gameObject.GetComponentsInChildren<UIPanel>();
        foreach (UIPanel p in ps)
        {
            if (!panels.ContainsKey(p))
                panels.Add(p, p.depth);
        }

        // Drops entries whose panel has been destroyed, which Unity compares equal to null.
        panels = panels.Where(kv => kv.Key != null).ToDictionary(kv => kv.Key, kv => kv.Value);
    }
    
    void restoreDepths()
    {
        applyDepth(0);
    }
}
