/*
 * Fills one row of a clan member list with the member's name, xp level, avatar, flag, rank, role,
 * online status, trophies and share in a running clan quest and clan box. init stores the profile
 * and draws everything. While the row is enabled it listens for promotions, demotions, quest
 * refreshes and online changes, and redraws only the affected part. OnStatusChanged combines the
 * profile's online flag, whether the row is the local player and the busy flag from SetBusy to
 * choose one status icon. FillContribution reads the current clan and server time on each call, so
 * it can rerun on every quest refresh.
 */
using System;
using System.Collections;
using System.Linq;
using ServiceMessages;
using UnityEngine;

public class SlotClanMember : MonoBehaviour
{
    public UILabel playerName;
    public UILabel xp;
    public UISprite flag;
    public GameObject playerAvatar;
    public UISprite avatarBorder;
    public RankVisual rank;
    public UILabel clan_role;
    public GameObject highlight;
    public UILabel trophies_value;
    public GameObject[] status_icon;
    public PublicProfile profile { get; private set;}
    /// <summary>
    /// After FillContribution this holds the clan box contribution when the box shows one,
    /// otherwise the quest contribution, otherwise 0.
    /// </summary>
    public float contribution { get; private set;}
    /// <summary>
    /// True when either the clan quest or the clan box is shown for the current time and feature
    /// flags, whether or not this member contributed.
    /// </summary>
    public bool isClanContributionActive { get; private set; }
    
    bool isBusy;
    bool isMe;

    public GameObject clanQuestContainer;
    public GameObject clanBoxContainer;
    public UILabel contributionLbl;
    public UILabel bonusAmountLbl;
    public UISprite bonusIcon;
    
    public GameObject[] hideIfNoContribution;
    public GameObject[] hideIfNoBonus;
    public UILabel labelClanBoxContribution;
    public GameObject[] showOnClanBoxContribution;
    
    /// <summary>
    /// The values are used as indexes into status_icon, so that array must hold the online, offline
    /// and busy icons in this order.
    /// </summary>
    enum status
    {
        Online,
        Offline,
        Busy
    }

    void OnEnable()
    {
        Messenger<string>.AddListener(MessengerEventsEnum.CLAN_PROMOTE, changeCredentials);
        Messenger<string>.AddListener(MessengerEventsEnum.CLAN_DEMOTE, changeCredentials);
        Messenger.AddListener(MessengerEventsEnum.CLAN_QUEST_REFRESH, FillContribution);
        Messenger<string, bool>.AddListener(MessengerEventsEnum.CLAN_MEMBER_ONLINE_STATUS, OnOnline);
    }

    private void OnOnline(string userId, bool status)
    {
        // The event reaches every enabled row, so each row acts only when the id matches its own
        // profile.
        if (profile != null && profile.id == userId)
        {
            profile.is_online = status;
            OnStatusChanged();
        }
    }

    void OnDisable()
    {
        Messenger<string>.RemoveListener(MessengerEventsEnum.CLAN_PROMOTE, changeCredentials);
        Messenger<string>.RemoveListener(MessengerEventsEnum.CLAN_DEMOTE, changeCredentials);
        Messenger<string, bool>.RemoveListener(MessengerEventsEnum.CLAN_MEMBER_ONLINE_STATUS, OnOnline);
        Messenger.RemoveListener(MessengerEventsEnum.CLAN_QUEST_REFRESH, FillContribution);
    }

    public void init(PublicProfile profile, Model.Clans.Credentials credentials = Model.Clans.Credentials.MEMBER)
    {
        // isMe highlights the row, forces the online icon in OnStatusChanged and stops OnClick
        // from opening the player's own profile.
        isMe = PlayerProfile.Instance.data.pub.id == profile.id;
        highlight.SetActive(isMe);
        this.profile = profile;
        playerName.text = profile.username.ToUpper();
        // Shows the key of the first xp level whose threshold is above the player's xp. With
        // thresholds 100, 250, 500 and xp 250, the 500 entry is chosen. If xp reaches or passes
        // the last threshold, the last entry is chosen.
        xp.text = Lanes.Content.Parser.xp.ToList().SkipWhile(p => p.Value.xp <= profile.xp).DefaultIfEmpty(Lanes.Content.Parser.xp.Last()).First().Key;
        AvatarManager.Instance.Show(playerAvatar, profile.avatar, AvatarManager.Type.sprite);
        AvatarBorderSetter.Set(avatarBorder, profile.avatar_border);
        // The rewrite changes the profile object itself before the CountryFlags lookup.
        if (profile.flag == "noflag")
        {
            profile.flag = "NO_FLAG";
        }
        flag.spriteName  = Lanes.Content.CountryFlags[profile.flag].id.ToLower();
        rank.init(profile.rank, false, "0", false);
        // The LocalizeLabel is added here so changeCredentials can find it later and swap the role
        // text.
        var loc = NGUITools.AddMissingComponent<LocalizeLabel>(clan_role.gameObject);
        loc.SetText(Model.Clans.Role(credentials));
        OnStatusChanged();
        var isClanMate = ClanManager.Instance.clan != null ? Model.Clans.isClanMate(ClanManager.Instance.clan, profile) : false;
        // The parent of the status icons is shown only for members of the player's current clan,
        // and it stays hidden when the player has no clan.
        var statImg = status_icon[0].transform.parent.gameObject;
        statImg.SetActive(isClanMate);
        trophies_value.text = profile.elo.ToString();
        FillContribution();
    }

    public void SetBusy(bool isBusy)
    {
        this.isBusy = isBusy;
        OnStatusChanged();
    }

    void OnStatusChanged()
    {
        // The local player always counts as online. Online and not busy shows Online, offline and
        // not busy shows Offline, and online and busy shows Busy. Offline and busy shows no icon.
        var isOnline = profile.is_online || isMe;
        status_icon[(int)status.Online].SetActive(isOnline && !isBusy);
        status_icon[(int)status.Offline].SetActive(!isOnline && !isBusy);
        status_icon[(int)status.Busy].SetActive(isOnline && isBusy);
    }

    private void FillContribution()
    {
        bool isClanMate   = ClanManager.Instance.clan != null && Model.Clans.isClanMate(ClanManager.Instance.clan, profile);
        var clanQuest     = ClanManager.Instance.clan == null ? null : ClanManager.Instance.clan.clanQuest;
        var clanBox       = ClanManager.Instance.clan == null ? null : ClanManager.Instance.clan.clanBox;
        DateTime now      = CurrentServerTime.Instance.now();

        // Both values are reset first, so a refresh after a quest or box ends does not keep the
        // earlier numbers.
        contribution = 0;
        isClanContributionActive = false;
        
        // The quest shows only from its start (inclusive) to its finish (exclusive) in server
        // time, and only while the CLAN_BOSS_FEATURE global is nonzero.
        bool isClanQuestShowed = clanQuest != null && now >= clanQuest.started && now < clanQuest.finished ;
        if( Lanes.Content.Globals.GetInt("CLAN_BOSS_FEATURE", 0) == 0 )
        {
            isClanQuestShowed = false;
        }
        if( clanQuestContainer )
        {
            clanQuestContainer.SetActive( isClanQuestShowed );
        }
        // Contribution is shown only for a member of the player's clan who has an entry above zero
        // in the running quest. The first entry with this user id supplies the value.
        if( isClanMate && isClanQuestShowed &&
            ClanManager.Instance.clan.clanQuest.contribution.Any(c => c.userId == profile.id && c.contribution > 0) )
        {
            contribution = ClanManager.Instance.clan.clanQuest.contribution.First(c => c.userId == profile.id).contribution;

            foreach (var go in hideIfNoContribution.Where(o => o))
            {
                go.SetActive(contribution > 0);
            }
            
            if( contributionLbl )
            {
                // The value is floored for display, so 12.7 shows as 12.
                contributionLbl.text = Mathf.FloorToInt(contribution).ToString();
            }
            var bundle = Model.Clans.GetContributionBonus(profile.id, ClanManager.Instance.clan.clanQuest, Lanes.Content.Parser);
            ClanCoins cc;
            // A bonus counts only when the bundle exists and its first clan-coin entry is
            // non-null. In that case both groups show, with the coin value and the epic coin icon.
            // Otherwise only the contribution group shows.
            if (bundle != null && (cc = bundle.clanCoins[0]) != null)
            {
                foreach (var go in hideIfNoContribution.Union(hideIfNoBonus).Where(o => o))
                {
                    go.SetActive(true);
                }
                if (bonusAmountLbl)
                {
                    bonusAmountLbl.text = cc.value.ToString();
                }
                if (bonusIcon)
                {
                    bonusIcon.spriteName = "icon_coin_epic";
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
        else
        {
            // With no running quest or no contribution, both groups are hidden, the labels are
            // reset to 0 and the common coin icon is set, so a redraw leaves no stale values.
            foreach (var go in hideIfNoContribution.Union(hideIfNoBonus).Where(o => o))
            {
                go.SetActive(false);
            }
            if( contributionLbl )
            {
                contributionLbl.text = "0";
            }
            if (bonusAmountLbl)
            {
                bonusAmountLbl.text = "0";
            }
            if (bonusIcon)
            {
                bonusIcon.spriteName = "icon_coin_common";
            }
        }

        // Model.Clans.IsClanBoxOpen decides whether the box is open at the same server time. The
        // CLAN_BOX_FEATURE global then gates the box the same way the quest is gated.
        bool isClanBoxShowed = Model.Clans.IsClanBoxOpen(clanBox, now);
        if( Lanes.Content.Globals.GetInt("CLAN_BOX_FEATURE", 0) == 0 )
        {
            isClanBoxShowed = false;
        }
        if( clanBoxContainer )
        {
            clanBoxContainer.SetActive( isClanBoxShowed );
        }
        
        if( isClanMate && isClanBoxShowed &&
            ClanManager.Instance.clan.clanBox.contribution.Any(c => c.userId == profile.id && c.contribution > 0) )
        {
            foreach (var go in showOnClanBoxContribution.Where(o => o))
            {
                go.SetActive(true);
            }

            // This overwrites any quest value set above.
            contribution = ClanManager.Instance.clan.clanBox.contribution.First(c => c.userId == profile.id).contribution;
            
            if( labelClanBoxContribution )
            {
                labelClanBoxContribution.text = Mathf.FloorToInt(contribution).ToString();
            }
        }
        else
        {
            foreach (var go in showOnClanBoxContribution.Where(o => o))
            {
                go.SetActive(false);
            }
            if( labelClanBoxContribution )
            {
                labelClanBoxContribution.text = "0";
            }
        }

        // This is the same as isClanQuestShowed || isClanBoxShowed.
        isClanContributionActive = isClanQuestShowed ? true : isClanBoxShowed;
    }

    void OnClick()
    {
        if (!isMe && profile != null)
        {
            DynamicPanelsController.Instance.showPlayerProfile(profile);
        }
    }

    /// <summary>
    /// Both promote and demote events call this, and only the row of the named player updates.
    /// </summary>
    void changeCredentials(string player)
    {
        if (player == profile.id)
        {
            StartCoroutine(changeCredentials());
        }
    }

    /// <summary>
    /// Rereads the member's credentials from the current clan after the end of the frame. It writes
    /// the role through the LocalizeLabel when one exists, and otherwise localizes the role key
    /// into the label directly.
    /// </summary>
    IEnumerator changeCredentials()
    {
        yield return new WaitForEndOfFrame();
        Model.Clans.Credentials new_credentials = Model.Clans.getUserCredentials(ClanManager.Instance.clan, profile);
        LocalizeLabel label = clan_role.GetComponent<LocalizeLabel>();
        if (label)
        {
            label.SetText(Model.Clans.Role(new_credentials));
        }
        else
        {
            clan_role.text = InGame.Utils.LocUtils.Localize(Model.Clans.Role(new_credentials));
        }
    }
}
