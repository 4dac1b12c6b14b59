/*
 * Loads timed shop offers from a remote tab-separated file and keeps those that apply to the
 * current player. The singleton's Start waits until the session is connected, the profile and
 * content are loaded and in-app purchasing is initialized. It then starts a geo-IP country lookup
 * and the offers download side by side. The parsed rows fill a dictionary keyed by offer id, and
 * GetValidOffers filters them into validOffers and sets offersAvailable. ShopOffersManager polls
 * that flag. When any offers are valid, they are written into the local profile model and sent to
 * the server.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ServiceMessages;


public class ShopOffersDownloader : MonoBehaviour
{
    /// <summary>
    /// Appended to the base URL read from the content globals in Start.
    /// </summary>
    private const string filename = "offers_v2.txt";
    /// <summary>
    /// Replaced in Start by the lower-cased profile flag, and possibly again by GetCodeByLocation.
    /// The filter uses whatever value is set when GetValidOffers runs.
    /// </summary>
    private string country = "US";

    /// <summary>
    /// Stays null until GetValidOffers runs. After that it holds only offers that passed every
    /// filter.
    /// </summary>
    public List<ShopOffer> validOffers;

    public bool offersDownloaded = false;
    public bool offersAvailable = false;

    /// <summary>
    /// Keyed by offer id, so a duplicate id makes Add throw. ParseDict catches that exception,
    /// which keeps the earlier rows and leaves offersDownloaded false.
    /// </summary>
    private Dictionary<string, ShopOffer> offers = new Dictionary<string, ShopOffer>();

    public static ShopOffersDownloader Instance { get; private set; }

    void Awake()
    {
        // The first instance survives scene loads; any later copy destroys its own object, so only
        // one downloader exists.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    System.Collections.IEnumerator Start()
    {
        while (
            !Lanes.ClientSession.IsConnected ||
            !PlayerProfile.IsLoaded ||
            !Lanes.Content.Downloaded)
        {
            yield return null;
        }

        while (IAPManager.instance == null || !IAPManager.instance.IsInitialized)
            yield return null;

        // The geo lookup runs as a separate coroutine and may overwrite this value later, either
        // before or after the download finishes.
        country = PlayerProfile.Instance.data.pub.flag.ToLower();
        StartCoroutine(GetCodeByLocation());
        
        if (!offersDownloaded)
        {
            string url = Lanes.Content.Globals.GetString("SHOP_OFFERS_CONTENT",
                "https://offers-content.example/");
            StartCoroutine(LoadContent(url + filename));
        }
    }


    System.Collections.IEnumerator LoadContent(string url)
    {
        // On a download error nothing is retried and offersAvailable stays false, so
        // ShopOffersManager.StartOffers keeps waiting.
        WWW www = new WWW(url);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            string content = www.text;
            // Filtering runs even if parsing failed, so it works on whatever rows were added
            // before the exception.
            ParseDict(Common.TSV.Parse(content));

            while (PlayerProfile.Instance == null || PlayerProfile.Instance.data == null)
                yield return null;

            GetValidOffers();

            if (offersAvailable)
                UpdateOffersInProfile();
        }
    }

    /// <summary>
    /// Each parser runs in its own try block, so a failing one logs its method name and message
    /// without stopping the parsers after it.
    /// </summary>
    void ParseDict(Dictionary<string, object> dict)
    {
        Action<Dictionary<string, object>>[] functions =
        {
            ParseShopOffers
        };

        foreach (var function in functions)
        {
            try
            {
                function(dict);
            }
            catch (Exception e)
            {
                Common.Logger.LogError("Error parsing content " + function.Method.Name + "\n" + e.Message);
            }
        }
    }


    /// <summary>
    /// Expects an "Offers" entry holding a list of rows. Each row is a list of cells indexed by the
    /// Offers enum. A cell that fails DateTime.Parse throws and ends the loop at that row.
    /// </summary>
    void ParseShopOffers(Dictionary<string, object> dict)
    {
        string language = global::InGame.Utils.LocUtils.GetLanguage();

        var entries1 = (List<object>) dict["Offers"];

        foreach (List<object> entry in entries1)
        {
            var p = new ShopOffer();
            p.offer_id = entry[(int) Offers.offer_id].ToString();
            p.start_date = DateTime.Parse(entry[(int) Offers.start_date].ToString(), CultureInfo.InvariantCulture);
            p.end_date = DateTime.Parse(entry[(int) Offers.end_date].ToString(), CultureInfo.InvariantCulture);
            p.product_id = entry[(int) Offers.product_id].ToString();
            p.hero = entry[(int) Offers.hero].ToString();
            p.image_url = GetImageUrl(language, entry);
            p.title = GetTitle(language, entry);
            // In GetValidOffers an empty ranks, uids or countries list means no restriction on
            // that field.
            p.ranks = Common.Parameter.Split(entry[(int) Offers.rank].ToString());
            p.uids = Common.Parameter.Split(entry[(int) Offers.uid].ToString());
            p.clan_id = Common.Parameter.Split(entry[(int) Offers.clan_id].ToString());
            p.countries = Common.Parameter.Split(entry[(int) Offers.countries].ToString());
            p.payer = entry[(int) Offers.payers].ToString();


            offers.Add(p.offer_id, p);
        }

        offersDownloaded = true;
    }

    /// <summary>
    /// Returns defaultValue for an empty or non-numeric string, e.g. "12" gives 12 and "abc" gives
    /// 0.
    /// </summary>
    int ParseInt(object obj, int defaultValue = 0)
    {
        var str = obj.ToString();
        if (string.IsNullOrEmpty(str))
        {
            return defaultValue;
        }

        int value;
        if (int.TryParse(str, out value))
        {
            return value;
        }

        return defaultValue;
    }

    /// <summary>
    /// Both bounds are inclusive: a server time exactly at the start or at the end still counts as
    /// available.
    /// </summary>
    bool IsAvailable(ShopOffer offer)
    {
        if (CurrentServerTime.Instance.now() < offer.start_date)
        {
            return false;
        }
        if (CurrentServerTime.Instance.now() > offer.end_date)
        {
            return false;
        }
        return true;
    }

    private void GetValidOffers()
    {
        // The time window is checked first. The remaining checks then loop over a copy, because
        // removing items from validOffers while enumerating it would throw.
        validOffers = offers.Values.Where(f => IsAvailable(f)).ToList();

        var tempValidOffers = new List<ShopOffer>(validOffers);
        ServiceMessages.PlayerProfileData player_profile = PlayerProfile.Instance.data;

        foreach (var f in tempValidOffers)
        {
            // Each failed check removes the offer and moves on, so an offer is dropped at its
            // first failing rule.
            if (f.countries.Count > 0)
            {
                if (!f.countries.Contains(country))
                {
                    validOffers.Remove(f);
                    continue;
                }
            }

            if (!string.IsNullOrEmpty(f.payer))
            {
                // Only the prefixes "yes" and "no" filter by purchase history; any other non-empty
                // value lets every player through.
                if (f.payer.StartsWith("yes"))
                {
                    if (!PlayerProfile.Instance.data.has_purchased)
                    {
                        validOffers.Remove(f);
                        continue;
                    }
                }

                if (f.payer.StartsWith("no"))
                {
                    if (PlayerProfile.Instance.data.has_purchased)
                    {
                        validOffers.Remove(f);
                        continue;
                    }
                }
            }

            if (f.ranks.Count > 0)
            {
                // Ranks are stored as text, so the player's rank is converted to a string before
                // the comparison.
                if (!f.ranks.Contains(player_profile.pub.rank.ToString()))
                {
                    validOffers.Remove(f);
                    continue;
                }
            }

            if (f.uids.Count > 0)
            {
                if (!f.uids.Contains(player_profile.pub.usercode))
                {
                    validOffers.Remove(f);
                    continue;
                }
            }

            if (!Lanes.Content.Parser.shopOffers.Keys.Contains(f.product_id))
            {
                validOffers.Remove(f);
                UnityEngine.Debug.LogWarning("Error in Offers.txt: " + f.product_id +
                                             " doesnt exist in ShopOffers metacontent!");
                continue;
            }

            var bundle = Lanes.Content.Parser.shopOffers[f.product_id].bundle;
            if (bundle == null)
            {
                validOffers.Remove(f);
                UnityEngine.Debug.LogWarning("Error in ShopOffer Metacontent: Offer id:" +
                                             Lanes.Content.Parser.shopOffers[f.product_id].product_id +
                                             " contains a non-existent bundle!");
                continue;
            }

            // Without a hero, the bundle must have neither unlocks nor tokens. With a hero, it
            // must have at least one of them.
            if (String.IsNullOrEmpty(f.hero))
            {
                if (bundle.bundleUnlocks.Count > 0 || bundle.tokens.Count > 0)
                {
                    validOffers.Remove(f);
                    UnityEngine.Debug.LogWarning("Error in Offer.txt:" + f.product_id +
                                                 " doesnt contain Hero parameter, but " + bundle.id +
                                                 " needs hero!");
                    continue;
                }
            }
            else
            {
                if (bundle.bundleUnlocks.Count <= 0 && bundle.tokens.Count <= 0)
                {
                    validOffers.Remove(f);
                    UnityEngine.Debug.LogWarning("Error in Offer.txt:" + f.product_id +
                                                 " contains Hero parameter, but " + bundle.id +
                                                 " doesnt accept hero!");
                    continue;
                }

                var hero = Model.Unit.FindUnit(f.hero, PlayerProfile.Instance.data, false);
                if (hero == null)
                {
                    validOffers.Remove(f);
                    UnityEngine.Debug.LogWarning("Error in Offer.txt:" + f.product_id +
                                                 " contains Hero parameter, but " + f.hero +
                                                 " doesnt exist!");
                    continue;
                }

                // Level 0 requires an unlock in the bundle, and positive levels require tokens.
                // For example, a level 3 hero whose bundle only has unlocks is dropped.
                if (hero.level == 0)
                {
                    if (bundle.bundleUnlocks.Count == 0)
                    {
                        validOffers.Remove(f);
                        UnityEngine.Debug.LogWarning("Error in Offer.txt:" + f.product_id +
                                                     " contains Hero to be unlocked, but " + bundle.id +
                                                     " doesnt unlock hero!");
                        continue;
                    }
                }
                else if (hero.level > 0)
                {
                    if (bundle.tokens.Count == 0)
                    {
                        validOffers.Remove(f);
                        UnityEngine.Debug.LogWarning("Error in Offer.txt:" + f.product_id +
                                                     " contains tokens for Hero, but " + bundle.id +
                                                     " doesnt contains tokens!");
                        continue;
                    }
                }
            }
        }

        offersAvailable = validOffers.Count != 0;
    }

    /// <summary>
    /// Every valid offer is included, whether bought or not, with its bought and validated flags
    /// copied from the profile. The local model is updated first, then the same list is sent as an
    /// "UpdateOffers" message.
    /// </summary>
    void UpdateOffersInProfile()
    {
        ShopOffersList delivery = new ShopOffersList();

        foreach (var offer in validOffers)
        {
            var so = new ShopOffers();
            so.offer_id = offer.offer_id;
            so.product_id = offer.product_id;
            so.hero = offer.hero;
            so.bought = Model.ShopOffers.IsBought(PlayerProfile.Instance.data, offer.offer_id);
            so.validated = Model.ShopOffers.IsValidated(PlayerProfile.Instance.data, offer.offer_id);
            delivery.offer.Add(so);
        }

        Model.ShopOffers.UpdateOffers(PlayerProfile.Instance.data, delivery);

        var msg = ServiceMessages.Message.Create("UpdateOffers");
        delivery.Serialize(msg);
        Lanes.ClientSession.instance.Send(msg);
    }

    /// <summary>
    /// Languages not in the switch keep the English URL. A listed language whose cell is empty also
    /// falls back to English, e.g. "fr" with an empty French cell returns the English URL.
    /// </summary>
    string GetImageUrl(string lang, List<object> row)
    {
        string url = row[(int) Offers.image_url_en].ToString();
        switch (lang)
        {
            case "es":
                url = row[(int) Offers.image_url_es].ToString();
                break;
            case "pt":
                url = row[(int) Offers.image_url_pt].ToString();
                break;
            case "fr":
                url = row[(int) Offers.image_url_fr].ToString();
                break;
            case "ru":
                url = row[(int) Offers.image_url_ru].ToString();
                break;
            case "it":
                url = row[(int) Offers.image_url_it].ToString();
                break;
            case "de":
                url = row[(int) Offers.image_url_de].ToString();
                break;
        }

        return !string.IsNullOrEmpty(url) ? url : row[(int) Offers.image_url_en].ToString();
    }

    /// <summary>
    /// Uses the same fallback rule as GetImageUrl: unlisted languages, or an empty localized cell,
    /// give the English title.
    /// </summary>
    string GetTitle(string lang, List<object> row)
    {
        string title = row[(int) Offers.title_en].ToString();
        switch (lang)
        {
            case "es":
                title = row[(int) Offers.title_es].ToString();
                break;
            case "pt":
                title = row[(int) Offers.title_pt].ToString();
                break;
            case "fr":
                title = row[(int) Offers.title_fr].ToString();
                break;
            case "ru":
                title = row[(int) Offers.title_ru].ToString();
                break;
            case "it":
                title = row[(int) Offers.title_it].ToString();
                break;
            case "de":
                title = row[(int) Offers.title_de].ToString();
                break;
        }

        return !string.IsNullOrEmpty(title) ? title : row[(int) Offers.title_en].ToString();
    }

    /// <summary>
    /// Reads country.code from the JSON reply and lower-cases it into the field. A network error, a
    /// bad reply or a missing key is swallowed and leaves the profile-derived country in place.
    /// </summary>
    System.Collections.IEnumerator GetCodeByLocation()
    {
        WWW www = new WWW("http://geoip.nekudo.com/api");
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            try
            {
                var dict = Lanes.MiniJSON.Json.Deserialize(www.text) as Dictionary<string, object>;
                var country = dict["country"] as Dictionary<string, object>;
                // The local variable named country hides the field, so the field is written
                // through this.country.
                this.country = country["code"].ToString().ToLower();
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// The column order of the offers file: each name's value is its cell index, counting from 0,
    /// e.g. title_en is 5 and countries is 11. Reordering these names changes which cells are read.
    /// </summary>
    enum Offers
    {
        offer_id = 0,
        start_date,
        end_date,
        product_id,
        hero,
        title_en,
        image_url_en,
        rank,
        uid,
        clan_id,
        payers,
        countries,
        title_es,
        title_pt,
        title_fr,
        title_it,
        title_de,
        title_ru,
        image_url_es,
        image_url_pt,
        image_url_fr,
        image_url_ru,
        image_url_it,
        image_url_de,
    }
}
