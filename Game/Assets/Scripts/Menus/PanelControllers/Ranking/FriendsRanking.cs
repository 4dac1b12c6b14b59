/*
 * Builds 26 ranking rows (ranks 0 to 25) under an NGUI grid when the component starts. It
 * remembers the row whose rank matches the player's rank. After waiting for the end of the frame,
 * it lays out the grid and centres the view on that row.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using ServiceMessages;
using Lanes;

namespace Assets.Scripts.Menus.PanelControllers.Ranking
{
    /// <summary>
    /// Controla os rankings dos amigos
    /// </summary>
    public class FriendsRanking : MonoBehaviour
    {
        public GameObject rowPrefab;
        public GameObject friendAvatarPrefab;
        public GameObject grid;

        private List<GameObject> rows = new List<GameObject>();

        private IEnumerator Start()
        {
            Transform playerRow = null;
            PlayerProfileData profile = PlayerProfile.Instance.data;
            // The bound is inclusive, so rank 0 through rank 25 each get a row. A row is
            // remembered only when its index equals the player's rank.
            for (int i = 0; i <= 25; i++)
            {
                GameObject row = NGUITools.AddChild(grid, rowPrefab);
                row.GetComponent<FriendRankingRow>().InitWithRank(i);
                if (profile.pub.rank == i)
                {
                    playerRow = row.transform;
                }
                rows.Add(row);
            }
            // Layout is deferred to the end of the frame. Reposition runs before CenterOn so that
            // centring uses the row's laid-out position.
            yield return new WaitForEndOfFrame();
            grid.GetComponent<UIGrid>().Reposition();
            // Centraliza na posição do jogador
            grid.GetComponent<UICenterOnChild>().CenterOn(playerRow);
        }

        private void OnMessage(ServiceMessages.Message m)
        {
            if (m.Type == "FriendsListAnswer")
            {
            }
        }
    }
}
