/*
 * Drives the purchase popup for one gacha shop box (premium, free or guaranteed), with a pooled 3D
 * preview, countdowns and buy or free buttons. init must run first; until then Update does nothing
 * because shop_item is null. A buy checks gems, captures tracking values, sends the purchase and
 * applies it locally, collects the shown 3D box and then prepares the next one in a coroutine.
 * Guaranteed boxes also wait on the PROFILE_LOADED message, which profileLoaded turns into cleared
 * flags that the waiting coroutines poll. Listeners are added in OnEnable and removed in
 * OnDisable, which also destroys the whole 3D pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;
using InGame.Utils;

public class ShopBoxConfirmation : MonoBehaviour {

    public GameObject UI_box3D_prefab;
    public BoxContentDescription box_content; // info
    public GameObject container_box_3d;
    public GachaNotificationReceptor receptorBoxes;

    public UILabel timer;
    public UILabel box_title;

    public UIButton button_buy;
    public UILabel cost_buy;

    public UIButton button_free;
    public UILabel button_free_timer;

    /// <summary>
    /// Null until init runs; Update uses that as its guard.
    /// </summary>
    private Lanes.ShopItem shop_item;
    /// <summary>
    /// 3D preview objects, each named after the box image key it shows, so PrepareBox3D can find
    /// one to reuse by name and readiness.
    /// </summary>
    private List<GameObject> boxesPool = new List<GameObject>();
    /// <summary>
    /// Index in boxesPool of the preview now on screen; CollectBox and the guaranteed readiness
    /// checks read it.
    /// </summary>
    private int currentBoxObject = 0;
    /// <summary>
    /// Set when a guaranteed countdown reaches zero and cleared by profileLoaded; while set, the
    /// countdown stops and LoadNextGuaranteedBox keeps waiting.
    /// </summary>
    private bool waitNewProfileData = false;

    /// <summary>
    /// Captured by trackingData before the purchase is sent, so tracking reports the cost and token
    /// of the box bought even if the profile's guaranteed box changes before the answer arrives.
    /// </summary>
    private int temp_tracking_guaranteedCost = 0;
    private string temp_tracking_box_name = string.Empty;
    /// <summary>
    /// Reset on each buy and on guaranteed expiry, so addNextGuaranteed waits for a new
    /// PROFILE_LOADED rather than an earlier one.
    /// </summary>
    private bool profile_loaded = false;

    void OnEnable(){
        Messenger.AddListener (MessengerEventsEnum.PROFILE_LOADED, profileLoaded);
        Messenger.AddListener (MessengerEventsEnum.CLOSE_THIS_PANEL, CloseThis);
        PlayTweens.ResetTweens(receptorBoxes.gameObject, 101);
    }

    /// <summary>
    /// Destroying the pool here means reopening the panel always builds fresh preview objects.
    /// </summary>
    void OnDisable(){
        Messenger.RemoveListener (MessengerEventsEnum.PROFILE_LOADED, profileLoaded);
        Messenger.RemoveListener (MessengerEventsEnum.CLOSE_THIS_PANEL, CloseThis);
        for (int i=0; i<this.boxesPool.Count; i++)
            Destroy(this.boxesPool[i]);
        this.boxesPool.Clear();
    }
        
    /// <summary>
    /// Looks up the shop item and sets title, contents and button per type. temporal_offer sets
    /// none of these, but the 3D preview is still prepared.
    /// </summary>
    public void init(string shop_item_id){
        this.shop_item = Lanes.Content.Shop[shop_item_id];
        switch (this.shop_item.type) { 
            case Lanes.ShopItem.Type.premium:
                this.box_title.text = LocUtils.Localize(Lanes.Content.Boxes[this.shop_item.box_id.ToString()].box_name);
                this.box_content.Init(this.shop_item.box_id);
                this.ButtonBuyCost(getItemCost());
                this.timer.gameObject.SetActive(false);
                break;
            case Lanes.ShopItem.Type.free:
                this.box_title.text = LocUtils.Localize(Lanes.Content.Boxes[this.shop_item.box_id.ToString()].box_name);
                this.box_content.Init(this.shop_item.box_id);
                this.ButtonFree();
                this.timer.gameObject.SetActive(false);
                break;
            case Lanes.ShopItem.Type.guaranteed:
                // For guaranteed items the title comes from the profile's current guaranteed box,
                // not from the shop item's box_id.
                this.box_title.text = LocUtils.Localize(Lanes.Content.GuaranteedBoxes[PlayerProfile.Instance.data.guaranteed_box.id.ToString()].box_name);
                this.box_content.InitGuaranteed();
                this.ButtonBuyCost(getItemCost());
                // Only guaranteed boxes show the countdown label; free boxes show their timer on
                // the free button.
                this.timer.gameObject.SetActive(true);
                break;
            case Lanes.ShopItem.Type.temporal_offer:
                break;
        }
        // PrepareBox waits until the end of the frame before building the 3D preview.
        StartCoroutine(PrepareBox());
    }

    void Update(){
        if (this.shop_item == null)
            return;
        if (this.shop_item.type == Lanes.ShopItem.Type.guaranteed) {
            updateGuaranteedBox();    
        }
        else if (this.shop_item.type == Lanes.ShopItem.Type.free) {
            updateFreeBox(this.shop_item.timer);
        }
    }

    /// <summary>
    /// Counts down the guaranteed box. On expiry, the flag set here stops the branch from running
    /// again each frame until a profile arrives.
    /// </summary>
    private void updateGuaranteedBox(){
        if (waitNewProfileData)
            return;
        // Seconds left = timer minus seconds since the guaranteed box started.
        double diffSeconds = this.getBoxTimeSpan(this.shop_item.timer, CurrentServerTime.Instance.now(), PlayerProfile.Instance.data.guaranteed_box.started);;             
        if (diffSeconds >= 0.0){
                this.timer.text = DateTimeTools.countDownDHMS(diffSeconds);
        }
        else
        { 
            waitNewProfileData = true;
            profile_loaded = false;
            // Marking the shown box ready lets addNextGuaranteed finish waiting and lets
            // PrepareBox3D reuse this object if the next box has the same name.
            this.boxesPool[currentBoxObject].GetComponent<ShopItem3D>().isReady = true;
            Messenger.Broadcast(MessengerEventsEnum.CHANGE_GUARANTEED_BOX);
            StartCoroutine(LoadNextGuaranteedBox());
        }
    }

    private double getBoxTimeSpan(int timer, System.DateTime currentServerTime, System.DateTime startingTime)
    {
        // Example: timer 3600 with a box started 1000 s ago gives 2600; a negative result means
        // the time has passed.
        return (timer-(currentServerTime - startingTime).TotalSeconds);
    }

    private void CollectBox() {
        this.boxesPool[currentBoxObject].GetComponent<ShopItem3D>().Collect();
    }

    /// <summary>
    /// The purchase is applied locally right after the request is sent, without waiting for the
    /// answer; the answer only triggers tracking.
    /// </summary>
    public void purchaseGachaBox() {
        Lanes.ClientSession.instance.Send("GachaPurchase", shop_item.id); // free or premium | starter
        // The handler removes itself on the first GachaPurchaseAnswer, so each purchase is tracked
        // once.
        Lanes.ClientSession.instance.OnMessage += this.OnMessage;

        Model.Gacha.Purchase(shop_item.id, PlayerProfile.Instance.data, Lanes.Content.Parser);
        Messenger.Broadcast(MessengerEventsEnum.GATCHA_BOX_BOUGHT);

        // Guaranteed purchases also request the profile; addNextGuaranteed waits on
        // profile_loaded.
        if (this.shop_item.type == Lanes.ShopItem.Type.guaranteed)
            Lanes.ClientSession.instance.Send("ProfileRequest");
    }

    private void OnMessage(Message msg) 
    {
        if (msg.Type == "GachaPurchaseAnswer")
        {
            Lanes.ClientSession.instance.OnMessage -= this.OnMessage;
            tracking();                        
        }
    }

    /// <summary>
    /// Order matters: trackingData must read the cost and token before purchaseGachaBox changes the
    /// profile, and profile_loaded is reset before the next box coroutine starts waiting.
    /// </summary>
    public void OnBuyOneGatchaBox() {
        // Free items go through the same gem check using shop_item.cost.
        if (PlayerProfile.Instance.data.gems < getItemCost()){
            DynamicPanelsController.Instance.showPanelNoGems();
            return;
        }

        if (this.shop_item.type == Lanes.ShopItem.Type.free) {
            // Schedules the free-box notification for the full timer from now.
            NotificationClient.ScheduleNotification(NotificationClient.NotificationID.FreeBoxReady, System.TimeSpan.FromSeconds(shop_item.timer));
        }


        trackingData();        

        purchaseGachaBox();        
        CollectBox();
        profile_loaded = false;
        if (this.shop_item.type == Lanes.ShopItem.Type.guaranteed) {
            StartCoroutine(addNextGuaranteed(this.currentBoxObject));
        }
        else {
            StartCoroutine(addNextPremiumBox());
        }
        receptorBoxes.init();
    }

    /// <summary>
    /// Guaranteed cost is the cost of the tier the profile is on, found in the guaranteed box whose
    /// id matches the profile's; other types use the shop item's fixed cost.
    /// </summary>
    private int getItemCost(){
        if (this.shop_item.type == Lanes.ShopItem.Type.guaranteed) {
            // calcular el coste de la packa garantizada que se debe mostrar
            var gBoxTier = Lanes.Content.GuaranteedBoxes.Values
                .Where(u => u.id == PlayerProfile.Instance.data.guaranteed_box.id)
                .Select(u => u.tiers[PlayerProfile.Instance.data.guaranteed_box.tier])
                .FirstOrDefault();
            return gBoxTier.cost;
        }
        else
            return this.shop_item.cost;
    }

    /// <summary>
    /// Defers one frame end, then polls until profileLoaded clears waitNewProfileData before adding
    /// the next guaranteed box.
    /// </summary>
    private IEnumerator LoadNextGuaranteedBox() {
        yield return new WaitForEndOfFrame();
        while(waitNewProfileData)
            yield return null;
        
        this.StartCoroutine(addNextGuaranteed(currentBoxObject));
    }

    /// <summary>
    /// Keeps the buy button disabled until it can refresh the title, contents and cost from the
    /// profile and show the next 3D box.
    /// </summary>
    private IEnumerator addNextGuaranteed(int i) {
        ButtonState(button_buy, UIButtonColor.State.Disabled);
        // The wait ends as soon as either the box at index i is ready or a profile has loaded.
        while (!isBoxReady(i) && !profile_loaded)
            yield return null;

        ButtonState(button_buy, UIButtonColor.State.Normal);
        this.box_title.text = LocUtils.Localize(Lanes.Content.GuaranteedBoxes[PlayerProfile.Instance.data.guaranteed_box.id.ToString()].box_name);
        this.box_content.InitGuaranteed();
        this.ButtonBuyCost(getItemCost());
        PrepareBox3D();
    }

    /// <summary>
    /// A fixed half-second pause with the buy button disabled before the next premium or free
    /// preview is prepared.
    /// </summary>
    private IEnumerator addNextPremiumBox() {
        ButtonState(button_buy, UIButtonColor.State.Disabled);
        yield return new WaitForSeconds(0.5f);
        ButtonState(button_buy, UIButtonColor.State.Normal);
        PrepareBox3D();
    }

    private IEnumerator PrepareBox(){
        yield return new WaitForEndOfFrame();
        PrepareBox3D();
    }

    /// <summary>
    /// Finds or creates the preview for the box to show and makes it current. The name is the box
    /// image plus "_ui", with "2" added for guaranteed tier 2; for example image "crate" at tier 2
    /// gives "crate_ui2".
    /// </summary>
    private void PrepareBox3D() {
        
        string subtoken = string.Empty;
        string suffix = string.Empty;
        
        if (this.shop_item.type == Lanes.ShopItem.Type.guaranteed){
            var gBox = Lanes.Content.GuaranteedBoxes[PlayerProfile.Instance.data.guaranteed_box.id.ToString()];
            subtoken = gBox.token;
            suffix = PlayerProfile.Instance.data.guaranteed_box.tier==2?"2":string.Empty;

        }

        // The image always comes from the shop item's box_id; guaranteed data only adds the suffix
        // and token.
        var gachabox = Lanes.Content.Boxes[this.shop_item.box_id.ToString()];
        string box_to_show = gachabox.image + "_ui" + suffix;
        
        // check if there is a compatible box available in the pool
        bool found = true;
        int bIndex = 0;
        for (int i=0; i<this.boxesPool.Count; ++i) {
            // Pool entries without a ShopItem3D are never reused.
            if (this.boxesPool[i].GetComponent<ShopItem3D>() == null)
                continue;
            
            if ( isBoxReady( i, box_to_show) ) {
                bIndex = i;
                found = false;
                break;
            }
        }
        
        if (found) {
            GameObject o = NGUITools.AddChild(container_box_3d, UI_box3D_prefab);
            o.SetActive(true);
            ShopItem3D boxDataFiller = NGUITools.AddMissingComponent<ShopItem3D>(o);
            boxDataFiller.Show(box_to_show, subtoken);
            // This name is what isBoxReady(int, string) compares against later.
            o.name = box_to_show;
            boxesPool.Add(o);
            bIndex = boxesPool.Count-1;
        }
        else
        {
            // A reused object gets the current guaranteed token and has its tweens restarted.
            boxesPool[bIndex].GetComponent<ShopItem3D>().SetGuaranteedToken(subtoken);
            PlayTweens.ResetTweens(boxesPool[bIndex], 2);
            PlayTweens.ResetAndPlay(boxesPool[bIndex], 1);
        }
        
        currentBoxObject = bIndex;
    }

    /// <summary>
    /// A pooled box is reusable only if its name matches and its ShopItem3D reports ready.
    /// </summary>
    private bool isBoxReady(int box, string box_name) {
        if (this.boxesPool[box].name != box_name)
            return false;

        return isBoxReady(box);
    }

    private bool isBoxReady(int box){
         return this.boxesPool[box].GetComponent<ShopItem3D>().isReady; 
    }

    /// <summary>
    /// Sends spend, get and transaction events. Guaranteed purchases use the values captured in
    /// trackingData; other types use the live cost and an empty box name.
    /// </summary>
    private void tracking(){
        if (this.shop_item.type == Lanes.ShopItem.Type.guaranteed) {
            TrackingClient.trackSpendCurrency("gems", this.temp_tracking_guaranteedCost, "buy_box", this.shop_item.box_id, this.temp_tracking_box_name);
        }
        else
            TrackingClient.trackSpendCurrency("gems", this.getItemCost(), "buy_box", this.shop_item.box_id, string.Empty);
        TrackingClient.trackGetCurrency(this.shop_item.box_id, 1, "shop", string.Empty);

        if (this.shop_item.type == Lanes.ShopItem.Type.guaranteed) {
            TrackingClient.trackTransaction(this.temp_tracking_box_name, "buy_box", "PURCHASE", Tracking.ProductFromGachas(this.shop_item.box_id, 1), Tracking.ProductFromGems(this.temp_tracking_guaranteedCost));
        }
        else
            TrackingClient.trackTransaction(this.shop_item.box_id, "buy_box", "PURCHASE", Tracking.ProductFromGachas(this.shop_item.box_id, 1), Tracking.ProductFromGems(this.getItemCost()));
    }

    /// <summary>
    /// Only guaranteed items need a snapshot; their token doubles as the tracked box name.
    /// </summary>
    private void trackingData(){
        if (this.shop_item.type == Lanes.ShopItem.Type.guaranteed) {
            // calcular el coste de la packa garantizada que se debe mostrar
            int box_id = PlayerProfile.Instance.data.guaranteed_box.id;
            this.temp_tracking_box_name = Lanes.Content.GuaranteedBoxes[box_id.ToString()].token;
            this.temp_tracking_guaranteedCost = getItemCost();
        }        
    }

    /// <summary>
    /// Handler for PROFILE_LOADED; it releases both addNextGuaranteed and LoadNextGuaranteedBox.
    /// </summary>
    private void profileLoaded(){
        profile_loaded = true;
        waitNewProfileData = false;
    }

    private void ButtonState(UIButton button, UIButtonColor.State state){
        // The button is clickable only in the Normal state.
        button.isEnabled = state == UIButtonColor.State.Normal;
        button.state = state;
    }

    /// <summary>
    /// Shows the buy button instead of the free one, disabled when the player has fewer gems than
    /// cost.
    /// </summary>
    private void ButtonBuyCost(int cost) {
        button_free.gameObject.SetActive(false);
        button_buy.gameObject.SetActive(true);
        ButtonState(button_buy, PlayerProfile.Instance.data.gems < cost ? UIButtonColor.State.Disabled : UIButtonColor.State.Normal);
        cost_buy.text = cost.ToString();
    }

    private void ButtonFree() {
        button_free.gameObject.SetActive(true);
        button_buy.gameObject.SetActive(false);
        updateFreeBox(shop_item.timer);
    }

    /// <summary>
    /// Remaining time is counted from the last free gacha. Zero or more seconds left shows the
    /// countdown and disables the button; a negative value shows the localized TID_FREE text and
    /// enables it.
    /// </summary>
    private void updateFreeBox(int timer){
        double diffSeconds = this.getBoxTimeSpan(timer, CurrentServerTime.Instance.now(), PlayerProfile.Instance.data.last_free_gacha);;             
        if (diffSeconds >= 0.0){
                button_free_timer.text = DateTimeTools.countDownDHMS(diffSeconds);
                ButtonState(button_free, UIButtonColor.State.Disabled);
        }
        else
        { 
            button_free_timer.text = LocUtils.Localize("TID_FREE");
            ButtonState(button_free, UIButtonColor.State.Normal);
        }
    }

    /// <summary>
    /// Deactivating runs OnDisable, which removes listeners and destroys the pool.
    /// </summary>
    private void CloseThis(){
        this.gameObject.SetActive(false);
    }
}
