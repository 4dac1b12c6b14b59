/*
 * Sends analytics events to DeltaDNA, AppsFlyer and Unity Analytics, each gated by its public
 * enable flag. Initialize must run first: it starts DeltaDNA with the user id and sets the
 * initialized flag that every track method checks, so calls made before it are silently dropped.
 * The static helpers build the dictionaries and the DeltaDNA Params and Product objects that
 * callers pass into the track methods.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using DeltaDNA;
using UnityEngine.Analytics;
using System.Linq;

public class Tracking{

	// DELTADNA
	public const string DDNA_ENVIRONMENT_KEY 	= "YOUR_DDNA_ENVIRONMENT_KEY";
	public const string DDNA_COLLECT_URL		= "https://collect.example/collect/api";
	public const string DDNA_ENGAGE_URL			= "https://engage.example";

	// OMNIATA
	public const string OMNIATA_API_KEY			= "YOUR_OMNIATA_API_KEY";
	public const bool 	OMNIATA_DEBUG 			= false;
	public const string ORG 					= "dorrinia";

	public bool OmniataEnabled = true;
	public bool AppsFlyerEnabled = true;
	public bool UnityAnalyticsEnabled = true;
	public bool DeltaDNAEnabled = true;

	private bool initialized = false;

	/// <summary>
	/// Reads the arguments as alternating key/value pairs, so ("level", 3, "won", true) gives
	/// {level:3, won:true}; a trailing unpaired argument is ignored, and a repeated key makes
	/// Dictionary.Add throw.
	/// </summary>
	public static Dictionary<string, object> Params(params object[] keysAndValues)
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object> ();
		for (int i = 0; i < keysAndValues.Length - 1;i+=2) 
		{
			dictionary.Add (keysAndValues[i].ToString(), keysAndValues[i+1]);
		}

		return dictionary;
	}

	public static Params RewardFromBundle (string name, ServiceMessages.Bundle bundle) {
		Params parameters = new Params ();
		parameters.AddParam ("rewardName", name);
		parameters.AddParam ("rewardProducts", ProductFromBundle (bundle));

		return parameters;
	}

	/// <summary>
	/// AddParam and AddItem return their receiver, which lets the whole parameter set be built as
	/// one chained expression.
	/// </summary>
	public static Params GiftFromTokens (string name, string token, int quantity) {
		return new Params ()
			.AddParam ("giftName", name)
			.AddParam ("giftProducts", new Product ()
				.AddItem (token, "token", quantity));
	}

	public static Params RewardFromGems (string name, int gems) {
		return new Params ()
			.AddParam ("rewardName", name)
			.AddParam ("rewardProducts", new Product ()
				.AddVirtualCurrency ("gems", "PREMIUM", gems));
	}

	/// <summary>
	/// Tokens and materials become items with their own quantities and avatars become items of
	/// quantity 1. Xp and gems become virtual currencies only when positive, and each clan coin
	/// becomes a GRIND currency named after its type.
	/// </summary>
	public static Product ProductFromBundle (ServiceMessages.Bundle bundle) {
		Product product = new Product ();
		bundle.tokens.ForEach(token => {
			product.AddItem(token.id ,"token", token.quantity);
		});

		bundle.materials.ForEach (material => {
			product.AddItem(material.id, "material", material.quantity);
		});

		// Gachas are counted per type rather than listed one by one, so three of type "a" and one
		// of type "b" produce two items with quantities 3 and 1.
		foreach (var gachaGroup in bundle.gachas.GroupBy(gacha => gacha.type)) {
			product.AddItem (gachaGroup.Key, "gacha", gachaGroup.Count ());
		}

		bundle.avatars.ForEach (avatar => {
			product.AddItem (avatar, "avatar", 1);
		});

		if (bundle.xp > 0) {
			product.AddVirtualCurrency("xp", "XP", bundle.xp);
		}

		if (bundle.gems > 0) {
			product.AddVirtualCurrency ("gems", "PREMIUM", bundle.gems);
		}

		bundle.clanCoins.ForEach(coin => {
			product.AddVirtualCurrency (coin.type, "GRIND", coin.value);
		});

		return product;
	}

	public static Product ProductAddTokens(Product product, string token, int quantity) {
		return product.AddItem(token, "token", quantity);
	}

	public static Product ProductFromTokens (string token, int quantity) {
		Product product = new Product ();

		return product.AddItem (token, "token", quantity);
	}

	public static Product ProductFromGachas (string boxId, int amount = 1) {
		Product product = new Product ();

		return product.AddItem (boxId, "gacha", amount);
	}

	public static Product ProductFromGems (int gems) {
		Product product = new Product ();

		return product.AddVirtualCurrency ("gems", "PREMIUM", gems);
	}

	public static Product ProductFromTime (int timeSecs) {
		Product product = new Product ();

		return product.AddVirtualCurrency ("time", "TIME", timeSecs);
	}

	public static Product ProductFromCurrency (string name, int value) {
		Product product = new Product ();

		return product.AddVirtualCurrency (name, "GRIND", value);
	}

	public static Product ProductFromRealCurrency (string type, int amount) {
		Product product = new Product ();

		return product.SetRealCurrency (type, amount);
	}

	public static Product Product () {
		Product product = new Product ();

		return product;
	}

	/// <summary>
	/// Pairs arguments the same way Params does, but keeps keys and values as strings for the
	/// AppsFlyer rich events; an odd count drops the last argument.
	/// </summary>
	public static Dictionary<string, string> Parameters (params string[] keysAndValues) {
		Dictionary<string, string> parameters = new Dictionary<string, string> ();

		for (int i = 0; i < keysAndValues.Length - 1; i+=2) {
			parameters.Add (keysAndValues[i], keysAndValues[i+1]);
		}

		return parameters;
	}


	/// <summary>
	/// DeltaDNA is started before AppsFlyer because AppsFlyer setup reads the DeltaDNA user id. The
	/// initialized flag is set even when both services are disabled.
	/// </summary>
	public void Initialize(string userId) {
		if(DeltaDNAEnabled) {
			DDNA.Instance.ClientVersion = VersionLabel.ClientVersion();
			DDNA.Instance.StartSDK(DDNA_ENVIRONMENT_KEY, DDNA_COLLECT_URL, DDNA_ENGAGE_URL, userId);
			// Event timestamps come from CurrentServerTime rather than the device clock.
			DDNA.Instance.SetTimestampFunc(CustomTimestampFunc);
		}

		if(AppsFlyerEnabled) {
			InitAppsFlyer();
		}

		initialized = true;
	}

	static DateTime? CustomTimestampFunc() {
		return CurrentServerTime.GetCurrentServerTime();
	}

	public void InitializeLoad() {
		if(OmniataEnabled) {
		}
	}
	
	public void InitializeAlias () {
	}

	private void InitAppsFlyer() {
		// AppsFlyer is configured only on Android and iPhone players; every other platform returns
		// before touching it.
		if(Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
			return;
		}

		if(DeltaDNAEnabled) {
			// AppsFlyer's customer id is taken from DeltaDNA's user id.
			AppsFlyer.setCustomerUserID(DDNA.Instance.UserID);
		}

	}

	public void trackLoadEvent() {
	}

	public void trackRevenueEvent(double total, string currency_code, Dictionary<string, string> parameters) {
		
		if(initialized) {

			if(DeltaDNAEnabled) {
			}
			
			if(AppsFlyerEnabled) {
				// The total is converted with double.ToString, which follows the current culture,
				// and the quantity is always sent as "1".
				AppsFlyer.trackRichEvent("af_purchase", 
				                         Parameters ("af_currency", currency_code, "af_revenue", total.ToString(), "af_quantity", "1"));
			}

		}
		
		
	}

	public void trackStartSession() {
		if(initialized) {
			if(AppsFlyerEnabled) {
				AppsFlyer.trackRichEvent("af_login", Parameters ());
			}
		}
	}
		
		
	
	public void trackTutorialComplete(string tutorialId) {
		if(initialized) {
			if(AppsFlyerEnabled) {
				AppsFlyer.trackRichEvent("af_tutorial_completion", Parameters("af_success", "true", "af_content_id", tutorialId));
			}
		}
	}
	
	
	public Dictionary<string, object> CommonParams()
	{
		return null;
	}
	
	/// <summary>
	/// Copies each parameter onto a new DeltaDNA GameEvent and then records it; parameters must not
	/// be null, because the loop enumerates it directly.
	/// </summary>
	public void trackEvent(string eventName, Dictionary<string, object> parameters)
	{
		if (initialized && DeltaDNAEnabled) {
			GameEvent ddnaEvent = new GameEvent(eventName);
			foreach(var parameter in parameters) {
				ddnaEvent.AddParam (parameter.Key, parameter.Value);
			}
			
			DDNA.Instance.RecordEvent(ddnaEvent);
		}
	}
	
	/// <summary>
	/// Changes the caller's Transaction in place: the extra parameters are added to it before it is
	/// recorded.
	/// </summary>
	public void trackTransaction(Transaction transaction, Dictionary<string, object> parameters) {
		if (initialized && DeltaDNAEnabled) {

			foreach(var parameter in parameters) {
				transaction.AddParam(parameter.Key, parameter.Value);
			}

			DDNA.Instance.RecordEvent(transaction);
		}
	}
	
	public void trackCustomEvent(string eventType, Dictionary<string, string> parameters, Dictionary<string, string> unity_parameters = null) {
		if(initialized) {

			// Any exception thrown while building or sending the Unity event is logged here and
			// does not reach the caller.
			try {

				// Unity Analytics is used only when the global UNITY_ANALYTICS_ENABLED is above
				// zero and Unity-specific parameters were supplied.
				if(Lanes.Content.Globals.GetInt("UNITY_ANALYTICS_ENABLED", 0) > 0
				   && unity_parameters != null) {

					// Parameters are sorted by key and only the first ten are kept, so with twelve
					// keys the last two in sort order are dropped.
					var sortedParams = unity_parameters.ToDictionary(k => k.Key, k => (object)k.Value).OrderBy(k => k.Key);
					Dictionary<string, object> params10 = new Dictionary<string, object>();
					for(var i = 0; i < Math.Min(10, sortedParams.Count()); i++) {
						params10.Add(sortedParams.ElementAt(i).Key, sortedParams.ElementAt(i).Value);
					}

					Analytics.CustomEvent(eventType, params10);

				}

			}
			catch (Exception e) {
				Debug.LogError(e);
			}
		}

	}

	/// <summary>
	/// A null key makes Dictionary.Add throw before the forwarding call.
	/// </summary>
	public void trackCustomEvent(string eventType, string key, string value) {
		if(initialized) {
			Dictionary<string, string> parameters = new Dictionary<string, string> ();
			parameters.Add (key, value);
			trackCustomEvent (eventType, parameters);
		}
	}

}
