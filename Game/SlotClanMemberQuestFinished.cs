/*
 * Fills one row of the finished clan-quest results from a profile and the contribution record
 * passed in. The bonus is looked up against the clan's previous quest. init draws the row once,
 * and no events are listened to.
 */
using System.Linq;
using ServiceMessages;
using UnityEngine;

public class SlotClanMemberQuestFinished : MonoBehaviour
{
    public UILabel labelName;
    public UISprite flag;
    public GameObject playerAvatar;
    public RankVisual rank;
    public UILabel clan_role;
    public GameObject highlight;
    
    public UILabel labelContribution;
    public UILabel labelBonusAmount;
    public UISprite iconBonus;
    
    public GameObject[] hideIfNoContribution;
    public GameObject[] hideIfNoBonus;
    
    public PublicProfile profile { get; private set;}
    public float contribution { get; private set;}
    
    public void init(PublicProfile profile, ClanQuestContribution contrib, Model.Clans.Credentials credentials)
    {
        this.profile = profile;
        contribution = 0;
        bool isMe = PlayerProfile.Instance.data.pub.id == profile.id;
        highlight.SetActive(isMe);
        labelName.text = profile.username.ToUpper();
        AvatarManager.Instance.Show(playerAvatar, profile.avatar, AvatarManager.Type.sprite);
        if (profile.flag == "noflag")
        {
            profile.flag = "NO_FLAG";
        }
        flag.spriteName  = Lanes.Content.CountryFlags[profile.flag].id.ToLower();
        rank.init(profile.rank, false, "0", false);
        var loc = NGUITools.AddMissingComponent<LocalizeLabel>(clan_role.gameObject);
        loc.SetText(Model.Clans.Role(credentials));
  
        foreach (var go in hideIfNoContribution.Where(o => o))
        {
            go.SetActive(contrib.contribution > 0);
        }
        
        // The stored value is the raw float, and the label below floors it for display.
        contribution = contrib.contribution;
        
        if( labelContribution )
        {
            labelContribution.text = Mathf.FloorToInt(contrib.contribution).ToString();
        }
                
        // The player's clan must be loaded here, since its prevClanQuest is read directly. The
        // bonus is computed for this profile against that quest.
        var prevClanQuest = ClanManager.Instance.clan.prevClanQuest;
        var bundle = Model.Clans.GetContributionBonus(profile.id, prevClanQuest, Lanes.Content.Parser);
        ClanCoins cc;
        // With a bonus, both groups show, and the icon uses the coin entry's type as its sprite
        // name. Without one, the bonus group is hidden.
        if (bundle != null && (cc = bundle.clanCoins[0]) != null)
        {
            foreach (var go in hideIfNoContribution.Union(hideIfNoBonus).Where(o => o))
            {
                go.SetActive(true);
            }
            if (labelBonusAmount)
            {
                labelBonusAmount.text = cc.value.ToString();
            }
            if (iconBonus)
            {
                iconBonus.spriteName = cc.type;
            }
        }
        else
        {
            foreach (var go in hideIfNoContribution.Where(o => o))
            {
                go.SetActive(true);
            }
            foreach (var go in hideIfNoBonus.Where(o => o))
            {
                go.SetActive(false);
            }
        }
    }
}
