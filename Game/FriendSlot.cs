/*
 * One row of the friends list, shown in one of four modes that switch which sub-panel and buttons
 * are visible. Init wires the button clicks, and InitWithFriend and InitWithSearchResult both call
 * it before setting their data. Gift sending batches clicks. The first click opens a tooltip and
 * starts a 3-second window, and each further click inside the window queues one token. When Update
 * runs the timer out, or the slot is disabled, the batch goes to the server as one GiftsSend and
 * one AddXP. OnGiftSendResponse clears the sent count and redraws the gift status.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using Lanes;
using Model;
using ServiceMessages;
using UnityEngine;
using InGame.Utils;

public class FriendSlot : MonoBehaviour
{
    public GameObject ImageOnline;
    public GameObject ImageOffline;
    public GameObject ImageBusy;
    public GameObject PanelRequest;
    public GameObject PanelFriend;
    public GameObject PanelBlocked;
    
    public UIButton ButtonProfile;
    public UIButton ButtonUnblock;
    public UIButton ButtonAddFriend;
    public UIButton ButtonAcceptFriend;
    public UIButton ButtonRejectFriend;

    public UIButton ButtonSendGift;
    public UILabel LabelGiftsValue;
    public UISprite IconRequestGift;    

    public UILabel LabelTokensOwned;
    public GameObject TooltipSendGift;
    public GameObject TooltipNoTokens;
	public UISprite IconGiftSending;
	public UILabel LabelGiftSending;
    public GameObject LabelSentGift;
    public UILabel LabelSentGiftValue;
    public UIAtlas IconGiftAtlasBW;

    public GameObject PanelProcessing;
    
    /// <summary>
    /// The button handlers read profile.id, so SetProfile must have been called before any of them
    /// fires.
    /// </summary>
    public ServiceMessages.FriendProfile friendProfile { get; private set; }
    public ServiceMessages.PublicProfile profile { get; private set; }
    public ServiceMessages.GiftStatus giftStatus { get; private set; }

    /// <summary>
    /// GiftsSendingCount counts tokens queued in the open window. GiftsSentCount holds the last
    /// batch sent until the server answers. GiftSendingTimer counts the window down in seconds, and
    /// 0 means no window is open.
    /// </summary>
    int GiftsSendingCount;
    int GiftsSentCount;
    float GiftSendingTimer;

    public bool FriendRequestSent { get; private set; }

    private const float GIFT_SEND_DELAY = 3.0f;
    
    public PanelMode CurrentMode { get { return currentMode; } }
    private PanelMode currentMode = PanelMode.Friend;

    private string trackingSource;

    public bool IsOnline { get { return friendProfile != null ? friendProfile.is_online : false; } }
    public bool IsBusy { get; private set; }

    /// <summary>
    /// iconGiftAtlas keeps the icon's colour atlas from the first status set, so it can be restored
    /// after IconGiftAtlasBW has replaced it.
    /// </summary>
    private bool isGiftStatusSet;
    private UIAtlas iconGiftAtlas;

    void Start()
    {
        if (PanelProcessing)
        {
            PanelProcessing.SetActive(false);
        }

        if (TooltipSendGift)
        {
            TooltipSendGift.SetActive(false);
        }

        if (TooltipNoTokens)
        {
            TooltipNoTokens.SetActive(false);
        }

        if (LabelSentGift)
        {
            LabelSentGift.SetActive(false);
        }
    }

	void OnEnable()
	{
		Messenger.AddListener (MessengerEventsEnum.GIFT_SEND_RESPONSE, OnGiftSendResponse);
	}

	void OnDisable()
	{
        // A pending batch is sent here, so tokens queued just before the list closes still go out.
        if (GiftsSendingCount > 0)
		{
			SendTokens();
		}

		Messenger.RemoveListener (MessengerEventsEnum.GIFT_SEND_RESPONSE, OnGiftSendResponse);
	}


    void Update()
    {
        UpdateSendGift();
    }

    /// <summary>
    /// Friend and SearchResult share the friend panel, and Add Friend appears only for search
    /// results.
    /// </summary>
    public void EnableMode(PanelMode mode)
    {
        currentMode = mode;

        if (PanelFriend)
        {
            PanelFriend.SetActive(mode == PanelMode.Friend || mode == PanelMode.SearchResult);
        }

        if (PanelRequest)
        {
            PanelRequest.SetActive(mode == PanelMode.FriendRequest);
        }

        if (PanelBlocked)
        {
            PanelBlocked.SetActive(mode == PanelMode.Blocked);
        }

        if (ButtonAddFriend)
        {
            ButtonAddFriend.gameObject.SetActive(mode == PanelMode.SearchResult);
        }
    }

    public void Init()
    {
        InitGiftStatus();

        if (ButtonUnblock)
        {
            EventDelegate.Add(ButtonUnblock.onClick, OnButtonUnblockClick);
        }

        if (ButtonProfile)
        {
            EventDelegate.Add(ButtonProfile.onClick, OnButtonProfileClick);
        }

        if (ButtonAddFriend)
        {
            EventDelegate.Add(ButtonAddFriend.onClick, OnButtonAddFriendClick);
        }

        if (ButtonAcceptFriend)
        {
            EventDelegate.Add(ButtonAcceptFriend.onClick, OnButtonAcceptRequestClick);
        }

        if (ButtonRejectFriend)
        {
            EventDelegate.Add(ButtonRejectFriend.onClick, OnButtonDeclineRequestClick);
        }

        if (ButtonSendGift)
        {
            EventDelegate.Add(ButtonSendGift.onClick, OnButtonSendGiftClick);
        }
    }

    public void InitWithFriend(ServiceMessages.FriendProfile profile)
    {
        Init();

        friendProfile = profile;
        SetOnline(profile.is_online);
        EnableMode(PanelMode.Friend);
    }

    public void SetProfile(ServiceMessages.PublicProfile profile)
    {
        this.profile = profile;
        OnProfileRefresh();
    }

    public void RefreshProfile()
    {
    }

    public void OnProfileRefresh()
    {
        FillProfileFields fields = GetComponent<FillProfileFields>();

        if (fields)
        {
            fields.UpdateProfile(profile);
        }
    }

    public void InitWithSearchResult(ServiceMessages.PublicProfile profile, string source)
    {
        Init();
        SetProfile(profile);
        EnableMode(PanelMode.SearchResult);

        trackingSource = source;
    }

    public void SetOnline(bool isOnline)
    {
        if (friendProfile != null)
        {
            friendProfile.is_online = isOnline;
        }
        
        OnStatusRefresh();
    }

    public void SetBusy(bool isBusy)
    {
        this.IsBusy = isBusy;
        OnStatusRefresh();
    }
    
    /// <summary>
    /// Online and busy shows busy, offline and not busy shows offline, and offline and busy shows
    /// no image.
    /// </summary>
    private void OnStatusRefresh()
    {
        bool friendIsOnline = friendProfile != null && friendProfile.is_online;
        
        if (ImageOnline)
        {
            ImageOnline.SetActive(friendIsOnline && !IsBusy);
        }
        
        if (ImageOffline)
        {
            ImageOffline.SetActive(!friendIsOnline && !IsBusy);
        }
        
        if (ImageBusy)
        {
            ImageBusy.SetActive(friendIsOnline && IsBusy);
        }
    }

    private void InitGiftStatus()
    {
        if (IconRequestGift != null)
        {
            IconRequestGift.gameObject.SetActive(false);
            LabelTokensOwned.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Returns at once when the slot has no request icon. A null status only logs a warning and
    /// keeps the previous one.
    /// </summary>
    public void SetGiftStatus(ServiceMessages.GiftStatus giftStatus)
    {
        if (IconRequestGift == null)
        {
            return;
        }

        if (giftStatus == null)
        {
            Debug.LogWarning("FriendSlot.SetGiftStatus : setting null value!");

            return;
        }

        if (!isGiftStatusSet)
        {
            isGiftStatusSet = true;
            iconGiftAtlas = IconRequestGift.atlas;
        }
        
        this.giftStatus = giftStatus;
        
        PlayerProfile playerProfile = PlayerProfile.Instance;
        bool canRequestGift = Gifts.CanRequestGift(Lanes.Content.Parser, giftStatus, CurrentServerTime.Instance.now());
        // True while the friend's request is not yet filled, for example 2 of 5 received.
        bool hasRequestedGift = giftStatus.gift_request_received < giftStatus.gift_request_total;

        // When a gift can still be requested, the request icon and count are hidden. Only in the
        // other case does the slot show the counter and the token sprite.
        if (canRequestGift)
        {
            IconRequestGift.gameObject.SetActive(false);
            LabelTokensOwned.gameObject.SetActive(false);
            return;
        }

        if (LabelGiftsValue)
        {
            LabelGiftsValue.text = string.Format("{0}/{1}", giftStatus.gift_request_received, giftStatus.gift_request_total);
        }

        if (IconRequestGift)
        {
            IconRequestGift.gameObject.SetActive(true);
            // The sprite name is the requested token id plus _token2d, for both the request icon
            // and the sending tooltip.
            IconRequestGift.spriteName = giftStatus.gift_request + "_token2d";
        }

        if (IconGiftSending)
        {
            IconGiftSending.spriteName = giftStatus.gift_request + "_token2d";
        }

        if (LabelTokensOwned)
        {
            ServiceMessages.Token token = playerProfile.data.tokens.FirstOrDefault(t => t.id == giftStatus.gift_request);

            // The colour icon and the owned count show only when the request is open and the
            // player holds at least one of that token. Otherwise the black-and-white atlas is
            // used.
            if (hasRequestedGift && token != null && token.quantity > 0)
            {
                IconRequestGift.atlas = iconGiftAtlas;
                LabelTokensOwned.gameObject.SetActive(true);
                LabelTokensOwned.text = token.quantity.ToString();
            }
            else
            {
                IconRequestGift.atlas = IconGiftAtlasBW;
                LabelTokensOwned.gameObject.SetActive(false);
            }
        }
    }

    public void ShowProcessing(bool value)
    {
        if (PanelProcessing)
        {
            PanelProcessing.SetActive(value);
        }
    }

    public void OnButtonAddFriendClick()
    {
        FriendsController.Instance.RequestFriend(profile.id);
        ShowProcessing(true);
        FriendRequestSent = true;
        FriendsController.TrackRequestFriend(profile, trackingSource);
    }

    public void OnButtonAcceptRequestClick()
    {
        FriendsController.Instance.AcceptRequest(profile.id);
        ShowProcessing(true);
        FriendsController.TrackAcceptFriend(profile);
    }

    public void OnButtonDeclineRequestClick()
    {
        FriendsController.Instance.DeclineRequest(profile.id);
        ShowProcessing(true);
        FriendsController.TrackRejectFriend(profile);
    }

    public void OnButtonUnblockClick()
    {
        FriendsController.Instance.SetBlocked(profile.id, false);
        ShowProcessing(true);
    }

    public void OnButtonProfileClick()
    {
        FriendsController.Instance.ShowProfile(profile, currentMode == PanelMode.Friend);
    }

    /// <summary>
    /// When no window is open, the first click checks the request is not full, counting any
    /// unanswered batch. It then opens the send tooltip with zero queued, or shows the no-tokens
    /// tooltip for 3 seconds. Clicks inside the window each queue one token and restart the window,
    /// limited by remaining request slots and by owned quantity. Example: with 2 of 5 received and
    /// nothing sent, clicks after the first queue at most 3 tokens, because 2+0+3&lt;5 fails.
    /// </summary>
    public void OnButtonSendGiftClick()
    {
        ServiceMessages.Token token = PlayerProfile.Instance.data.tokens.FirstOrDefault(t => t.id == giftStatus.gift_request);

        if (GiftSendingTimer > 0)
        {
            bool canSendMore = giftStatus.gift_request_received + GiftsSentCount + GiftsSendingCount < giftStatus.gift_request_total;
            bool hasSentMore = token.quantity > GiftsSentCount + GiftsSendingCount;

            if (canSendMore && hasSentMore )
            {
                GiftSendingTimer = GIFT_SEND_DELAY;
                GiftsSendingCount++;

                // The xN multiplier appears only from the second queued token, when the label also
                // switches to the multiple wording.
                LabelSentGiftValue.text = string.Format("x{0}", GiftsSendingCount);
                LabelSentGiftValue.gameObject.SetActive(GiftsSendingCount > 1);

                string sendToken = GiftsSendingCount <= 1 ? LocUtils.Localize("TID_TOKENS_SEND_ONE") : LocUtils.Localize("TID_TOKENS_SEND_MULTIPLE");
                LabelSentGift.GetComponent<UILabel>().text = sendToken;
                LabelSentGift.gameObject.SetActive(true);
                LabelGiftSending.gameObject.SetActive(false);

                // XP for each token is added locally right away, before the batch is sent.
                Gifts.AddXP(PlayerProfile.Instance.data, Lanes.Content.Parser, token.id, 1);
                StartCoroutine(GetXP());
            }
        }
        else
        {
            bool canSendMore = giftStatus.gift_request_received + GiftsSentCount < giftStatus.gift_request_total;

            if (canSendMore)
            {
                if (token != null && token.quantity > 0)
                {
                    GiftSendingTimer = GIFT_SEND_DELAY;
                    GiftsSendingCount = 0;

                    TooltipNoTokens.SetActive(false);
                    TooltipSendGift.SetActive(true);
                    PlayTweens.ResetAndPlay(TooltipSendGift);

                    LabelGiftSending.gameObject.SetActive(true);
                    LabelSentGift.gameObject.SetActive(false);
                }
                else
                {
                    TooltipNoTokens.SetActive(true); //Message when don't have tokens
                    GiftSendingTimer = 0;
                    Invoke("HideSendTooltip", GIFT_SEND_DELAY);
                }
            }
        }
    }

    /// <summary>
    /// Counts down by frame time. When the timer crosses zero, a non-empty batch is sent and the
    /// processing overlay stays up until the response arrives. A window closed with nothing queued
    /// sends nothing.
    /// </summary>
    private void UpdateSendGift()
    {
        if (GiftSendingTimer > 0)
        {
            GiftSendingTimer -= Time.deltaTime;
            if (GiftSendingTimer <= 0)
            {
                if (GiftsSendingCount > 0)
                {
                    SendTokens();
                    ShowProcessing(true);
                }

                GiftSendingTimer = 0;

                HideSendTooltip();
            }
        }
    }

    private void SendTokens()
    {
        // Both messages carry the batch size, so three queued tokens send one message each with
        // count 3.
        ClientSession.instance.Send("GiftsSend", new object[] { profile.id, giftStatus.gift_request, GiftsSendingCount });
        ClientSession.instance.Send("AddXP", new object[] { giftStatus.gift_request, GiftsSendingCount });

        // Kept until OnGiftSendResponse, so clicks before the answer still count this batch
        // against the request total.
        GiftsSentCount = GiftsSendingCount;
        GiftsSendingCount = 0;
    }

    public void OnGiftSendResponse()
    {
        ShowProcessing(false);
        SetGiftStatus(giftStatus);
        GiftsSentCount = 0;
    }
    
    private void HideSendTooltip()
    {
        // Skipped while a window is running, so the delayed call from the no-tokens case cannot
        // close an active send tooltip.
        if (GiftSendingTimer <= 0)
        {
            if (TooltipNoTokens)
            {
                TooltipNoTokens.SetActive(false);
            }
            
            if (TooltipSendGift)
            {
                TooltipSendGift.SetActive(false);
            }
        }
    }

    IEnumerator GetXP()
    {
        // Waits until the end of the frame before asking the XP controller whether new XP should
        // open its panel.
        yield return new WaitForEndOfFrame();

        if (XPController.Instance.isNewXP())
        {
            XPController.Instance.showPanel(true);
        }
    }

    public enum PanelMode
    {
        FriendRequest,
        Friend,
        Blocked,
        SearchResult
    }
}
