/*
 * Shows the end-of-season reward screen for the rank the player finished last season. On enable it
 * looks up that rank's reward bundle in Lanes.Content.Ranks. With a bundle it fills up to three
 * reward slots and the collectible views, tracks the reward and starts the HUD animation; without
 * one it shows the new-season popup after four seconds. FillGrid also writes the granted
 * collectibles and the new avatar border into the local profile data. Once animRewards is called,
 * each filled slot turns into its collecting box one second apart. Then the screen hides, the
 * avatar border popup opens, a profile refresh is requested and the reward is claimed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;
using InGame.Utils;

public class EndSeasonReward : MonoBehaviour
{
    public UIAtlas gemAtlas;
    public UIAtlas Atlas;
    public UIGrid grid_rewards;
    /// <summary>
    /// The three reward slots are consumed in the order gems, materials, gacha types, and slots
    /// left unused stay inactive.
    /// </summary>
    public GameObject item_1;
    public GameObject item_2;
    public GameObject item_3;

    public UIGrid grid_collectibles;
    public CollectibleView collectible_1;
    public CollectibleView collectible_2;
    
    public GameObject popupEndSeason;
    
	public GameObject popupAvatarBorder;
    public GameObject popupNewSeason;
    /// <summary>
    /// SetReward stores this bundle and FillGrid reads it; FillGrid does nothing while it is null.
    /// </summary>
    Bundle reward = null;
    public GameObject container_reward;
    public GameObject label_no_reward;
    /// <summary>
    /// Last season's rank as a string, the key used for Lanes.Content.Ranks; OnEnable sets it
    /// before initialize reads it.
    /// </summary>
    string rank;
    /// <summary>
    /// FillGrid builds this list of filled slots in display order. animRewards uses each entry's
    /// index as its delay in seconds, so it must run after FillGrid.
    /// </summary>
    List<GameObject> collectable_rewards = null;
    public UISprite newAvatarBorder;

    void OnEnable(){
        rank = PlayerProfile.Instance.data.last_season_rank.ToString();
        
        initialize();
        
        StartCoroutine(ShowPopup());        
        
	}
    
    void initialize(){
        popupEndSeason.SetActive(false);
        Lanes.Rank rank_data = Lanes.Content.Ranks[rank];
        Bundle bundle = rank_data.season_reward;
        // Exactly one of the reward container and the no-reward label is visible, depending on
        // whether the rank has a bundle.
        container_reward.SetActive(bundle != null);
        label_no_reward.SetActive(bundle == null);
		
		label_no_reward.GetComponent<UILabel>().text = "TID_SEASON_END_NO_REWARD".Localize();
		
        if(bundle != null)
        {
            SetReward(bundle);

            TrackingClient.trackReward(
                bundle,
                "season_end",
                rank);

            object[] keyValues = new object[]
                {
                    "reward", Tracking.RewardFromBundle("season_end", bundle),
                    "seasonID", PlayerProfile.Instance.data.pub.season,
                    "seasonRank", PlayerProfile.Instance.data.last_season_rank
                };
            TrackingClient.trackEvent("seasonReward", Tracking.Params(keyValues), true);
        }
        else
        {
            // With no reward nothing is tracked and no animation runs; the new-season popup simply
            // follows four seconds later.
            StartCoroutine(nextSeason(4f));
        }
    }
   
    
    
    IEnumerator ShowPopup()
	{
        yield return new WaitForEndOfFrame ();
        PlayTweens.ResetAndPlay(gameObject, (int)PlayTweenJob.ShowAllNonSkippableEndSeasonCards);
	}
    public void SetReward(Bundle reward)
    {
        this.reward = reward;
        FillGrid();
        // The HUD animation starts a frame late, after FillGrid has already passed the gem and box
        // counts to EndSeasonReceptors.
        StartCoroutine(startAnimHUD());
    }

    void FillGrid()
    {
        if (reward == null)
        {
            Debug.Log("Error: Bundle is null");
            return;
        }

        int numCollected = 5;

        // tmpObjects works as a queue of free slots: each reward fills tmpObjects[0] and then
        // removes it, so at most three rewards appear. For gems plus two materials plus one gacha
        // type, gems take slot 1 and the materials take slots 2 and 3. The gacha block is then
        // skipped because no slot is left.
        List<GameObject> tmpObjects = new List<GameObject>(3);
        item_1.SetActive(false);
        item_2.SetActive(false);
        item_3.SetActive(false);
        tmpObjects.Add(item_1);
        tmpObjects.Add(item_2);
        tmpObjects.Add(item_3);

        collectable_rewards = new List<GameObject>();

        if (reward.gems != 0) {
            tmpObjects [0].GetChildByName ("amount").GetComponent<UILabel> ().text = "×" + reward.gems;
            tmpObjects [0].GetChildByName ("icon").GetComponent<UISprite>().atlas = gemAtlas;
            tmpObjects [0].GetChildByName ("icon").GetComponent<UISprite>().spriteName = "icon_currency";
            tmpObjects [0].SetActive (true);
			numCollected++;

            // The collecting box is aimed at the gems target and shows the same sprite and atlas
            // as the slot icon.
            tmpObjects[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().init(GetWorldPosition.Objects.Gems);
			GachaBoxCollecting gbc = tmpObjects[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>();
			gbc.box_sprite.spriteName = "icon_currency";
			gbc.box_sprite.atlas = gemAtlas;
			
			

            collectable_rewards.Add(tmpObjects[0]);
            tmpObjects.RemoveAt(0);
            
            this.gameObject.GetComponent<EndSeasonReceptors>().gemsRewarded(reward.gems);
            
        } 

        // Each material entry gets its own slot, showing its quantity and the icon from
        // Lanes.Content.Materials; the loop stops once the slots run out.
        if (reward.materials.Count != 0 && tmpObjects.Count != 0) {
            for (int i = 0; i < reward.materials.Count; i++) {
                tmpObjects [0].GetChildByName ("amount").GetComponent<UILabel> ().text = "×" + reward.materials[i].quantity;
                tmpObjects [0].GetChildByName ("icon").GetComponent<UISprite>().atlas = Atlas;
                tmpObjects [0].GetChildByName ("icon").GetComponent<UISprite>().spriteName = Lanes.Content.Materials[reward.materials[i].id].icon;
                tmpObjects [0].SetActive (true);
				numCollected++;

                tmpObjects[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().init(GetWorldPosition.Objects.Team);
				GachaBoxCollecting gbc = tmpObjects[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>();
				gbc.box_sprite.spriteName = Lanes.Content.Materials[reward.materials[i].id].icon;
				gbc.box_sprite.atlas = Atlas;
				
                collectable_rewards.Add(tmpObjects[0]);
                tmpObjects.RemoveAt(0);
                
                if (tmpObjects.Count==0)
                    break;
            }
        }

        if (reward.gachas.Count != 0 && tmpObjects.Count != 0) {
            // Gachas are grouped by type, one slot per distinct type with its count as the amount.
            // Types A, A, B give "×2" for A and "×1" for B, and boxesRewarded is called once per
            // type with that count.
            IEnumerable<string> gachaTypes = reward.gachas.Select(x => x.type).Distinct();
            foreach (string oneType in gachaTypes) {
                string val = oneType;    // Needed because of the c# lambda rule  
                // (http://stackoverflow.com/questions/16178563/variable-in-h-lambda-for-foreach-scope-only-getting-the-last-line);
                int typeFrequency = reward.gachas.Where(x => x.type == val).Count();
                tmpObjects[0].GetChildByName("amount").GetComponent<UILabel>().text = "×" + typeFrequency;
                tmpObjects [0].GetChildByName ("icon").GetComponent<UISprite>().atlas = Atlas;
                tmpObjects[0].GetChildByName("icon").GetComponent<UISprite>().spriteName = Lanes.Content.Boxes[oneType].image;
                tmpObjects [0].SetActive (true);
				numCollected++;

                tmpObjects[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().init(GetWorldPosition.Objects.Altar);
				GachaBoxCollecting gbc = tmpObjects[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>();
				gbc.box_sprite.spriteName = Lanes.Content.Boxes[oneType].image;
				gbc.box_sprite.atlas = Atlas;
				
                collectable_rewards.Add(tmpObjects[0]);
                tmpObjects.RemoveAt(0);
                
                this.gameObject.GetComponent<EndSeasonReceptors>().boxesRewarded(typeFrequency);
                
                if (tmpObjects.Count == 0)
                    break;
            }
        }
        grid_rewards.Reposition();

        var data = PlayerProfile.Instance.data;
        // Collectibles come from both the solo and the clan finishing positions, while the avatar
        // border depends on the solo position only. Both are written into the local profile data
        // here, before closeThisPopup claims the reward.
        var ids = Model.Season.GetSeasonEndRewardCollectibleIds(data.last_season_pos_solo, data.last_season_pos_clan, Lanes.Content.Parser);
        var newAvatarBorder = Model.Season.GetNewAvatarBorder(data.last_season_pos_solo);
        
        foreach(var id in ids) {
            Model.Profile.AddCollectible(id, data.pub);
        }
		
		data.pub.avatar_border = newAvatarBorder;
        
		// Only the first two ids get a view; any further ids are still added to the profile above
		// but are not shown.
		if(ids.Count >= 1) {
			collectible_1.Set(new Collectible(){ id = ids[0], amount = 1});
			collectible_1.gameObject.SetActive(true);
		} else {
			collectible_1.gameObject.SetActive(false);
		}
		if(ids.Count >= 2) {
			collectible_2.Set(new Collectible(){ id = ids[1], amount = 1});
			collectible_2.gameObject.SetActive(true);
		} else {
			collectible_2.gameObject.SetActive(false);
		}
		grid_collectibles.Reposition();        
    }
    
    /// <summary>
    /// Reward i turns into its box after i seconds, and closing starts after the count plus two
    /// seconds. For example, three rewards animate at 0, 1 and 2 seconds, and the screen starts
    /// closing at 5.
    /// </summary>
    public void animRewards()
    {
        for (int i=0;i<collectable_rewards.Count;i++)
        {
            StartCoroutine(initAnim(i, collectable_rewards[i]));
        }
        
        StartCoroutine(closeThisPopup(collectable_rewards.Count+2));
    }
    
    IEnumerator initAnim(float delay, GameObject collectable)
    {
        yield return new WaitForSeconds(delay);
        // The collecting box replaces the amount and the icon in the slot.
        collectable.GetChildByName("Collectable_box").SetActive(true);
        collectable.GetChildByName("amount").gameObject.SetActive(false);
        collectable.GetChildByName("icon").gameObject.SetActive(false);
    }
    
    
    
    IEnumerator closeThisPopup(float delay)
    {
        yield return new WaitForSeconds(delay);
        
        PlayTweens.ResetAndPlay(gameObject, (int)PlayTweenJob.ButtonPressedOK);
        PlayTweens.ResetAndPlay(gameObject, (int)PlayTweenJob.HideAllNonSkippableEndSeasonCards);

        StartCoroutine(openAvatarBoder(1.0f));
		
		//Team icons should change, new avatar border
		Lanes.ClientSession.instance.Send ("ProfileRequest");
        
        //Inform to the server its reward was claimed(this will set to null the season_reward)
        Model.Season.ClaimReward(PlayerProfile.Instance.data, Lanes.Content.Parser);
    }
    
    IEnumerator openAvatarBoder(float delay)
    {
        yield return new WaitForSeconds(delay);
        
        popupAvatarBorder.SetActive(true);
        
        // The sprite comes from avatar_border as FillGrid set it.
        newAvatarBorder.spriteName = AvatarBorderSetter.GetSpriteName(PlayerProfile.Instance.data.pub.avatar_border);
    }
    
    IEnumerator nextSeason(float delay)
    {
        yield return new WaitForSeconds(delay);
        
        // Hides the avatar border popup, which openAvatarBoder may have opened, before the
        // new-season popup is shown.
        popupAvatarBorder.SetActive(false);
        popupNewSeason.SetActive(true);
    }
    
    IEnumerator startAnimHUD()
    {
        yield return new WaitForEndOfFrame ();
        this.gameObject.GetComponent<EndSeasonReceptors>().startAnim();
    }



	/// <summary>
	/// Moves on from the avatar border popup to the new-season popup with no delay.
	/// </summary>
	public void OnClickedPopupNewBorder() {
		StartCoroutine(nextSeason(0f));
	}

}
