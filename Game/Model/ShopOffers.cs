/*
 * Keeps the player's per-offer shop state (bought, validated, hero, product) and links it to
 * catalogue entries in the parsed content. A profile offer is found by offer id, and its product
 * id selects the catalogue entry that holds the gem price, store SKU and reward bundle. A gem
 * purchase takes the gems, grants a bundle rebuilt for this player, marks the offer bought and
 * then validated, and creates a shop delivery. Offers that are bought but not yet validated can be
 * matched back from a store SKU.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;
using Token = ServiceMessages.Token;
using Lanes;

namespace Model
{
	public class ShopOffers
	{
		// Events
		public const string OFFER_BOUGHT = "OfferBought";
		public const string UPDATE_OFFERS = "UpdateOffers";

		public const string BUY_BY_GEMS = "BuyByGems";

		/// <summary>
		/// Sets the bought flag of the first profile offer with this id to the given value; an
		/// unknown id changes nothing.
		/// </summary>
		public static void OfferBought(PlayerProfileData profile, string offer_id, bool b)
		{
			ServiceMessages.ShopOffers offer = profile.shopOffers.offer.Where(o => o.offer_id == offer_id).FirstOrDefault();

			if (offer != null)
				offer.bought = b;
		}

		/// <summary>
		/// Only an offer already marked bought becomes validated, so OfferBought must run first for
		/// this flag to stick.
		/// </summary>
		public static void OfferValidated(PlayerProfileData profile, string offer_id)
		{
			ServiceMessages.ShopOffers offer = profile.shopOffers.offer.Where(o => o.offer_id == offer_id && o.bought == true).FirstOrDefault();

			if (offer != null)
				offer.validated = true;
		}

		public static void BuyByGems(PlayerProfileData profile, MetaContentParser content, string offer_id)
		{
			// Get price
			string product_id = GetProductID(profile, offer_id);
			Lanes.ShopOffers co = content.shopOffers[product_id];
			// A null catalogue entry ends the purchase before any gems are taken.
			if (co == null)
				return;

			// A negative gem price marks a product that cannot be bought with gems. Example: a
			// price of 50 with 40 gems held returns below with the profile untouched.
			int cost = co.price_gems;

			// Check there's no error
			if (cost < 0)
				return;

			// Check there's enough money
			if (profile.gems < cost)
				return;

			// Buy offer
			Profile.SubstractGems(profile, cost, "Buy_Offer_" + offer_id);

			// Get the bundle
			Bundle bundle = GetCustomBundle(profile, content, offer_id);

			// Add rewards
			Profile.Reward(bundle, profile, content, "Buy_Offer_" + offer_id);

			// Update profile
			OfferBought(profile, offer_id, true);
			// Validation comes after marking as bought because OfferValidated skips offers that
			// are not yet bought.
			OfferValidated(profile, offer_id);

			// Create delivery
			Shop.CreateShopDelivery(profile, content, offer_id);
		}

		public static string GetHero(PlayerProfileData profile, string offer_id)
		{
			ServiceMessages.ShopOffers so = profile.shopOffers.offer.Where(o => o.offer_id == offer_id).FirstOrDefault();

			if (so == null)
				return string.Empty;

			return so.hero;
		}

		/// <summary>
		/// Replaces the whole offer list reference, so earlier bought and validated flags survive
		/// only if the new list carries them.
		/// </summary>
		public static void UpdateOffers(PlayerProfileData profile, ShopOffersList list)
		{
			profile.shopOffers = list;
		}

		public static string GetProductID(PlayerProfileData profile, string offer_id)
		{
			ServiceMessages.ShopOffers so = profile.shopOffers.offer.Where(o => o.offer_id == offer_id).FirstOrDefault();

			if (so == null)
				return string.Empty;

			return so.product_id;
		}

		public static string GetSku(MetaContentParser content, string product_id)
		{
			if (!content.shopOffers.Keys.Contains(product_id))
				return string.Empty;

			Lanes.ShopOffers co = content.shopOffers[product_id];

			if (co == null)
				return string.Empty;

			return co.price_sku;
		}

		/// <summary>
		/// Builds a new bundle, tagged with the offer id, from a copy of the catalogue bundle.
		/// Gems, gachas, clan coins, materials, xp and avatars carry over; tokens and unlocks are
		/// not copied and come only from the hero case below. Returns null when the product or its
		/// bundle is missing.
		/// </summary>
		public static Bundle GetCustomBundle(PlayerProfileData profile, MetaContentParser content, string offer_id)
		{
			// Get the product
			string product_id = GetProductID(profile, offer_id);
			if (!content.shopOffers.ContainsKey(product_id))
				return null;

			// Get the bundle
			Lanes.ShopOffers offer = content.shopOffers[product_id];
			if (offer.bundle == null)
				return null;
			Bundle bundle = content.shopOffers[product_id].bundle.Copy();

			// Set quantities and check special case hero (we don't want to give it away if already unlocked, so we
			// transform it into tokens)
			Bundle rewardBundle = new Bundle();
			rewardBundle.id = offer_id;
			rewardBundle.gems = bundle.gems;
			rewardBundle.gachas = bundle.gachas;
			rewardBundle.clanCoins = bundle.clanCoins;
			rewardBundle.materials = bundle.materials;
			rewardBundle.xp = bundle.xp;
			rewardBundle.avatars = bundle.avatars;

			// Special case if it's a hero
			if (!string.IsNullOrEmpty(GetHero(profile, offer_id)))
			{
				// A hero the player already has (level above zero) turns the catalogue token with
				// id "hero" into that many tokens named after the hero; a hero at level zero is
				// unlocked instead, if the catalogue bundle lists any unlocks.
				ServiceMessages.Unit unit = Unit.FindUnit(GetHero(profile, offer_id), profile, false);
				// It's already an unlocked hero: give tokens
				if (bundle.tokens.Exists(u => u.id == "hero") && unit.level > 0)
				{
					Token hero_tokens = new Token();
					hero_tokens.id = GetHero(profile, offer_id);
					hero_tokens.quantity = bundle.tokens.Find(u => u.id == "hero").quantity;
					rewardBundle.tokens.Add(hero_tokens);
				}
				// It's not an unlocked hero: unlock it
				if (bundle.bundleUnlocks.Count != 0 && unit.level == 0)
					rewardBundle.heroUnlocks.Add(GetHero(profile, offer_id));
			}

			return rewardBundle;
		}

		/// <summary>
		/// Returns false, rather than failing, when the offer list or the offer is missing;
		/// IsValidated follows the same pattern.
		/// </summary>
		public static bool IsBought(PlayerProfileData profile, string offer_id)
		{
			if (profile.shopOffers == null)
				return false;
			if (profile.shopOffers.offer == null)
				return false;
			ServiceMessages.ShopOffers offer = profile.shopOffers.offer.Where(o => o.offer_id == offer_id).FirstOrDefault();
			if (offer == null)
				return false;
			return offer.bought;
		}

		public static bool IsValidated(PlayerProfileData profile, string offer_id)
		{
			if (profile.shopOffers == null)
				return false;
			if (profile.shopOffers.offer == null)
				return false;
			ServiceMessages.ShopOffers offer = profile.shopOffers.offer.Where(o => o.offer_id == offer_id).FirstOrDefault();
			if (offer == null)
				return false;
			return offer.validated;
		}

		/// <summary>
		/// Maps a store SKU to the pending offer it paid for. Profiles without offers, and SKUs
		/// that are not special offers, get the SKU back unchanged. Otherwise it walks the
		/// bought-but-unvalidated offers in profile order and returns the first one whose product
		/// id appears in a catalogue product priced with that SKU, or the SKU if none matches.
		/// </summary>
		public static string GetOfferFromSku(PlayerProfileData profile, MetaContentParser content, string sku)
		{
			if (profile.shopOffers == null)
				return sku;

			if (profile.shopOffers.offer == null)
				return sku;
	
			// Checks it is a special offer
			if (content.skus[sku].sku_type != SKU.Type.special_offer)
				return sku;

			// Look for the proper skus in the metas
			List<KeyValuePair<string, Lanes.ShopOffers>> skus = content.shopOffers.Where(s => s.Value.price_sku == sku).ToList();

			// Look for the first no validated offer with that sku
			List<string> noValid = GetNoValidatedOffers(profile);
			bool found = false;
			string validated = string.Empty;
			foreach (string offer_id in noValid)
			{
				// Check if this offer matches any of the proper skus
				string product_id = GetProductID(profile, offer_id);
				foreach (KeyValuePair<string, Lanes.ShopOffers> kv in skus)
				{
					// This is a substring test on the product key, not an equality check.
					if (kv.Key.Contains(product_id))
					{
						found = true;
						break;
					}
				}
				if (found)
				{
					validated = offer_id;
					break;
				}
			}

			if (!string.IsNullOrEmpty(validated))
				return validated;
			else
				return sku;
		}

		/// <summary>
		/// Returns null, not an empty list, when the profile has no offer list.
		/// </summary>
		public static List<string> GetNoValidatedOffers(PlayerProfileData profile)
		{
			if (profile.shopOffers == null)
				return null;

			if (profile.shopOffers.offer == null)
				return null;

			return profile.shopOffers.offer.Where(o => o.bought == true && o.validated == false).Select(o => o.offer_id).ToList();
		}

		public static ServiceMessages.ShopOffers GetOffer(PlayerProfileData profile, string offer_id)
		{
			if (profile.shopOffers == null)
				return null;

			if (profile.shopOffers.offer == null)
				return null;

			return profile.shopOffers.offer.Where(o => o.offer_id == offer_id).FirstOrDefault();
		}
	}
}
