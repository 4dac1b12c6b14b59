/*
 * Builds the pending shop delivery for a purchased product and answers questions about the
 * profile's starter pack and current bundle. CreateShopDelivery resolves a product ID through
 * content.skus to a bundle template in content.bundles and moves its contents into a new Bundle.
 * It stores that Bundle in profile.shop_delivery, or clears the field instead when any lookup
 * fails. ShopDelivered clears the field as well. A bundle purchase is recognised by matching the
 * SKU against profile.starter_pack and profile.current_bundle. Its hero becomes either an unlock
 * or a token grant, depending on whether the hero's level is still 0.
 */
using System;
using ServiceMessages;
using Token = ServiceMessages.Token;
using Common;
using Lanes;

namespace Model
{
    public class Shop
    {
        public const string SHOP_DELIVERED       = "ShopDelivered";
        public const string INIT_STARTER_PACK    = "ShopInitStarterPack";
        public const string INIT_BUNDLE          = "ShopInitBundle";
        public const string NEXT_BUNDLE          = "ShopNextBundle";
        public const string VALIDATE_RECEIPT     = "ShopValidateReceipt";

        /// <summary>
        /// Returns false for a missing bundle or for one with an empty sku or bundle_id. Otherwise
        /// the bundle counts as active up to and including its finished time.
        /// </summary>
        public static bool IsBundleActive(ServiceMessages.ShopBundle bundle, DateTime now, MetaContentParser content)
        {
            if (bundle == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(bundle.sku) || string.IsNullOrEmpty(bundle.bundle_id))
            {
                return false;
            }

            return now <= bundle.finished;
        }

        public static bool IsBundleAvailable(ServiceMessages.ShopBundle bundle)
        {
            if (bundle == null)
            {
                return false;
            }

            return bundle.is_available;
        }

        public static bool IsBundlePurchase(PlayerProfileData profile, string sku, out ShopBundle bundle)
        {
            // The starter pack is checked first, so if both hold the same SKU, the starter pack is
            // returned.
            if (profile.starter_pack != null && profile.starter_pack.sku == sku)
            {
                bundle = profile.starter_pack;
                return true;
            }

            if (profile.current_bundle != null && profile.current_bundle.sku == sku)
            {
                bundle = profile.current_bundle;
                return true;
            }

            bundle = null;
            return false;
        }

        public static void ApplyBundleHeroUnlock(PlayerProfileData profile, ShopBundle bundle, MetaContentParser content)
        {
            var heroId = bundle.unlock_hero;
            if (!string.IsNullOrEmpty(heroId))
            {
                // A level of 0 zeroes the bundle's token count and unlocks the hero. Any other
                // level adds the bundle's tokens for that hero to the profile, tagged with the
                // bundle id.
                int currentLevel = Unit.FindUnit(heroId, profile).level;
                // Unlock the hero
                if (currentLevel == 0)
                {
                    bundle.tokens = 0;
                    Unit.UnlockUnit(heroId, profile, content);
                }
                // Hero already unlocked, give tokens for next purchase
                else
                {
                    var t = new Token();
                    t.id = heroId;
                    t.quantity = bundle.tokens;
                    Profile.Add(t, profile, "Buy_ProductID_Bundles_" + bundle.bundle_id);
                }
            }
        }

        public static void ShopDelivered(PlayerProfileData profile)
        {
            // Clears the pending delivery. CreateShopDelivery sets it again on the next purchase.
            profile.shop_delivery = null;
        }

        public static void CreateShopDelivery(PlayerProfileData profile, MetaContentParser content, string productID)
        {
            Bundle delivery = new Bundle();

            // Custom bundle
            if (productID.StartsWith("offer_"))
            {
                // Product IDs with the offer_ prefix skip the SKU lookups and take their contents
                // entirely from ShopOffers.
                delivery = ShopOffers.GetCustomBundle(profile, content, productID);
            }
            else
            {
                delivery.id = productID;

                // All three lookups must succeed: a known SKU, a non-null items key, and a bundle
                // under that key. Any miss leaves no delivery.
                if (!content.skus.ContainsKey(delivery.id))
                {
                    profile.shop_delivery = null;
                    return;
                }
                else
                {
                    if (content.skus[delivery.id].items == null)
                    {
                        profile.shop_delivery = null;
                        return;
                    }
                    else
                    {
                        if (!content.bundles.ContainsKey(content.skus[delivery.id].items))
                        {
                            profile.shop_delivery = null;
                            return;
                        }
                        else
                        {
                            var instance = content.bundles[content.skus[delivery.id].items].Copy();
                            delivery.gems = instance.gems;
                            delivery.gachas = instance.gachas;
                            delivery.clanCoins = instance.clanCoins;
                            delivery.tokens = instance.tokens;
                            delivery.materials = instance.materials;
                            delivery.xp = instance.xp;
                            delivery.avatars = instance.avatars;

                            // Check if is a bundle
                            //Search if exist current bundle
                            ShopBundle bundle;
                            // Makes the same level-0 decision as ApplyBundleHeroUnlock, but only
                            // records the result on the delivery, as a hero unlock entry or extra
                            // tokens, without changing the profile's units.
                            if (IsBundlePurchase(profile, delivery.id, out bundle))
                            {
                                var heroId = bundle.unlock_hero;
                                // Unlock the hero
                                if (!string.IsNullOrEmpty(heroId))
                                {
                                    int currentLevel = Unit.FindUnit(heroId, profile).level;
                                    if (currentLevel == 0)
                                    {
                                        delivery.heroUnlocks.Add(heroId);
                                    }
                                    else // Hero already unlocked, give tokens for next purchase
                                    {
                                        var t = new Token();
                                        t.id = heroId;
                                        t.quantity = bundle.tokens;
                                        delivery.tokens.Add(t);
                                    }
                                }
                            }

                            // Subscription products replace the copied gem amount with the one
                            // GemsSubscribe reports.
                            if (GemsSubscribe.isSubscriptionProductID(delivery.id, content))
                            {
                                delivery.gems = GemsSubscribe.GetGems(content, delivery.id);
                            }
                        }
                    }
                }
            }

            profile.shop_delivery = delivery;
        }
    }
}
