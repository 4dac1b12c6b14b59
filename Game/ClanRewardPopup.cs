/*
 * Shows the clan reward banner for a SKU only when the player is in a clan, the SKU grants a
 * positive clan_reward, and the SHOW_CLAN_REWARD_WHEN_BUYING global (default 1) equals 1.
 */
using UnityEngine;

public class ClanRewardPopup : MonoBehaviour
{
    public GameObject clanReward;

	public void Init(string sku)
    {
        // Hidden first, so every early return leaves the banner hidden.
        clanReward.SetActive(false);
        if (string.IsNullOrEmpty(sku))
            return;

        if (!Lanes.Content.SKUs.ContainsKey(sku))
            return;

        if (ClanManager.Instance.clan != null 
            && Lanes.Content.SKUs[sku].clan_reward > 0
            && Lanes.Content.Globals.GetInt("SHOW_CLAN_REWARD_WHEN_BUYING", 1) == 1)
        {
            clanReward.SetActive(true);
            clanReward.GetComponentInChildren<ClanBanner>().init(ClanManager.Instance.clan.info.banner);
            PlayTweens.ResetAndPlay(clanReward);
        }
    }
	
	
}
