/*
 * Shows one tier message when the player's tier rises during play: Awake hides every assigned
 * message, and Update compares each polled tier with the last one seen.
 */
using UnityEngine;
using System.Linq;

public class TriggerOnTierChange : MonoBehaviour
{
    public TierMessage[] tierMsgs;

    private int lastTier = -1;

    public void Awake()
    {
        var array = tierMsgs.Where(o => o);
        foreach(var script in array)
        {
            script.gameObject.SetActive(false);
        }
    }

    public void Update()
    {
        if (GameManager.Instance)
        {
            var tier = GameManager.Instance.GetPlayerTier();

            // The first poll only records the tier, and a rise counts only once frame times 0.04
            // exceeds 1, which is past frame 25.
            if (lastTier >= 0 &&
                tier > lastTier &&
                GameManager.Instance.GetSimulation().GetFrame() * 0.04f > 1.0f)
            {
                // Tier 2 shows tierMsgs[1]; an index past the array or a null entry shows nothing.
                int index = tier - 1;
                var script = (index >= tierMsgs.Length) ? null : tierMsgs[index];

                if (script)
                {
                    script.gameObject.SetActive(true);
                    script.Init(tier);
                }
            }

            lastTier = tier;
        }
    }
}
