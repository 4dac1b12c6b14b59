/*
 * Fills one ranking row. It shows the rank number, blank when the rank is zero or below, and picks
 * a tier sprite from it. The row is highlighted when the rank equals the local player's public
 * rank.
 */
using UnityEngine;

namespace Assets.Scripts.Menus.PanelControllers.Ranking {
    public class FriendRankingRow : MonoBehaviour {
        public UILabel rank;
        public UISprite rankSprite;
        public GameObject highlight;

        public void InitWithRank(int rank) {
            this.rank.text = (rank <= 0) ? string.Empty : rank.ToString();
            ChangeSprite(rank);
            var data = PlayerProfile.Instance.data;
            highlight.SetActive(data.pub.rank == rank);
        }

        void ChangeSprite(int rank) {
            var sprites = new[] { "icon_elite", "icon_high", "icon_medium", "icon_low" };
            // Rank 0 takes the first sprite, ranks up to 10 (negatives included) the second, 11–20
            // the third, and anything higher the last; for example, rank 15 gets icon_medium.
            if (rank == 0) rankSprite.spriteName = sprites[0];
            else if(rank <= 10) rankSprite.spriteName = sprites[1];
            else if(rank <= 20) rankSprite.spriteName = sprites[2];
            else rankSprite.spriteName = sprites[3];
        }
    }
}
