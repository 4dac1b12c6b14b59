/*
 * Drives one shop box button, built from the Content.Shop entry named by id, for free, premium,
 * limited-offer and guaranteed boxes. Initialize must run before Start, because Start reads the id
 * to load the entry. Start first hides every optional element, then shows the ones the item's type
 * needs. After that, ShopController calls updateCountDown, updateLimitedOffer, freeBoxReady and
 * closeLimitedOfferPopup each frame to keep the timers current, and a click broadcasts the box id
 * for the confirmation popup. Guaranteed boxes take their id, image and tier from the player
 * profile and are rebuilt whenever the profile reloads.
 */
using System;
using System.Collections;
using System.Linq;
using Lanes;
using Utils = InGame.Utils;
using Model;
using ServiceMessages;
using UnityEngine;

public class ShopButtonCtrl : MonoBehaviour
{
    public string id;
    public UISprite box_icon;
    public UILabel title;
    public UILabel short_description;
    public UILabel cost;
    public UILabel timer;
    public UISprite buttonColorBase;
    /// <summary>
    /// Cached in Start so changeFreeButtonColor can restore the normal colour after greying the
    /// button.
    /// </summary>
    private Color originalButtonColorbase;
    private ShopItemCtrl shopItemCtrl;
    private ShopItem shop_item;
    public UIAtlas atlasBW;
    private UIAtlas originalAtlas;
    public UISprite botonGradient;
    public DateTime _serverCurrentTime;
    public bool isFreeBoxReady;
    public UILabel notification;
    /// <summary>
    /// Start sets this to false, and while it is false changeFreeButtonColor returns at once.
    /// </summary>
    private bool config_changeFreeButtonColor;
    public GameObject limitedOfferSticker;
    public UILabel limited_offer_timer;
    public GameObject guaranteed_skin;
    public UI2DSprite guaranteed_avatar;
    public UILabel Free;
    public GameObject[] sparks;

    public ShopController shopController { get; private set; }

    private void OnEnable()
    {
        Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, profileLoaded);
    }

    private void OnDisable()
    {
        Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, profileLoaded);
    }

    /// <summary>
    /// ShopController calls this right after instantiating the button, before Unity runs Start,
    /// which depends on id.
    /// </summary>
    public void Initialize(string id, ShopItemCtrl shopItemCtrl, ShopController shopContoller)
    {
        this.id = id;
        this.shopItemCtrl = shopItemCtrl;
        this.shopController = shopContoller;
    }

    void Start()
    {
        config_changeFreeButtonColor = false;

        notification.gameObject.SetActive(false);
        limitedOfferSticker.SetActive(false);
        limited_offer_timer.enabled = false;

        timer.gameObject.SetActive(false);
        cost.gameObject.SetActive(false);

        // Base
        originalButtonColorbase = buttonColorBase.color;
        // The original atlas is kept so the black-and-white atlas can be swapped back.
        originalAtlas = box_icon.atlas;
        shop_item = Content.Shop[id];
        // Runs after shop_item is set, because ShowSparks does nothing while shop_item is null.
        ShowSparks();

        if (shop_item.type == ShopItem.Type.guaranteed) createButtonGuaranteedBox();
        if (shop_item.type == ShopItem.Type.free)
        {
            createButton(shop_item);
            timer.gameObject.SetActive(true);
            Free.gameObject.SetActive(false);
            // A free box starts in the waiting state; ShopController's per-frame update switches
            // it to ready once its timer runs out.
            freeBoxReady (false);
            cost.enabled = false;
        }

        if (shop_item.type == ShopItem.Type.premium)
        {
            createButton(shop_item);
            cost.gameObject.SetActive(true);
        }

        // Limited Offer
        if (shop_item.type == ShopItem.Type.temporal_offer)
        {
            createButton(shop_item);
            limitedOfferSticker.SetActive(true);
            cost.gameObject.SetActive(true);
            limited_offer_timer.enabled = true;
        }

    }

    private void createButton(ShopItem shop_item)
    {
        cost.text = shop_item.cost.ToString();
        Box _box = Content.Boxes[shop_item.box_id.ToString()];
        box_icon.spriteName = _box.image;
        title.text = Utils.LocUtils.Localize(_box.box_name);
        short_description.text = Utils.LocUtils.Localize(_box.description);
    }

    /// <summary>
    /// True shows the Free label and the notification badge and hides the countdown; false does the
    /// reverse. isFreeBoxReady keeps the last value passed in.
    /// </summary>
    public void freeBoxReady(bool _b)
    {
        timer.gameObject.SetActive(!_b);
        Free.gameObject.SetActive(_b);
        isFreeBoxReady = _b;
        notification.gameObject.SetActive(isFreeBoxReady);
        changeFreeButtonColor(_b);
    }

    private void changeFreeButtonColor(bool _b)
    {
        if (!config_changeFreeButtonColor) return;

        if (_b == false)
        {
            buttonColorBase.color = new Color(0.5f, 0.5f, 0.5f);
            box_icon.atlas = atlasBW;
            botonGradient.gameObject.SetActive(false);
        }
        else
        {
            buttonColorBase.color = originalButtonColorbase;
            box_icon.atlas = originalAtlas;
            botonGradient.gameObject.SetActive(true);
        }
    }

    public void updateCountDown(string countdown)
    {
        timer.text = countdown;
    }

    public void updateLimitedOffer(string limit)
    {
        limited_offer_timer.text = limit;
    }

    /// <summary>
    /// Hides the shared item popup; ShopController calls this when a limited offer expires.
    /// </summary>
    public void closeLimitedOfferPopup()
    {
        this.shopItemCtrl.gameObject.SetActive(false);
    }

    /// <summary>
    /// Broadcasts this box's id so the confirmation popup can open for it.
    /// </summary>
    void OnClick()
    {
        Messenger<string>.Broadcast(MessengerEventsEnum.SHOP_POPUP_BOX_CONFIRMATION, id);
    }

    /// <summary>
    /// Guaranteed Box
    /// </summary> 
    private void createButtonGuaranteedBox()
    {
        shop_item = Content.Shop[id];
        if (shop_item.type != ShopItem.Type.guaranteed) return;

        int _id = PlayerProfile.Instance.data.guaranteed_box.id;
        int _image = PlayerProfile.Instance.data.guaranteed_box.image;
        // The tier indexes the box's tiers list to get the price, so it must lie within that list.
        int _tier = PlayerProfile.Instance.data.guaranteed_box.tier;

        string _string = _id.ToString();

        // An id missing from content only logs a warning and leaves the button as it was.
        if (Content.GuaranteedBoxes.ContainsKey(_string))
        {
            GuaranteedBox _box = Content.GuaranteedBoxes[_string];
            title.text = Utils.LocUtils.Localize(Content.GuaranteedBoxes[_id.ToString()].box_name);
            timer.gameObject.SetActive(true);
            cost.text = _box.tiers[_tier].cost.ToString();
            cost.gameObject.SetActive(true);

            // The guaranteed skin with the token avatar replaces the regular box icon.
            box_icon.gameObject.SetActive(false);
            guaranteed_skin.SetActive(true);
            guaranteed_avatar.sprite2D = getGuaranteedAvatar(_id, _image);
        }

        else
        {
            Debug.LogWarning("Guaranteed box " + _string + " not found");
        }
    }

    /// <summary>
    /// Loads every sprite under the token's avatar path and returns the one with the _avatar_card
    /// suffix, or null if none matches.
    /// </summary>
    public Sprite getGuaranteedAvatar(int id, int image)
    {
        string token_name = Content.GuaranteedBoxes[id.ToString()].token;
        Sprite[] _avatars = Resources.LoadAll<Sprite>("Avatars/avatar/" + token_name + "_avatar");
        return _avatars.FirstOrDefault(o => o.name == token_name + "_avatar_card");
    }

    /// <summary>
    /// PROFILE_LOADED listener, subscribed only while the button is enabled. Only guaranteed items
    /// react: they rebuild from the new profile data and show the price and timer again.
    /// </summary>
    private void profileLoaded()
    {
        if (shop_item.type != ShopItem.Type.guaranteed) return;
        if (isActiveAndEnabled) StartCoroutine(delayNewGuaranteedBox(0f));
    }

    private IEnumerator delayNewGuaranteedBox(float d)
    {
        yield return new WaitForSeconds(d);

        createButtonGuaranteedBox();
        processGuaranteedBoxBought(false);
    }

    /// <summary>
    /// False shows the limited-offer label, the timer and the cost; true hides all three.
    /// </summary>
    public void processGuaranteedBoxBought(bool _b)
    {
        guaranteed_skin.GetChildByName("Label_LimitedOffer").gameObject.SetActive(!_b);
        timer.gameObject.SetActive(!_b);
        cost.gameObject.SetActive(!_b);
    }

    /// <summary>
    /// sparks needs at least two entries. The item's sparks value picks which entry shows, any
    /// other value hides both, and show set to false hides both.
    /// </summary>
    private void ShowSparks(bool show = true)
    {
        if (shop_item != null)
        {
            sparks[0].SetActive(shop_item.sparks == "sparks_1" ? show : false);
            sparks[1].SetActive(shop_item.sparks == "sparks_2" ? show : false);
        }
    }
}
