/*
 * Lists the gifts handed over through GiftList as rows in the grid, rebuilding them on each
 * enable; with no list the grid is left empty.
 */
using UnityEngine;
using ServiceMessages;

public class PanelGiftsReceived : MonoBehaviour
{
    public UIGrid grid;
    public GameObject prefab;

    public GiftReceivedList GiftList { get; set; }

    void Start()
    {

    }

    void OnEnable()
    {
        NGUITools.DestroyChildren( grid.transform );
        if( GiftList != null )
        {
            foreach( ServiceMessages.GiftReceived gift in GiftList.gifts )
            {
                GameObject row = NGUITools.AddChild( grid.gameObject, prefab );
                // Each row is named by the gift's profile id.
                row.name = gift.profile.id;
                row.GetComponent<GiftReceived>().LoadReceivedGift( gift );
                grid.Reposition();
            }

        }
    }


}
