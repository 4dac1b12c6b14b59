/*
 * Shows the end-of-tutorial reward popup. On enable it waits for the profile, the server
 * connection and the content, looks up the reward bundle named by a global setting, fills up to
 * three slots and plays the open tweens. Three seconds after filling, the slots switch to their
 * collectable boxes one second apart. Once the reward count plus two seconds has passed, the popup
 * plays its close tweens, notifies the server and applies the reward to the local profile.
 * closeThis hides the popup and broadcasts the end event.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Model;
using UnityEngine;
using ServiceMessages;
using Lanes;

public class TutorialReward : MonoBehaviour
{
    public GameObject item_1;
    public GameObject item_2;
    public GameObject item_3;
    public UIAtlas    gemAtlas;
    public UIAtlas    Atlas;
    public UIGrid grid_rewards;

    Bundle reward;

    void OnEnable()
    {
        StartCoroutine(initialize());
    }

    IEnumerator initialize()
    {
        // Polled once per frame until all three conditions are ready.
        while(PlayerProfile.Instance.data == null 
            || !ClientSession.IsConnected
            || !Content.Downloaded 
          )
        {
            yield return null;
        }

        Bundle reward = Content.Parser.bundles[Content.Globals.GetString("TUTORIAL_END_REWARD")];
        if(reward != null)
        { 
            SetReward(reward);
        }
        StartCoroutine(ShowPopup());
    }

    IEnumerator ShowPopup()
    {
        yield return new WaitForEndOfFrame();
        PlayTweens.ResetAndPlay(gameObject, 26);
    }

    /// <summary>
    /// Public, so a caller can supply a bundle; it fills the grid and starts the HUD animation
    /// after the current frame.
    /// </summary>
    public void SetReward(Bundle reward)
        {
            this.reward = reward;
            FillGrid();
            StartCoroutine(startAnimHUD());
        }

    void FillGrid()
    {
        if (this.reward == null)
        {
            Debug.Log("Error: Bundle is null");
            return;
        }

        int amountRewards = 5;

        // Free slots are used from the front: each filled slot moves to collectables and is
        // removed from this list, so items[0] is always the next free one. The order is gems, then
        // materials, then box types, and anything beyond three slots is dropped.
        List<GameObject> items = new List<GameObject>(3);
        item_1.SetActive(false);
        item_2.SetActive(false);
        item_3.SetActive(false);
        items.Add(item_1);
        items.Add(item_2);
        items.Add(item_3);

        List<GameObject> collectables = new List<GameObject>();

        if (reward.gems != 0)
        {

            // Gems take the first slot only when their count is non-zero, and that count is passed
            // to EndSeasonReceptors.
            items[0].GetChildByName("amount").GetComponent<UILabel>().text = "×" + reward.gems.ToString();
            items[0].GetChildByName("icon").GetComponent<UISprite>().atlas = gemAtlas;
            items[0].GetChildByName("icon").GetComponent<UISprite>().spriteName = "icon_gems";

            items[0].SetActive(true);

            amountRewards++;
            items[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().init(GetWorldPosition.Objects.Gems);
            items[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().box_sprite.spriteName = "icon_gems";
            items[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().box_sprite.atlas = gemAtlas;

            collectables.Add(items[0]);
            items.RemoveAt(0);

            gameObject.GetComponent<EndSeasonReceptors>().gemsRewarded(reward.gems);
        }

        if (reward.materials.Count != 0 && items.Count != 0)
        {
            // One slot per material entry, showing its quantity and the material's icon; the loop
            // stops when no slots remain.
            for (int i = 0; i < reward.materials.Count; i++)
            {
                items[0].GetChildByName("amount").GetComponent<UILabel>().text = "×" + reward.materials[i].quantity.ToString();
                items[0].GetChildByName("icon").GetComponent<UISprite>().atlas = Atlas;
                items[0].GetChildByName("icon").GetComponent<UISprite>().spriteName = Content.Materials[reward.materials[i].id].icon;

                items[0].SetActive(true);

                amountRewards++;
                items[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().init(GetWorldPosition.Objects.Team);
                items[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().box_sprite.spriteName = Content.Materials[reward.materials[i].id].icon;
                items[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().box_sprite.atlas = Atlas;

                collectables.Add(items[0]);
                items.RemoveAt(0);

                if (items.Count == 0)
                    break;
            }
        }
        if ((reward.gachas.Count != 0 && items.Count != 0))
        {
            // One slot per distinct box type, labelled with how many boxes of that type the bundle
            // holds: types a, a, b give ×2 and ×1.
            var gachas = reward.gachas.Select(x => x.type).Distinct();
            foreach (string oneType in gachas)
            {
                var amount = reward.gachas.Where(x => x.type == oneType).Count();
                items[0].GetChildByName("amount").GetComponent<UILabel>().text = "×" + amount.ToString();
                items[0].GetChildByName("icon").GetComponent<UISprite>().atlas = Atlas;
                items[0].GetChildByName("icon").GetComponent<UISprite>().spriteName = Content.Boxes[oneType].image;                

                items[0].SetActive(true);

                amountRewards++;
                items[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().init(GetWorldPosition.Objects.Altar);
                items[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().box_sprite.spriteName = Content.Boxes[oneType].image;
                items[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().box_sprite.atlas = Atlas;

                collectables.Add(items[0]);
                items.RemoveAt(0);

                gameObject.GetComponent<EndSeasonReceptors>().boxesRewarded(amount);
                if (items.Count == 0)
                    break;
            }
        }
        // Reposition lays out the grid again after slots were shown or hidden.
        grid_rewards.Reposition();
        StartCoroutine(animRewards(collectables));
    }

    IEnumerator animRewards(List<GameObject> rewards)
    {
        yield return new WaitForSeconds(3f);

        for (int i = 0; i < rewards.Count; i++)
        {
            // The index doubles as the delay in seconds, so slot i switches i seconds after the
            // three-second wait.
            StartCoroutine(initAnim(i, rewards[i]));

        }
        // With three rewards, the popup closes five seconds after the wait, two seconds after the
        // last switch.
        StartCoroutine(closeThisPopup(rewards.Count + 2f));
    }

    IEnumerator initAnim(float delay, GameObject collectable)
    {
        yield return new WaitForSeconds(delay);
        collectable.GetChildByName("Collectable_box").SetActive(true);
        collectable.GetChildByName("amount").gameObject.SetActive(false);
        collectable.GetChildByName("icon").gameObject.SetActive(false);
    }

    IEnumerator closeThisPopup(float delay)
    {
        yield return new WaitForSeconds(delay);
        PlayTweens.ResetAndPlay(gameObject, 102);
        PlayTweens.ResetAndPlay(gameObject, 105);
        // The server is told the reward is taken, and the same reward is applied to the local
        // profile data.
        ClientSession.instance.Send("TutorialEndReward");
        Profile.TutorialEndReward(PlayerProfile.Instance.data,Content.Parser);
    }
    
    IEnumerator startAnimHUD()
    {
        yield return new WaitForEndOfFrame();
        gameObject.GetComponent<EndSeasonReceptors>().startAnim();
    }

    /// <summary>
    /// The close timer does not call this; only this method hides the object and broadcasts the end
    /// event.
    /// </summary>
    public void closeThis()
    {        
        gameObject.SetActive(false);
        Messenger.Broadcast(MessengerEventsEnum.TUTORIAL_END_REWARD);
    }

}
