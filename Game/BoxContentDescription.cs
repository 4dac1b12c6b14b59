/*
 * Fills the shared BoxGenericContent panel either from a regular box's info, looked up by id, or
 * from the player's current guaranteed box at its saved tier, which also passes along that box's
 * token.
 */
using UnityEngine;
using System;
using Lanes;



public class BoxContentDescription : MonoBehaviour
{
    public BoxGenericContent generic_content;

	public void Init (string box_id)
	{
        var info = Content.Parser.boxes[box_id].box_info;
        generic_content.gameObject.SetActive(true);
        generic_content.init(info);
	}
    
    public void InitGuaranteed ()
    {
        var idx_box = PlayerProfile.Instance.data.guaranteed_box.id;
        var idx_tier = PlayerProfile.Instance.data.guaranteed_box.tier;

        // The guaranteed table is keyed by the string form of the id. An unknown id, or a tier
        // past the end of the info list, returns without showing the panel.
        if (! Content.GuaranteedBoxes.ContainsKey(idx_box.ToString())) { return; }
        var box = Content.GuaranteedBoxes[idx_box.ToString()];
        var token = box.token;

        if (box.info.Count <= idx_tier) { return; }
        var info = box.info[idx_tier];

        generic_content.gameObject.SetActive(true);
        generic_content.init(info, token);
    }
}
