/*
 * Keeps the rules for a gems subscription stored in profile.gems_subscription. Validate creates
 * that record, Subscribe opens a period, and Collect pays one delivery whenever it is due and
 * clears the record once the period has ended. The two AddGemsSubscription overloads filter a shop
 * dictionary so that only the relevant subscription or alternative offer stays. Both expiration
 * and next_delivery set to DateTime.MinValue marks "no subscription". Every method except Validate
 * dereferences gems_subscription, so Validate has to run first on profiles that may lack it.
 */
using System;
using System.Collections.Generic;
using Lanes;
using System.Linq;
using Common;

namespace Model
{
    public static class GemsSubscribe
    {
        //Delivery
        public const string COLLECT = "GetDelivery";


        /// <summary>
        /// Opens a new period only when the previous one has ended; otherwise it returns false and
        /// changes nothing. The period lasts GEMS_SUBSCRIPTION_EXPIRATION days (30 by default,
        /// counted from UtcNow). next_delivery is set to now, so the first delivery can be
        /// collected at once.
        /// </summary>
        public static bool Subscribe(ServiceMessages.PlayerProfileData profile, MetaContentParser content, string sku)
        {
            if (profile.gems_subscription.expiration < DateTime.UtcNow)
            {
                profile.gems_subscription.expiration = DateTime.UtcNow.AddDays(content.Globals.GetInt("GEMS_SUBSCRIPTION_EXPIRATION", 30));
                profile.gems_subscription.next_delivery = DateTime.UtcNow;
                profile.gems_subscription.gems = GetGems(content, sku);
                profile.gems_subscription.subscribed_times++;

                return true;
            }else
                return false;
        }

        /// <summary>
        /// Returns the shop unchanged when there is no active gems-subscription item. Unless the
        /// GEMS_SUBSCRIPTION_SHOP mode is substitute, it returns a copy without that item. In
        /// substitute mode, with an active alternative item, exactly one of the two is removed,
        /// chosen by lastDeliveryCollected.
        /// </summary>
        public static Dictionary<string, ShopItem> AddGemsSubscription(ServiceMessages.PlayerProfileData profile, MetaContentParser content, Dictionary<string, ShopItem> shop, DateTime now)
        {
            ShopItem gemsSubscription = shop.Values.Where(u => u.type == ShopItem.Type.gems_subscription).FirstOrDefault();
            if (gemsSubscription == null)
            {
                return shop;
            }

            if (!gemsSubscription.isActive)
            {
                return shop;
            }

            // Filtering works on a copy, so the caller's dictionary is never changed.
            Dictionary<string, ShopItem> result = new Dictionary<string, ShopItem>(shop);

            if (content.Globals.GetInt("GEMS_SUBSCRIPTION_SHOP", 0) != (int)ESubscriptionType.substitute)
            {
                result.Remove(result.Values.Where(u => u.type == ShopItem.Type.gems_subscription).FirstOrDefault().id);
                return result;
            }

            //replace with replacement
            string replacement = content.Globals.GetString("GEMS_SUBSCRIPTION_ALTERNATIVE_SLOT", string.Empty);
            if (string.IsNullOrEmpty(replacement))
                return shop;

            ShopItem alternativeSubscription = shop.Values.Where(u => u.id == replacement).FirstOrDefault();
            if (alternativeSubscription == null)
            {
                return shop;
            }

            if (!alternativeSubscription.isActive)
            {
                return shop;
            }

            // When lastDeliveryCollected is true, the code removes the alternative and keeps the
            // subscription item. Otherwise it removes the subscription item, so the alternative
            // stays.
            if (lastDeliveryCollected(profile, now))  //just received last delivery, show alternative product
            {
                result.Remove(result.Values.Where(u => u.id == replacement).FirstOrDefault().id);
            }
            else
            {
                result.Remove(result.Values.Where(u => u.type == ShopItem.Type.gems_subscription).FirstOrDefault().id);
            }

            return result;
        }

        /// <summary>
        /// For SKUs, every subscription SKU is stripped unless the mode is normal. In normal mode
        /// exactly one of the price and promo SKUs is kept, the renew SKU is dropped when one is
        /// configured, and then the alternative-slot rule applies.
        /// </summary>
        public static Dictionary<string, SKU> AddGemsSubscription(ServiceMessages.PlayerProfileData profile, MetaContentParser content, Dictionary<string, SKU> shop, DateTime now)
        {
            IEnumerable<SKU> gemsSubscriptions = shop.Values.Where(u => u.sku_type == SKU.Type.subscription);
            if(gemsSubscriptions == null)
                return shop;

            Dictionary<string, SKU> result = new Dictionary<string, SKU>(shop);

            if (content.Globals.GetInt("GEMS_SUBSCRIPTION_SHOP", 0) != (int)ESubscriptionType.normal)
            {
                List<SKU> subscriptions = result.Values.Where(u => u.sku_type == SKU.Type.subscription).ToList();
                foreach (SKU skus in subscriptions)
                {
                    result.Remove(skus.id);
                }
                return result;
            }

            if (isPromotion(profile, now))
            {
                // For example, with promo_expiration still in the future, the
                // GEMS_SUBSCRIPTION_PRICE SKU is removed and the promo SKU remains.
                result.Remove(result.Values.Where(u => u.id == content.Globals.GetString("GEMS_SUBSCRIPTION_PRICE")).FirstOrDefault().id);  //remove normal offer
            }
            else
            {
                result.Remove(result.Values.Where(u => u.id == content.Globals.GetString("GEMS_SUBSCRIPTION_PROMO_PRICE")).FirstOrDefault().id);  //remove promo offer
            }

            if (!string.IsNullOrEmpty(content.Globals.GetString("GEMS_SUBSCRIPTION_RENEW_PRICE")))
            {
                result.Remove(result.Values.Where(u => u.id == content.Globals.GetString("GEMS_SUBSCRIPTION_RENEW_PRICE")).FirstOrDefault().id);    //remove renew offer if we have one
            }

            //replace with replacement
            string replacement = content.Globals.GetString("GEMS_SUBSCRIPTION_ALTERNATIVE_SLOT", string.Empty);
            if (string.IsNullOrEmpty(replacement))
                return result;

            SKU alternativeSubscription = shop.Values.Where(u => u.id == replacement).FirstOrDefault();
            if (alternativeSubscription == null)
            {
                return result;
            }

            // When lastDeliveryCollected is true, the alternative SKU is removed. Otherwise every
            // remaining subscription SKU is removed and the alternative stays.
            if (lastDeliveryCollected(profile, now))    //just received last delivery, show alternative product
            {
                result.Remove(result.Values.Where(u => u.id == replacement).FirstOrDefault().id);
            }
            else
            {
                List<SKU> subscriptions = result.Values.Where(u => u.sku_type == SKU.Type.subscription).ToList();
                foreach (SKU skus in subscriptions)
                {
                    result.Remove(skus.id);
                }
            }
            return result;
        }

        /// <summary>
        /// The renew offer uses GEMS_SUBSCRIPTION_RENEW_PRICE, with the normal price id as the
        /// default value passed to GetString. Otherwise the promo SKU is returned while a promotion
        /// runs, and the normal SKU when none does.
        /// </summary>
        public static string GetSku(ServiceMessages.PlayerProfileData profile, MetaContentParser content, DateTime now, bool reNewOffer = false)
        {
            if (reNewOffer)
            {
                string skuId = content.Globals.GetString("GEMS_SUBSCRIPTION_RENEW_PRICE", content.Globals.GetString("GEMS_SUBSCRIPTION_PRICE"));
                return skuId;
            }

            return !isPromotion(profile, now) ? content.Globals.GetString("GEMS_SUBSCRIPTION_PRICE") : content.Globals.GetString("GEMS_SUBSCRIPTION_PROMO_PRICE");
        }

        /// <summary>
        /// Strictly earlier, so an expiration equal to now still counts as active.
        /// </summary>
        public static bool isSubscriptionExpired(ServiceMessages.PlayerProfileData profile, DateTime now)
        {
            return profile.gems_subscription.expiration < now;
        }

        /// <summary>
        /// True after Collect has reset an expired subscription (both dates MinValue), and also for
        /// a profile that has never subscribed.
        /// </summary>
        public static bool lastDeliveryCollected(ServiceMessages.PlayerProfileData profile, DateTime now)
        {
            return isSubscriptionExpired(profile, now) && profile.gems_subscription.next_delivery == DateTime.MinValue;
        }

        /// <summary>
        /// Ignores time: a period that has ended but whose final delivery is not yet collected
        /// still counts, which lets Collect pay that last delivery.
        /// </summary>
        public static bool stillSubscribed(ServiceMessages.PlayerProfileData profile, DateTime now)
        {
            if (profile.gems_subscription.expiration == DateTime.MinValue && profile.gems_subscription.next_delivery == DateTime.MinValue)
            {
                return false;
            }
            return true;
        }

        public static int GetGems(MetaContentParser content,string sku)
        {
            return content.skus[sku].gems;
        }

        /// <summary>
        /// If the renew lookup gives an empty id, or renewOffer is false, the same promo/normal
        /// choice as GetSku is used.
        /// </summary>
        public static int GetGems(ServiceMessages.PlayerProfileData profile, MetaContentParser content, DateTime now, bool renewOffer = false)
        {
            string sku = string.Empty;

            if(renewOffer)
            {
                sku = content.Globals.GetString("GEMS_SUBSCRIPTION_RENEW_PRICE", content.Globals.GetString("GEMS_SUBSCRIPTION_PRICE"));
            }

            if (string.IsNullOrEmpty(sku))
            {
                sku = !isPromotion(profile, now) ? content.Globals.GetString("GEMS_SUBSCRIPTION_PRICE") : content.Globals.GetString("GEMS_SUBSCRIPTION_PROMO_PRICE");
            }

            return GetGems(content, sku);
        }

        /// <summary>
        /// True when the next scheduled delivery falls after the period end.
        /// </summary>
        public static bool isLastDelivery(ServiceMessages.PlayerProfileData profile,DateTime now)
        {
            return profile.gems_subscription.expiration < profile.gems_subscription.next_delivery;
        }

        public static bool isDeliveryReady(ServiceMessages.PlayerProfileData profile, DateTime now)
        {
            return profile.gems_subscription.next_delivery <= now;
        }

        public static bool isPromotion(ServiceMessages.PlayerProfileData profile, DateTime now)
        {
            return profile.gems_subscription.promo_expiration > now;
        }

        public static bool isSubscriptionProductID(string id, MetaContentParser content)
        {
            return content.skus[id].sku_type == SKU.Type.subscription;
        }

        /// <summary>
        /// Example: 1-day interval, next_delivery &lt;= now. The stored gems are added and
        /// next_delivery becomes now + 1 day, counted from the collection time, so late collections
        /// do not pile up. After expiry, one final collection pays out and resets both dates to
        /// MinValue. When GEMS_SUBSCRIPTION_PROMO_RENEW equals resetPromo, a new promo window opens
        /// (7 days by default).
        /// </summary>
        public static void Collect(ServiceMessages.PlayerProfileData profile, MetaContentParser content, DateTime now)
        {
            if (!stillSubscribed(profile, now))
                return;

            if (!isDeliveryReady(profile, now))
                return;

            int gems = profile.gems_subscription.gems;

            Profile.AddGems(profile, gems, "EARN_GEMS_SUBSCRIPTION");

            if (!isSubscriptionExpired(profile, now))
            {
                profile.gems_subscription.next_delivery = now.AddDays(content.Globals.GetInt("GEMS_SUBSCRIPTION_DELIVERY", 1));
            }
            else
            {
                profile.gems_subscription.expiration = DateTime.MinValue; //reset everything once gems have been collected and subscription expired
                profile.gems_subscription.next_delivery = DateTime.MinValue;
                if(content.Globals.GetInt("GEMS_SUBSCRIPTION_PROMO_RENEW", 1) == (int)EPromoAfterSubscription.resetPromo)
                    profile.gems_subscription.promo_expiration = now.AddDays(content.Globals.GetInt("GEMS_SUBSCRIPTION_PROMO_EXPIRATION", 7));
            }
        }

        /// <summary>
        /// Only creates the record when it is missing: no subscription yet, and a promo window
        /// starting at UtcNow.
        /// </summary>
        public static void Validate(ServiceMessages.PlayerProfileData profile, MetaContentParser content)
        {
            if(profile.gems_subscription == null)
            {                 
                profile.gems_subscription = new ServiceMessages.GemsSubscription();
                profile.gems_subscription.expiration = DateTime.MinValue;
                profile.gems_subscription.next_delivery = DateTime.MinValue;
                profile.gems_subscription.subscribed_times = 0;
                profile.gems_subscription.promo_expiration = DateTime.UtcNow.AddDays(content.Globals.GetInt("GEMS_SUBSCRIPTION_PROMO_EXPIRATION", 7));
            }
        }
    }
}
