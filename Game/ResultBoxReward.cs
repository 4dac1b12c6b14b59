/*
 * Waits until player profile data exists, then shows which box a win would bring. In a box-giving
 * mode won by the player, it shows the box sprite if a slot is free, otherwise the slots-full
 * object. In all other cases both are hidden.
 */
using System.Collections;
using Common;
using Model;
using UnityEngine;

public class ResultBoxReward : MonoBehaviour
{
    public UnityEngine.GameObject slotBoxesFull;
    public UISprite sprite;

    IEnumerator Start()
    {
        // Wait until the PlayerProfile has been synchronized with the server
        yield return new WaitUntil(() => PlayerProfile.Instance && (PlayerProfile.Instance.data != null));

        // Use case when this widget should display the box the player might receive
        if (EGameModeUtils.GivesBoxes(GameManager.NextGameMode) && GameManager.Instance.GameResult.winner == GameManager.Instance.GetPlayerTeam())
        {
            bool anyBoxFree = SlotBoxes.AnyBoxFree(PlayerProfile.Instance.data.slot_boxes);

            if (anyBoxFree)
            {
                // The next box is looked up in the cycle using last_order as a string key.
                string boxCycleKey = PlayerProfile.Instance.data.slot_boxes.last_order.ToString();
                // If the key is missing, the sprite keeps its current image but is still shown.
                if (Lanes.Content.BoxesCycle.ContainsKey(boxCycleKey))
                {
                    Lanes.Box box = Lanes.Content.Boxes[Lanes.Content.BoxesCycle[boxCycleKey].box_name];
                    sprite.spriteName = box.image;
                }
            }

            sprite.gameObject.SetActive(anyBoxFree);
            slotBoxesFull.SetActive(!anyBoxFree);
        }
        else
        {
            sprite.gameObject.SetActive(false);
            slotBoxesFull.SetActive(false);
        }

    }
}
