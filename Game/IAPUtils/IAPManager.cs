/*
 * Runs in-app purchases. After content has downloaded, it registers each configured SKU with Unity
 * Purchasing. It starts purchases from shop clicks and keeps the purchase in progress in instance
 * fields (clicked id, SKU, bundle, receipt, transaction id, price, currency) that the later
 * callbacks share. ProcessPurchase leaves each transaction pending and sends its receipt to the
 * server. The server's ShopValidateReceipt reply confirms the transaction with the store, and
 * CompletePurchase then either waits for a refreshed profile or grants the bundle locally, and
 * reports analytics. Popup and delivery-panel state is sent out through Messenger broadcasts, and
 * a session restart resends any receipt that has not yet been cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ServiceMessages;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using Lanes;
using IAPUtils;

using Newtonsoft.Json;
using Model;
using ShopOffers = Model.ShopOffers;
using Unit = Model.Unit;
using InGame.Utils;

#region Utils Class

namespace IAPUtils
{
    /// <summary>
    /// Shape of the order details nested in a Google Play receipt; Json.NET fills these fields by
    /// matching them to the JSON keys.
    /// </summary>
    public class AndroidOrder
    {
        public string orderId;
        public string packageName;
        public string productId;
        public string developerPayload;
        public long purchaseTime;
        public int purchaseState;
        public string purchaseToken;
    }

    /// <summary>
    /// Payload of an Android receipt: the order object under "json" plus the store signature.
    /// </summary>
    public class AndroidReceiptPayload
    {
        public AndroidOrder json;
        public string signature;
    }
    /// <summary>
    /// Top-level receipt shape; trackShopBuy turns its nested JSON strings into plain objects
    /// before deserializing into this type.
    /// </summary>
    public class AndroidStoreReceipt
    {
        public string Store;
        public string TransactionId;
        public AndroidReceiptPayload Payload;
    }
}
#endregion

/// <summary>
/// Single store listener; Unity Purchasing calls OnInitialized, ProcessPurchase and
/// OnPurchaseFailed on it.
/// </summary>
public class IAPManager : MonoBehaviour, IStoreListener
{
    private const bool debugMode = false;

    private IStoreController                    controller; 
    private IExtensionProvider                  extensionProvider;
    /// <summary>
    /// True only after OnInitialized has stored both the controller and the extension provider.
    /// </summary>
    public  bool                                IsInitialized { get { return (controller != null && extensionProvider != null) ; } }
    /// <summary>
    /// Throws a NullReferenceException if read before initialization, because controller stays null
    /// until OnInitialized.
    /// </summary>
    public  ProductCollection                   productCollection { get { return controller.products; } }
    /// <summary>
    /// Receipt waiting for server validation; while it is non-empty, a session restart sends the
    /// validation again.
    /// </summary>
    private string                              receipt = String.Empty;
    private string                              transactionID = String.Empty;

    public static IAPManager                    instance { get; private set; }
    private bool                                purchaseRestored;
    /// <summary>
    /// Localized price and ISO currency code taken in ProcessPurchase; both go to the server with
    /// the receipt and are used in revenue tracking.
    /// </summary>
    private float                               amount;
    private string                              currency;

    /// <summary>
    /// Store SKU being bought. For an offer it is resolved through the offer's product; otherwise
    /// it equals the clicked id.
    /// </summary>
    private string current_sku = String.Empty;
    /// <summary>
    /// Bundle id that the purchase grants, used when delivering rewards and in tracking.
    /// </summary>
    private string current_bundle = String.Empty;
    /// <summary>
    /// Id as clicked in the shop, which may be an "offer_" id rather than a store SKU; popups and
    /// offer bookkeeping use this id.
    /// </summary>
    private string productID = String.Empty;

    /// <summary>
    /// True while a SKU is stored. OnPurchaseClicked or ProcessPurchase sets it, and
    /// CompletePurchase or OnPurchaseFailed clears it.
    /// </summary>
    public static bool PurchaseInProgress
    {
        get
        {
            return (instance!=null && !String.IsNullOrEmpty(instance.current_sku));
        }
    }


    void Awake()
    {

        // The first instance survives scene loads; any later copy destroys its own game object.
        if (instance != null) {
            Destroy(gameObject);
            return;
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    /// <summary>
    /// Coroutine that waits one frame at a time until all content is downloaded, because product
    /// registration reads the SKU list from the downloaded content.
    /// </summary>
    IEnumerator Start()
    {
        while (!Downloader.AllDownloaded)
        {
            yield return null;
        }

        InitializePurchases();

		// A reconnect can then retry a receipt that was captured but never cleared.
		ClientSession.instance.OnSessionRestart += OnSessionRestart;
		Messenger.AddListener (MessengerEventsEnum.SESSION_REFRESH, OnSessionRefresh);
    }

	/// <summary>
	/// A refresh attaches the restart handler again and immediately retries any pending receipt
	/// validation.
	/// </summary>
	void OnSessionRefresh()
	{
		ClientSession.instance.OnSessionRestart += OnSessionRestart;
		OnSessionRestart ();
	}

    void OnSessionRestart()
    {
        // Resends only when the session is connected and a receipt is still held; CompletePurchase
        // and OnPurchaseFailed clear it.
        if (ClientSession.IsConnected && !String.IsNullOrEmpty(receipt))
        {
            Debug.Log("IAP: OnSessionRestart validating receipt");
            ValidateReceipt();
        }
    }


    /// <summary>
    /// Registers the products; the result arrives later in OnInitialized or OnInitializeFailed.
    /// </summary>
    private void InitializePurchases()
    {
        if (IsInitialized)
            return;

        var builder = ConfigurationBuilder.Instance(
                    StandardPurchasingModule.Instance());

        // Each SKU entry maps one product id to its Google Play and App Store ids, so the same id
        // buys the product on either store.
        foreach(var item in Lanes.Content.SKUs)
        {
            // add realmoney IAPs
            builder.AddProduct(item.Key, ProductType.Consumable, new IDs() {
                {item.Value.google_sku_id, GooglePlay.Name},
                {item.Value.ios_sku_id, AppleAppStore.Name}
            });            
        }

        UnityPurchasing.Initialize(this, builder);
    }


    /// <summary>
    /// Returns null before initialization instead of throwing; otherwise returns WithID's result,
    /// which is also null for an unknown id.
    /// </summary>
    Product GetProductWithSku(string sku)
    {
        if (controller==null || controller.products==null)
            return null;

        var p = controller.products.WithID(sku);
        return (p);
    }

    /// <summary>
    /// Gives the localized title, description and price of a SKU, or null when the store is not
    /// ready or the SKU is unknown.
    /// </summary>
    public ProductMetadata GetProductMetadata(string sku)
    {
        Product product = GetProductWithSku(sku);
        return (product != null ? product.metadata : null);
    }


    /// <summary>
    /// Called once the products are fetched; from this point IsInitialized is true and purchases
    /// can start.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("IAP: OnInitialized");
        this.controller = controller;
        this.extensionProvider = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("ERROR: IAP: OnInitializeFailed");
    }


    /// <summary>
    /// Logs the title, description and price of every product; it reads controller directly, so it
    /// needs initialization.
    /// </summary>
    private void BrowseProductMetadata()
    {
        Debug.Log ("IAP: BrowseProductMetadata");
        foreach (var item in controller.products.all)
        {
            Debug.Log(item.metadata.localizedTitle);
            Debug.Log(item.metadata.localizedDescription);
            Debug.Log(item.metadata.localizedPriceString);
        }
    }

    /// <summary>
    /// Works only on iOS, once per app run and never during the tutorial; restored transactions
    /// come back through ProcessPurchase like new purchases.
    /// </summary>
    public void RestorePurchases()
    {
        if (controller == null)
        {
            Debug.LogError("IAPManager.RestorePurchases : not initialized");
            return;
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // prevent multiple restore calls and tutorial execution
            if (purchaseRestored || Tutorial.Running)
                return;


            Debug.Log("RestorePurchases started...");
            // Set before the request so that a second call cannot start another restore.
            purchaseRestored = true;

            var appleUnityDebugger = extensionProvider.GetExtension<IAppleExtensions>();

            // The callback only reports whether the restore request finished; the products
            // themselves arrive through ProcessPurchase.
            appleUnityDebugger.RestoreTransactions((result) => {
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
            
        }
        
        else
        {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
        
    }


    /// <summary>
    /// Does nothing unless the IAP_GOOGLE_ON global is 1. An "offer_" id is mapped to its offer's
    /// product id and then to that product's SKU; an empty SKU stops the call before any popup is
    /// shown.
    /// </summary>
    public void OnPurchaseClicked(string productID, string bundle_items="")
    {
        if (Content.Globals.GetInt("IAP_GOOGLE_ON") != 1) return;
        this.productID = productID;
        current_sku = productID.StartsWith("offer_") ? ShopOffers.GetSku(Content.Parser, ShopOffers.GetProductID(PlayerProfile.Instance.data, productID)) : productID;
        if (String.IsNullOrEmpty(current_sku))
            return;

        current_bundle = bundle_items;
        // With no explicit bundle, an offer uses its shop offer's bundle id and a plain SKU uses
        // the items field of its SKU entry.
        if (String.IsNullOrEmpty(current_bundle))
            current_bundle = productID.StartsWith("offer_") ? Content.Parser.shopOffers[ShopOffers.GetProductID(PlayerProfile.Instance.data, productID)].bundle.id : Content.Parser.skus[current_sku].items;

        Messenger<IAPpopups.states, string, string>.Broadcast(MessengerEventsEnum.SHOW_IAP_POPUP, IAPpopups.states.WAITING, productID, "");
        Messenger<ShopDelivery.ShopState>.Broadcast(MessengerEventsEnum.SHOW_SHOP_DELIVERY, ShopDelivery.ShopState.WAITING);
        Debug.Log("IAP Purchase waiting: " + productID);

        // The offer is marked bought both locally and on the server before the store flow starts;
        // OnPurchaseFailed reverts both marks.
        if (productID.StartsWith("offer_"))
        {
            Debug.Log("IAP Purchase OfferBought set TRUE for " + productID);
            ShopOffers.OfferBought(PlayerProfile.Instance.data, productID, true);
            ClientSession.instance.Send("OfferBought", productID, true);
        }

        // Needs initialization, since controller is null until OnInitialized; the outcome arrives
        // later in ProcessPurchase or OnPurchaseFailed.
        controller.InitiatePurchase(current_sku);   

        trackShopClick(current_sku);
    }
        
    /// <summary>
    /// A user cancellation only hides the popup; any other reason shows the failure state along
    /// with the reason text.
    /// </summary>
    public void OnPurchaseFailed(Product i, PurchaseFailureReason reason)
    {
        if (reason != PurchaseFailureReason.UserCancelled)
        {
            Messenger<IAPpopups.states, string, string>.Broadcast(MessengerEventsEnum.SHOW_IAP_POPUP, IAPpopups.states.FAIL, productID, reason.ToString());
            Messenger<ShopDelivery.ShopState>.Broadcast(MessengerEventsEnum.SHOW_SHOP_DELIVERY, ShopDelivery.ShopState.FAIL);
            Debug.Log("ERROR: IAP Purchase Failed: " + reason);
        }
        else
            Messenger.Broadcast(MessengerEventsEnum.HIDE_IAP_POPUP);

        Debug.Log("Product purchased failed is: " + productID);

        if (productID.StartsWith("offer_"))
        {
            Debug.Log("IAP Purchase OfferBought set FALSE for " + productID);
            ShopOffers.OfferBought(PlayerProfile.Instance.data, productID, false);
            ClientSession.instance.Send("OfferBought", productID, false);
        }

        { 
            //Reset private store variables 
            receipt = String.Empty;
            // Clearing the receipt stops session-restart retries, and clearing current_sku ends
            // PurchaseInProgress.
            current_sku = String.Empty;
            transactionID = String.Empty;
            current_bundle = String.Empty;
            productID = String.Empty;
        }
    }

    /// <summary>
    /// Store callback for every purchase, restored ones included. It stores the receipt,
    /// transaction id, price and currency for validation and tracking, and overwrites current_sku
    /// with the id that was bought.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        string sku = args.purchasedProduct.definition.id;
        Debug.Log("IAP: PurchaseProcessingResult: " + sku);

        if (args.purchasedProduct.hasReceipt)
        {
            {
                this.receipt = args.purchasedProduct.receipt;
                this.transactionID = args.purchasedProduct.transactionID;
                this.amount     = (float) args.purchasedProduct.metadata.localizedPrice;
                this.currency   = args.purchasedProduct.metadata.isoCurrencyCode;
                this.current_sku= sku;
                Debug.Log("IAP: id: " + sku);
                Debug.Log("IAP: receipt: " + receipt);
                Debug.Log("IAP: transactionID: " + transactionID);

                ValidateReceipt();
            }
        }
        else
        {
            Debug.Log("Receipt not found");
        }
        // Pending keeps the transaction open with the store until OnValidateReceipt calls
        // ConfirmPendingPurchase, so the store can deliver an unconfirmed purchase again on a
        // later run.
        return PurchaseProcessingResult.Pending;
    }

    /// <summary>
    /// Sends the clicked id, receipt, price as text and currency to the server, then listens for
    /// the reply on the session's message event.
    /// </summary>
    private void ValidateReceipt()
    {
        Message message = Message.Create("ShopValidateReceipt",
                productID, receipt, amount.ToString(), currency);

        ClientSession.instance.Send(message);
        ClientSession.instance.OnMessage += OnValidateReceipt;
    }

    void OnValidateReceipt(Message m)
    {
        // Every session message reaches this handler; it acts only on ShopValidateReceipt replies
        // and unsubscribes after handling one.
        if (m.Type == "ShopValidateReceipt")
        {
            Debug.Log("IAP: OnValidateReceipt: " + m.GetBoolean(0) + " current_sku: " + current_sku);


            bool isValid = m.GetBoolean(0);

            // Looks up current_sku, so the transaction confirmed is the one that ProcessPurchase
            // stored last.
            Product p = productCollection.WithID(current_sku);

            // Confirmed whether the server accepted the receipt or not, so the store stops
            // redelivering it in either case.
            controller.ConfirmPendingPurchase(p);

            CompletePurchase(isValid,false);

            ClientSession.instance.OnMessage -= OnValidateReceipt;

        }
    }

    /// <summary>
    /// A valid purchase is delivered in one of two ways, chosen by the USE_SHOP_DELIVERY_PANEL
    /// global (default 1). With the panel, the server grants the items and a fresh profile is
    /// requested. Otherwise the bundle is applied to the local profile and the success popup is
    /// shown.
    /// </summary>
    void CompletePurchase(bool valid, bool bForceAddGems)
    {
        if (valid)
        {
            ShopBundle shopBundle = null;

            if (Content.Globals.GetInt("USE_SHOP_DELIVERY_PANEL", 1) == 1)
            {
                Debug.Log("IAP: CompletePurchase and Request profile");
                ClientSession.instance.Send("ProfileRequest");
                AddTotalPurchases();
                shopBundle = TrackingBundle();
            }
            else
            {
                AddItemsToProfile();

                Messenger<IAPpopups.states, string, string>.Broadcast(MessengerEventsEnum.SHOW_IAP_POPUP, IAPpopups.states.SUCCESS, productID, "");
            }
           
            // Reward tracking needs the bundle to exist in the content; a missing id is only
            // logged.
            if(Content.Bundles.ContainsKey(current_bundle))
                TrackingClient.trackReward (Content.Bundles[current_bundle], "purchase",current_bundle);
            else
                Debug.Log("current bundle not exist: " + current_bundle);

            // Must run before the fields below are cleared, because tracking reads current_sku,
            // receipt and transactionID.
            trackShopBuy(current_sku, current_bundle, shopBundle);
        }
        else
        {
            Messenger<IAPpopups.states, string, string>.Broadcast(MessengerEventsEnum.SHOW_IAP_POPUP, IAPpopups.states.FAIL, productID, "Receipt validation failed");
            Messenger<ShopDelivery.ShopState>.Broadcast(MessengerEventsEnum.SHOW_SHOP_DELIVERY, ShopDelivery.ShopState.FAIL);
        }

        // Clearing the receipt and SKU ends the purchase and stops session-restart retries.
        receipt         = String.Empty;
        current_sku     = String.Empty;
        transactionID   = String.Empty;
    }

    /// <summary>
    /// Local delivery path: grants the bundle, starts a gem subscription when the SKU is a
    /// subscription, applies any hero unlock from a shop bundle, adds to the spend total, and marks
    /// the player as a spender with the current server time.
    /// </summary>
    void AddItemsToProfile()
    {
        PlayerProfile p = PlayerProfile.Instance;

        // add bundle to profile
        Profile.Reward(Content.Bundles[current_bundle], p.data, Content.Parser);

        // send broadcast to update views
        Messenger.Broadcast(MessengerEventsEnum.GEMS_PURCHASED);

        // suscription gems
        if(GemsSubscribe.isSubscriptionProductID(current_sku, Content.Parser))
        {
            GemsSubscribe.Subscribe(p.data, Content.Parser, current_sku);
        }

        AddBundleUnlockedUnits ();
        AddTotalPurchases ();
        p.data.has_purchased = true;
        p.data.last_purchase = CurrentServerTime.Instance.now();


    }

    void ForceAddItemsToProfile()
    {
    }

    /// <summary>
    /// Adds each localized price to a running sum in PlayerPrefs under total_purchases, starting
    /// from 0; for example, a stored 4.99 plus a 9.99 purchase saves 14.98. Looking up current_sku
    /// in the product collection requires initialization.
    /// </summary>
    void AddTotalPurchases()
    {
        // update player profile and save
        float total_purchases = PlayerPrefs.HasKey("total_purchases") ? PlayerPrefs.GetFloat("total_purchases") : 0;
        total_purchases += (float)productCollection.WithID(current_sku).metadata.localizedPrice;

        // save on prerences
        PlayerPrefs.SetFloat("total_purchases", total_purchases);
    }


    /// <summary>
    /// Tracking for the delivery-panel path. If the SKU is a shop bundle, it reports a hero unlock
    /// when the hero is still locked, or the token grant otherwise. It returns the bundle, or null
    /// when the SKU is not a bundle, for trackShopBuy.
    /// </summary>
    ShopBundle TrackingBundle()
    {
        PlayerProfileData profile = PlayerProfile.Instance.data;

        ShopBundle shopBundle = null;
        bool ok = Model.Shop.IsBundlePurchase(profile, current_sku, out shopBundle);
        if(ok)
        {
            string hero = shopBundle.unlock_hero;
            if(Unit.IsUnitLocked(hero, PlayerProfile.Instance.data))
            {
                TrackingClient.trackUnlockUnit(hero, shopBundle.bundle_id);
                TrackingClient.trackEvent("heroUnlock", Tracking.Params("characterID", hero, "unlockCounter", profile.gacha_unlocker_throws), true); 
            }
            else
            {
                TrackingClient.trackGetCurrency("token_"+shopBundle.unlock_hero, shopBundle.tokens, "purchase", current_bundle);
            }
        }

        return shopBundle;
    }


    /// <summary>
    /// If the SKU is a shop bundle, applies its hero unlock, marks the bundle unavailable and asks
    /// shop views to refresh.
    /// </summary>
    void AddBundleUnlockedUnits()
    {
        PlayerProfileData profile = PlayerProfile.Instance.data;

        ShopBundle shopBundle = null;
        bool ok = Model.Shop.IsBundlePurchase(profile, current_sku, out shopBundle);
        if(ok)
        {
            string hero = shopBundle.unlock_hero;

            if (!String.IsNullOrEmpty(hero))
            {
                Model.Shop.ApplyBundleHeroUnlock(profile, shopBundle, Content.Parser);

                // tracking
                if(shopBundle.tokens == 0)
                {
                    // A bundle with zero tokens is tracked as a hero unlock; with tokens, it is
                    // tracked as tokens gained for that hero.
                    TrackingClient.trackUnlockUnit(hero, shopBundle.bundle_id);
                    TrackingClient.trackEvent("heroUnlock", Tracking.Params("characterID", hero, "unlockCounter", profile.gacha_unlocker_throws, "activityBonus", Model.Gacha.GetActivityBonus(profile, Lanes.Content.Parser, CurrentServerTime.Instance.now())), true); 
                }
                else
                {
                    TrackingClient.trackGetCurrency("token_"+shopBundle.unlock_hero, shopBundle.tokens, "purchase", current_bundle);
                }
            }
            // Marks the bundle as no longer offered, whether or not it carries a hero.
            shopBundle.is_available = false;




            Messenger.Broadcast(MessengerEventsEnum.SHOP_BUNDLE_REFRESH);
        }
    }

	//--------------------------------------------------
	//  analytics

	public void trackShopEnter(string screen="") 
	{	
		// Sends shop_enter with the player's level, gem count, spender flag and the given screen
		// name.
		PlayerProfile user = PlayerProfile.Instance;
		TrackingClient.trackCustomEvent ("shop_enter", 
			Tracking.Parameters (
				"user_level", Profile.GetLevel(user.data, Content.Parser).ToString(),
				"currency_gems", user.data.gems.ToString(),
				"is_spender", user.data.has_purchased ? bool.TrueString : bool.FalseString ,
				"sreen", screen
				), null);
	}

	/// <summary>
	/// An empty packId sends nothing; otherwise the SKU must exist in the content, because its tier
	/// is read by key.
	/// </summary>
	public void trackShopClick(string packId) 
	{			
		if (string.IsNullOrEmpty (packId))
			return;
		PlayerProfile user = PlayerProfile.Instance;
		int tier = Content.Parser.skus[packId].tier;

		TrackingClient.trackCustomEvent ("shop_click", 
			Tracking.Parameters (
				"pack_id",packId,
				"user_level", Profile.GetLevel(user.data, Content.Parser).ToString(),
				"is_spender", user.data.has_purchased ? bool.TrueString : bool.FalseString ,
				"tier_id", tier.ToString()
			), null);

	}
	/// <summary>
	/// Purchase analytics: reward and revenue events, an extra shop_offer event for offers, store
	/// receipt details for the transaction, and a Facebook purchase event. bundleId must be a key
	/// of Content.Bundles, and packId a key of the SKU table.
	/// </summary>
	public void trackShopBuy(string packId, string bundleId, ShopBundle shopBundle) 
	{		
		if (string.IsNullOrEmpty (packId))
			return;


		Bundle bundle = Content.Bundles [bundleId];

		TrackingClient. trackReward (bundle, "purchase", bundleId);

		PlayerProfile user = PlayerProfile.Instance;
		int tier = Content.Parser.skus[packId].tier;

		//try to extract bundle id. but if iap is a suscription make sure it's the right bundle id
		var bundleIdFromIAPid = bundleId;
		// A subscription with no bundle id is reported with the bundle id "subscription".
		if(string.IsNullOrEmpty(bundleIdFromIAPid) && Content.Parser.skus[packId].sku_type == SKU.Type.subscription) bundleIdFromIAPid = "subscription";

		Dictionary<string,string> parameters = Tracking.Parameters (
			"pack_id",packId,
			"bundle_id",bundleIdFromIAPid,
			"user_level", Profile.GetLevel(user.data, Content.Parser).ToString(),
			"is_spender",   user.data.has_purchased ? bool.TrueString : bool.FalseString ,
			"tier_id",tier.ToString(),
			"txn_id", transactionID
			);
        // The hero fields are added only when the shop bundle unlocks a hero.
        if (shopBundle != null && !String.IsNullOrEmpty(shopBundle.unlock_hero))
        {
            parameters.Add("character_id", shopBundle.unlock_hero);
            parameters.Add("character_owned", Model.Unit.IsUnitUnlocked(shopBundle.unlock_hero, user.data) ? bool.TrueString : bool.FalseString);
        }
		// Delta Revenue and Custom shop_buy event
		TrackingClient.trackRevenueEvent(this.amount, this.currency, 
            parameters);

        if (productID.StartsWith("offer_"))
        {
            var offerParams = Tracking.Parameters("offer_id", productID, "product_id", ShopOffers.GetProductID(user.data, productID),
                "user_level", Profile.GetLevel(user.data, Content.Parser).ToString(),
                "is_spender", user.data.has_purchased ? bool.TrueString : bool.FalseString,
                "tier_id", tier.ToString(),
                "txn_id", transactionID);
            var offerAFHRParams = Tracking.Parameters("offer_id", productID, "product_id", ShopOffers.GetProductID(user.data, productID),
                "user_level", Profile.GetLevel(user.data, Content.Parser).ToString(),
                "is_spender", user.data.has_purchased ? bool.TrueString : bool.FalseString,
                "tier_id", tier.ToString(),
                "txn_id", transactionID);

            TrackingClient.trackCustomEvent("shop_offer", offerParams, offerAFHRParams);           
        }

        // bundleID is filled with the clicked id, so an offer reports its offer id here.
        Dictionary<string, object> extraParams = Tracking.Params("transactionName", packId, "bundleID", productID, "tierID", tier);

        string recDecode;
        AndroidStoreReceipt recDeserialize;
        if (Application.platform == RuntimePlatform.Android)
        {
            try
            {
                // The Android payload holds JSON as escaped strings. Removing the backslashes and
                // the quotes around braces turns it into one nested object that Json.NET can fill;
                // for example, "Payload":"{\"json\":\"{...}\"}" becomes "Payload":{"json":{...}}.
                recDecode = receipt.Replace("\\", string.Empty).Replace("\"{", "{").Replace("}\"", "}");
                recDeserialize = JsonConvert.DeserializeObject<AndroidStoreReceipt>(recDecode);

                extraParams.Add("transactionServer", "GOOGLE");
                extraParams.Add("transactionReceipt", Tracking.Params(
                    "orderID", transactionID,
                     "packageName", "com.dorrinia.lanes",
                    "productID", packId,
                    "purchaseTime", recDeserialize.Payload.json.purchaseTime,
                    "purchaseState", recDeserialize.Payload.json.purchaseState,
                    "developerPayload", recDeserialize.Payload.json.developerPayload,
                    "purchaseToken", recDeserialize.Payload.json.purchaseToken
                    ));
                extraParams.Add("transactionReceiptSignature", (recDeserialize.Payload.signature));
            }
            catch(Exception)
            {
                // A parse failure is only logged; the tracking calls below still run, with
                // whatever fields were added before the error.
                Debug.LogWarning("IAPManager.trackShopBuy : Error parsing Android receipt: " + receipt);
            }
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // On iOS, the raw receipt string is sent unchanged.
            extraParams.Add("transactionServer", "APPLE");
            extraParams.Add("transactionID", transactionID);
            extraParams.Add("transactionReceipt", receipt);
        }

        // DeltaDNA event with rewards so we can track real income
        DeltaDNA.Product realProduct  = Tracking.ProductFromBundle(bundle);
        // The price is converted to minor units by multiplying by 100 and flooring; for example,
        // 2.50 becomes 250.
        DeltaDNA.Product realCurrency = Tracking.ProductFromRealCurrency(currency, Mathf.FloorToInt(amount * 100.0f));
        
        ShopBundle sb;
		// For bundle SKUs, if the hero is already owned, the bundle's tokens are added to the
		// tracked product; otherwise the hero id is recorded in extraParams.
		if(Shop.IsBundlePurchase(user.data,current_sku,out sb))
		{
            if(Unit.IsUnitUnlocked(sb.unlock_hero, user.data))
            {
                Tracking.ProductAddTokens(realProduct, sb.unlock_hero, sb.tokens);
            }
            else if(!String.IsNullOrEmpty(sb.unlock_hero))
            {
                extraParams.Add("heroID", sb.unlock_hero);
            }
		}
        
        TrackingClient.trackTransaction(current_sku, "purchase", "PURCHASE", realProduct, realCurrency, null);

		// Also reports the amount and currency to Facebook through SocialManager.
		SocialManager.Instance.FacebookTrackPurchase (amount, currency);
	}
}
