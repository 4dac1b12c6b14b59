using UnityEngine;
using Lanes;
using Model;

/// <summary>
/// Sets up a slot for one rank: numeral, icon, a marker for the player's own rank, the Elo
/// threshold for ranks above the player, and the leaderboard for rank 1. It then sends
/// Refresh(rank) by BroadcastMessage to this object and its children. Components there with
/// Refresh(int), like the rank panels here, update for the same rank.
/// </summary>
public class RankSlotController : MonoBehaviour {
    public UILabel label;
    public UISprite icon;
    public GameObject myRank;
    public GameObject rankToUnlock;
    public UILabel rankToUnlockLabel;
    public GameObject locked;
    public UITable table;

    public GameObject leaderboard;
    
    private int rank = -1;

    public void RefreshComponents(int rank)
    {
        // A slot asked for the rank it already shows does nothing, so the per-frame calls from
        // LeagueController cost little.
        if (this.rank == rank)
        {
            return;
        }
        this.rank = rank;

        label.text = Model.Rank.ConvertRankToRomanNumbers(rank);
        icon.spriteName = Model.Rank.GetSprite(rank);
        
        myRank.SetActive(PlayerProfile.Instance.data.pub.rank == rank);
        // A lower number is a better rank. For example, with the player at rank 5, slot 3 shows
        // its threshold, such as "1500+".
        rankToUnlock.SetActive(PlayerProfile.Instance.data.pub.rank > rank);
        rankToUnlockLabel.text = Content.Ranks[rank.ToString()].elo + "+";

        leaderboard.SetActive(rank == 1);

        // At the top rank, the player's own Elo replaces the threshold and the locked marker is
        // hidden.
        if (rank == 1 && PlayerProfile.Instance.data.pub.rank == 1)
        {
            rankToUnlock.SetActive(true);
            rankToUnlockLabel.text = PlayerProfile.Instance.data.pub.elo.ToString();
            locked.SetActive(false);
        }

        BroadcastMessage("Refresh", rank);
        // Lays out the table after the broadcast, once the children have updated.
        table.Reposition();
    }
}
