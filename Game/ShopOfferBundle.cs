/*
 * Shows one shop offer card. Init stores the offer and its end date, then fills the image, texts
 * and price from the offer and from Content.Parser.shopOffers by product id. Update counts down to
 * the end date in server time and hides the timer once the date passes. Clicking the card hands
 * the offer to the confirmation popup.
 */
using UnityEngine;
using GameObject = UnityEngine.GameObject;
using System.Collections;
using System;
using System.Collections.Generic;
using Common;
using InGame.Utils;
using Lanes;

public class ShopOfferBundle: MonoBehaviour
{
    public UILabel bundle_title;
    public UILabel cost_money;
    public UILabel cost_gems;
    public UILabel limited_offer_sticker;

    public UILabel hero_name;
    public UILabel content_type;

    public GameObject purple_base;
    public GameObject next_offer_base;
    public UITexture custom_base;

    public GameObject rewards_image;
    public UI2DSprite hero;

    public UILabel limited_offer_timer;
    public UILabel next_offer_timer;

    private ShopOffer offer;
    /// <summary>
    /// Copied from the offer's end date; while it is null, Update leaves the timer label untouched.
    /// </summary>
    private DateTime? finished;

    private ShopOfferConfirmation popup;

    public void Init(ShopOffer offer, ShopOfferConfirmation popup)
    {
        this.popup = popup;

        this.offer = offer;

        finished = offer.end_date;

        SetImage();
        SetTexts();
        SetPrice();
    }

    private void Update()
    {
        if (finished.HasValue)
        {
            DateTime timeNow = CurrentServerTime.Instance.now();

            if (finished.HasValue && finished.Value > timeNow)
            {
                TimeSpan timeSpan = finished.Value - timeNow;
                // The remaining span is formatted every frame, so the label ticks down while the
                // card is shown.
                string result = DateTimeTools.countDownDHMS(timeSpan);
				limited_offer_timer.text = result;
            }
            else
            {
				limited_offer_timer.gameObject.SetActive(false);
            }
        }
    }

    private void SetImage()
    {
        if(!string.IsNullOrEmpty(offer.image_url))
        {
            custom_base.gameObject.SetActive(true);
            purple_base.SetActive(false);

            rewards_image.SetActive(false);

            // A coroutine can only start on an active object, so an inactive card shows the custom
            // base without loading the texture.
            if (isActiveAndEnabled)
            {
                StartCoroutine(LoadTextureFromURL(custom_base, offer.image_url));
            }
        }
        else
        {
            custom_base.gameObject.SetActive(false);
            purple_base.SetActive(true);

            rewards_image.SetActive(true);

            // Without a custom image, the hero avatar is shown only when the offer names a hero.
            if (!string.IsNullOrEmpty(offer.hero))
            {
                hero.sprite2D = offer.hero.GetUnitAvatar(Lanes.Avatar.Hud);
                hero.gameObject.SetActive(true);
            }
            else
            {
                hero.gameObject.SetActive(false);
            }
        }
    }

    private void SetTexts()
    {
        bundle_title.text = offer.title;

        hero_name.gameObject.SetActive(!string.IsNullOrEmpty(offer.hero));
        content_type.gameObject.SetActive(!string.IsNullOrEmpty(offer.hero));
        if (!string.IsNullOrEmpty(offer.hero))
        {
            hero_name.text = LocUtils.Localize(Content.UnitsData[offer.hero].name);
            var unit = Model.Unit.FindUnit(offer.hero, PlayerProfile.Instance.data, false);
            // Shows the tokens label when the player's unit has a level other than 0, otherwise
            // the unlock title.
            content_type.text = unit.level != 0 ? LocUtils.Localize("TID_TOKENS") : LocUtils.Localize("TID_UNLOCK_ALTAR_TITLE");
        }
        
    }


    private void SetPrice()
    {
        // The gem price is used only when there is no store SKU and the gem price is above zero.
        // With an SKU, the localized price and currency code come from IAPManager, or an empty
        // string when no metadata is available.
        if(string.IsNullOrEmpty(Content.Parser.shopOffers[offer.product_id].price_sku) && Content.Parser.shopOffers[offer.product_id].price_gems > 0)
        {
            cost_gems.text = Content.Parser.shopOffers[offer.product_id].price_gems.ToString();
            cost_gems.gameObject.SetActive(true);
            cost_money.gameObject.SetActive(false);
        }
        else if (!string.IsNullOrEmpty(Content.Parser.shopOffers[offer.product_id].price_sku))
        {
            var sku = Content.Parser.shopOffers[offer.product_id].price_sku;
            var metadata =  IAPManager.instance.GetProductMetadata(sku);
            cost_money.text = metadata == null ? string.Empty : metadata.localizedPriceString + " " + metadata.isoCurrencyCode;
        }

        if(!string.IsNullOrEmpty(Content.Parser.shopOffers[offer.product_id].offer_text))
        {
            limited_offer_sticker.gameObject.SetActive(true);
            
            // offer_text is split into named parameters: text gives the localization key and
            // text_params its arguments, both empty when absent.
            var parameters = Common.Parameter.Split(Content.Parser.shopOffers[offer.product_id].offer_text);

            string text = Common.Parameter.ParseString(parameters, "text", string.Empty);
            string text_param = Common.Parameter.ParseString(parameters, "text_params", string.Empty);

            limited_offer_sticker.text = LocUtils.Localize(text, text_param);
        }
        else
        {
            limited_offer_sticker.gameObject.SetActive(false);
        }
    }

    private IEnumerator LoadTextureFromURL(UITexture image, string url)
    {
        WWW www = new WWW(url);

        // Yielding the WWW waits until the download finishes, so the texture is assigned only
        // afterwards.
        yield return www;
        image.mainTexture = www.texture;
    }

    private bool CustomImage()
    {
        return offer.image_url.StartsWith("http://");
    }
    
    private void OnClick()
    {
        // NGUI sends OnClick to the clicked object; here it opens the confirmation popup for this
        // offer.
        popup.Init(offer);
    }
}
