/*
 * Picks a random scene for a battle. It takes the highest rank among the players, collects the
 * scenes of every rank entry at or above that rank, and draws one of them uniformly.
 */
using ServiceMessages;
using System.Collections.Generic;
using System.Linq;

namespace Lanes
{
    static class BattleConfigurator
    {
        public static BattleConfig CreateConfig(IEnumerable<PlayerProfileData> players, MetaContentParser content)
        {
            var maxRank = players.Select(p => p.pub.rank).Max();
            return CreateConfig(maxRank, content);
        }

        public static BattleConfig CreateConfig(int maxRank, MetaContentParser content)
        {
            var scenes = content.ranks.Values
                .Where(r => !string.IsNullOrEmpty(r.scene)
                        && r.rank >= maxRank)
                .OrderByDescending(r => r.rank)
                .Select(r => r.scene)
                .ToList();

            // Above rank 3, the last entry is added a second time. Because the list is sorted by
            // descending rank, that entry is the lowest qualifying rank. Example: three scenes
            // become four entries, so the lowest-rank scene is drawn 2 times in 4.
            if (maxRank > 3)
            {
                scenes.Add(scenes.Last());
            }

            return new BattleConfig()
                    {
                        sceneId = scenes[new System.Random().Next(scenes.Count)]
                    };
        }

    }
}
