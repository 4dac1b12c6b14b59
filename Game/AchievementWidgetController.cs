/*
 * Fills one achievement row from two sources. The static achievement definition supplies the
 * image, name, objective text, goal and reward. The player's entry at the same index in the
 * profile supplies progress and the completed, claimed and seen flags. Setup must run first,
 * because it stores the profile, index and list filler that Claim uses later. Claim checks
 * eligibility, tracks the reward, tells the server, applies the claim to the local profile and
 * then asks the filler to reload.
 */
using UnityEngine;
using System.Collections.Generic;

using Lanes;
using Model;

using ServiceMessages;

using InGame.Utils;

public class AchievementWidgetController : MonoBehaviour
{
    #region constants

    public const string DEFAULT_ACHIEVEMENT_NAME = "TID_ACHIEVEMENT_DEFAULT_NAME";
    public const string DEFAULT_ACHIEVEMENT_OBJECTIVE = "TID_QUEST_DEFAULT_OBJECTIVE";
    public const string ICON_CURRENCY = "icon_gems";
    public const string ICON_TOKEN_FORMAT = "{0}_token";

    #endregion // constants

    #region public members

    public UISprite image;
    public UILabel nameLabel;
    public UILabel conditionLabel;

    public UILabel progressLabel;
    public UISprite progressBar;

    public UISprite rewardType;
    public UILabel rewardAmount;
    public GameObject avatar;

    public GameObject inProgress;

    public GameObject claimButton;
    public GameObject completed;
    public GameObject info;
    public GameObject reward;
    public GameObject claimableUnseen;

    public UIAtlas gemAtlas;
    public UIAtlas tokenAtlas;
    public UIAtlas materialAtlas;
    public UIAtlas gachaAtlas;

    #endregion // public members

    #region private members

    /// <summary>
    /// Kept from Setup for Claim and TrackClaim, which both index profile.achievements with
    /// achievementIndex, so the two must refer to the same list.
    /// </summary>
    private PlayerProfileData playerProfile;
    private int achievementIndex;
    private FillAchievements fillAchievements;

    #endregion // private members

    #region logic

    public void Setup(FillAchievements filler, PlayerProfileData profile, int index, Model.Achievement achievement)
    {
        playerProfile = profile;
        achievementIndex = index;
        fillAchievements = filler;

        // This is the per-player progress for this row, and the index must be within
        // profile.achievements or this throws.
        ServiceMessages.Achievement a = profile.achievements[index];

        // set images
        if (image)
        {
            image.spriteName = achievement.image;
        }

        // set name
        if (nameLabel)
        {
            string localizedString = LocUtils.Localize(achievement.name);
            // An empty localization result falls back to the default name key, so a missing
            // translation shows the default name instead.
            nameLabel.text = string.IsNullOrEmpty(localizedString) ? LocUtils.Localize(DEFAULT_ACHIEVEMENT_NAME) : localizedString;
        }
        // set objective
        if (conditionLabel)
        {
            conditionLabel.text = QuestUtils.BakeConditionText(achievement.text, achievement.textArgs);
        }

        int goal = Model.Achievements.GetGoal(achievement, Content.Parser);

        // set progress
        if (progressLabel)
        {
            // Example: a value of 3 with a goal of 10 shows "3/10", and below it the bar fills to
            // 0.3.
            progressLabel.text = a.value + "/" + goal;
        }

        if (progressBar)
        {
            progressBar.fillAmount = (float)a.value / goal;
        }

        // turn on/off buttons
        info.SetActive(a.value > 0 && !a.completed);

        bool achievementClaimable = Model.Achievements.CanClaim(a);
        claimButton.SetActive(achievementClaimable);
        // The unseen badge appears on the Setup call where a claimable achievement is still
        // unseen, and the block below then marks it seen locally and on the server.
        if(claimableUnseen) claimableUnseen.SetActive(achievementClaimable && !a.seen);

        if (achievementClaimable && !a.seen){
            Model.Achievements.MarkAsSeen(profile, index, true);
            ClientSession.instance.Send("AchievementsMarkSeen", index, true);
        }

        // Completed shows only after the reward is claimed, while the reward preview stays visible
        // until then, so a completed but unclaimed row shows both the reward and the claim button.
        completed.SetActive(a.completed && a.claimed);
        reward.SetActive(!a.claimed);

        // Hidden here so that only an avatar reward in SetReward turns it back on.
        avatar.SetActive(false);
        // rewards
        SetReward(achievement);
    }

    /// <summary>
    /// Shows a single reward preview from the first non-empty list, in the order gachas, tokens,
    /// materials, avatars, falling back to gems. Only the first entry of that list is shown.
    /// </summary>
    private void SetReward(Model.Achievement achievement)
    {
        if (achievement == null || achievement.reward == null) return;

        // set reward based on item type
        if (achievement.reward.gachas.Count > 0)
        {
            if (rewardType)
            {
                rewardType.atlas = gachaAtlas;
                // Gacha rewards show the box image with no amount text.
                rewardType.spriteName = Content.Boxes[achievement.reward.gachas[0].type.ToString()].image;
            }
            if (rewardAmount)
            {
                rewardAmount.text = string.Empty;
            }
        }
        else if (achievement.reward.tokens.Count > 0)
        {
            if (rewardType)
            {
                rewardType.atlas = tokenAtlas;
                // Example: a token whose content name is fire gets the sprite fire_token.
                rewardType.spriteName = string.Format(ICON_TOKEN_FORMAT, Content.Tokens[achievement.reward.tokens[0].id].name);
            }
            if (rewardAmount)
            {
                rewardAmount.text = achievement.reward.tokens[0].quantity.ToString();
            }
        }
        else if (achievement.reward.materials.Count > 0)
        {
            if (rewardType)
            {
                rewardType.atlas = materialAtlas;
                rewardType.spriteName = Content.Materials[achievement.reward.materials[0].id].icon;
            }
            if (rewardAmount)
            {
                rewardAmount.text = achievement.reward.materials[0].quantity.ToString();
            }
        }
        else if (achievement.reward.avatars.Count > 0)
        {
            // Avatar rewards replace the sprite and amount with the avatar object drawn by
            // AvatarManager.
            rewardAmount.gameObject.SetActive(false);
            if (rewardType)
            {
                rewardType.gameObject.SetActive(false);
            }
            if (avatar)
            {
                avatar.SetActive(true);
                AvatarManager.Instance.Show(avatar, achievement.reward.avatars[0], AvatarManager.Type.sprite);
            }
        }
        else
        {
            if (rewardType)
            {
                rewardType.atlas = gemAtlas;
                rewardType.spriteName = ICON_CURRENCY;
            }
            if (rewardAmount)
            {
                rewardAmount.text = achievement.reward.gems.ToString();
            }
        }
    }

    public void Claim()
    {

        // Eligibility is checked again against the live profile, not the state seen at Setup.
        if (Model.Achievements.CanClaim(playerProfile, Content.Parser, achievementIndex))
        {
            // The reward is read before the local claim, so tracking sees the bundle for this
            // claim.
            Bundle reward = Model.Achievements.GetReward(playerProfile, Content.Parser, achievementIndex);
            TrackClaim(reward);

            ClientSession.instance.Send("AchievementsClaim", achievementIndex);

            // mark as claimed
            Model.Achievements.Claim(playerProfile, Content.Parser, achievementIndex);

            // Reload runs after the local claim so the list is drawn from the claimed state.
            fillAchievements.Reload();
        }
    }

    private void TrackClaim(Bundle reward)
    {
        // Sends three analytics calls for one claim: a custom event with the achievement id and
        // player level, the content reward, and an event carrying the claimed bundle, which uses
        // the id as the name too.
        var a = this.playerProfile.achievements[achievementIndex];
        string eventName = "complete_achievement";

        var properties = new Dictionary<string, string>();
        properties.Add("achievement_id", a.id);
        properties.Add("user_level", Model.Profile.GetLevel(playerProfile, Content.Parser).ToString());

        TrackingClient.trackCustomEvent(eventName, properties);

        TrackingClient.trackReward(Content.Achievements[a.id].reward, "achievement_claim", a.id);

        TrackingClient.trackEvent("achievement", Tracking.Params(
            "achievementID", a.id, "achievementName", a.id, "reward", Tracking.RewardFromBundle("achievement_claim", reward)));
    }
    #endregion // logic
}
