/*
 * Replaces the grid's children with one SlotClan per entry in a ClanInfoList, then asks the grid
 * to reposition. ClanSearch and ClanSuggest both use it.
 */
using UnityEngine;
using ServiceMessages;
using Lanes;

public class GridSearchSuggest : MonoBehaviour {

    public UIGrid grid;
    public GameObject slotClan;

    /// <summary>
    /// An empty list simply leaves the grid cleared.
    /// </summary>
    public void init(ClanInfoList list)
    {
        NGUITools.DestroyChildren(grid.transform);

        foreach (var element in list.clan_info)
        {
            GameObject slot = NGUITools.AddChild(grid.gameObject, slotClan);
            slot.GetComponent<SlotClan>().init(element);
        }
        grid.repositionNow = true;
    }

}
