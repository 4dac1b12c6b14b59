/*
 * Runs a weekly clan shop whose common, rare and epic slots each offer one hero, picked at random
 * from per-week lists in the content. Offers are picked again when the stored week differs from
 * the current week. Per-week purchase counters, reset to 1 at each new week, multiply both the
 * clan-coin price and the token reward. A purchase checks clan-coin balances, then either unlocks
 * a locked hero or grants tokens and raises that slot's counter, and finally subtracts the price.
 * Validate makes sure the profile has every coin type and up-to-date counters.
 */
using ServiceMessages;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Model
{
    public static class ClanShop
    {
        public const string BUY = "BuyItem";
        public enum SlotType
        {
            COMMON,
            RARE,
            EPIC
        }
        /// <summary>
        /// The clan coin types accepted by isValidCoin and created at zero by
        /// AddClanCoinsToProfile.
        /// </summary>
        public static List<string> type_of_clan_coins = new List<string> { "coinCommon", "coinRare", "coinEpic" };
        
        /// <returns>True if offers was update</returns>
        public static bool ShopOffers(Lanes.MetaContentParser content, Clan clan)
        {
            if (clan == null) return false;

            if (clan.shop == null) clan.shop = new ServiceMessages.ClanShop();

            // Content offers are keyed by the week number as a string, for example "23". The three
            // slots are picked only when the week changes, so calling this again within a week
            // keeps the same heroes.
            int weekOfYear = GetWeekOfYear(DateTime.UtcNow);
            if (clan.shop.currentWeek != weekOfYear)
            {
                Random rnd = new Random();
                clan.shop.slot_common = GetHero(content.clanShop[weekOfYear.ToString()].slot_common, rnd);
                clan.shop.slot_rare = GetHero(content.clanShop[weekOfYear.ToString()].slot_rare, rnd);
                clan.shop.slot_epic = GetHero(content.clanShop[weekOfYear.ToString()].slot_epic, rnd);
                clan.shop.currentWeek = weekOfYear;
                return true;
            }
            return false;
        }
        
        private static string GetHero(List<string> offers, Random rnd)
        {
            return offers[rnd.Next(0, offers.Count)];
        }

        public static int GetWeekOfYear(DateTime date)
        {
            // Week 1 is the week containing January 1 and weeks start on Monday; the current
            // culture's calendar does the counting.
            return System.Globalization.DateTimeFormatInfo.CurrentInfo.Calendar.GetWeekOfYear(date, System.Globalization.CalendarWeekRule.FirstDay, DayOfWeek.Monday);;
        }

        /// <summary>
        /// Whether the player already has the hero (FindUnit level not 0) chooses between the
        /// repeat price key and the unlock price key in Globals. With a multiplier of 0,
        /// ApplyMultiplier uses the slot's purchase counter. An empty or missing price key gives
        /// null, which CanBuy rejects.
        /// </summary>
        public static Bundle GetPrice(Lanes.MetaContentParser content, PlayerProfileData profile, ServiceMessages.ClanShop clanShop, SlotType slot, int multiplier = 0)
        {
            string price = null;
            bool hasHero;
            //bundles
            switch (slot)
            {
                case SlotType.COMMON:
                    hasHero = Unit.FindUnit(clanShop.slot_common, profile).level != 0;
                    price = hasHero ? content.Globals.GetString("slot_common_price") : content.Globals.GetString("slot_common_unlock");
                    break;
                case SlotType.RARE:
                    hasHero = Unit.FindUnit(clanShop.slot_rare, profile).level != 0;
                    price = hasHero ? content.Globals.GetString("slot_rare_price") : content.Globals.GetString("slot_rare_unlock");
                    break;
                case SlotType.EPIC:
                    hasHero = Unit.FindUnit(clanShop.slot_epic, profile).level != 0;
                    price = hasHero ? content.Globals.GetString("slot_epic_price") : content.Globals.GetString("slot_epic_unlock");
                    break;
            }
            return !string.IsNullOrEmpty(price) ? ApplyMultiplier(profile, content.bundles[price].Copy(), slot, multiplier) : null;
        }
        
        public static string GetUnit(ServiceMessages.ClanShop clanShop, SlotType slot)
        {
            string unit = string.Empty;
            switch (slot)
            {
                case SlotType.COMMON:
                    unit = clanShop.slot_common;
                    break;
                case SlotType.RARE:
                    unit = clanShop.slot_rare;
                    break;
                case SlotType.EPIC:
                    unit = clanShop.slot_epic;
                    break;
            }
            return unit;
        }

        /// <summary>
        /// A price with no clan-coin list counts as affordable. Otherwise every listed coin type
        /// must exist in the profile with at least the listed value.
        /// </summary>
        public static bool CanBuy(PlayerProfileData profile, Bundle price)
        {
            if (price == null)
            {
                return false;
            }

            if (price.clanCoins != null)
            {
                foreach (ClanCoins coins in price.clanCoins)
                {
                    ClanCoins pCoins = profile.clanCoins.Where(p => p.type == coins.type).FirstOrDefault();
                    if (pCoins == null || pCoins.value < coins.value)
                    {
                        return false;
                    }
                }
            }
            
            return true;
        }

        public static bool HasEnouhgCoins(PlayerProfileData profile, string type, int q)
        {
            ClanCoins userCoins = profile.clanCoins.Where(p => p.type == type).FirstOrDefault();
            return userCoins.value >= q;
        }

        public static int GetQuantityTokens(Lanes.MetaContentParser content, PlayerProfileData profile, SlotType slot)
        {
            int r = 0;
            switch (slot)
            {
                case SlotType.COMMON:
                    r = content.Globals.GetInt("slot_common_reward_tokens");
                    break;
                case SlotType.RARE:
                    r = content.Globals.GetInt("slot_rare_reward_tokens");
                    break;
                case SlotType.EPIC:
                    r = content.Globals.GetInt("slot_epic_reward_tokens");
                    break;
            }
            // Example: a base of 10 tokens with bought_rare at 2 gives 20 tokens.
            r = r * GetSlotMultiplier(profile, slot);
            return r;
        }

        public static void BuyItem(Lanes.MetaContentParser content, PlayerProfileData profile, ClanShopActionBuy clanShopAction)
        {
            Bundle price, rewards;
            BuyItem(content, profile, clanShopAction.shop, clanShopAction.slot, out price, out rewards);
        }

        public static bool BuyItem(Lanes.MetaContentParser content, PlayerProfileData profile, ServiceMessages.ClanShop clanShop, SlotType slot, out Bundle price, out Bundle bundle)
        {
            // Price and tokens are both computed before IncreaseSlotMultiplier runs, so this
            // purchase uses the old counter and the next one uses the raised counter.
            price = GetPrice(content, profile, clanShop, slot);

            bundle = null;
            if (!CanBuy(profile, price))
            {
                return false;
            }

            string uId = GetUnit(clanShop, slot);
            // The variable is true when IsUnitLocked reports the hero as locked. That case unlocks
            // the hero and leaves the counter alone; only the token case raises the slot counter.
            bool wasUnlocked = Unit.IsUnitLocked(uId, profile);
            if (wasUnlocked)
            {
                bundle = new Bundle();
                bundle.heroUnlocks.Add(uId);
                Unit.UnlockUnit(uId, profile, content);
            }
            else
            {
                Token token = new Token();
                token.id = uId;
                token.quantity = GetQuantityTokens(content, profile, slot);
                bundle = new Bundle();
                bundle.tokens.Add(token);
                Profile.Reward(bundle, profile, content, "Earn_Tokens_" + uId);
                IncreaseSlotMultiplier(profile, slot);
            }
            string heroOperation = (!wasUnlocked) ? "Tokens_" + uId : "Unlock_" + uId;
            // The price is subtracted last, after the reward, and the log label says whether coins
            // went to tokens or to an unlock.
            Profile.Subtract(price, profile, content, "Spend_ClanCoins_" + heroOperation);
            return true;
        }

        private static Bundle ApplyMultiplier(PlayerProfileData profile, Bundle price, SlotType slot, int multiplier)
        {
            foreach (ClanCoins coin in price.clanCoins)
            {
                // Example: a price of 50 rare coins with bought_rare at 3 becomes 150; an explicit
                // multiplier overrides the counter.
                coin.value = coin.value * ((multiplier != 0) ? multiplier : GetSlotMultiplier(profile, slot));
            }

            return price;
        }

        private static void IncreaseSlotMultiplier(PlayerProfileData profile, SlotType slot)
        {
            switch (slot)
            {
                case SlotType.COMMON:
                    profile.clanShopping.bought_common++;
                    break;
                case SlotType.RARE:
                    profile.clanShopping.bought_rare++;
                    break;
                case SlotType.EPIC:
                    profile.clanShopping.bought_epic++;
                    break;
            }
        }

        public static int GetSlotMultiplier(PlayerProfileData profile, SlotType slot)
        {
            // Within a week the counter starts at 1 (set by SlotsMultipliers) and grows by one
            // with each token purchase in that slot.
            int multiplier = 1;
            switch (slot)
            {
                case SlotType.COMMON:
                    multiplier = profile.clanShopping.bought_common;
                    break;
                case SlotType.RARE:
                    multiplier = profile.clanShopping.bought_rare;
                    break;
                case SlotType.EPIC:
                    multiplier = profile.clanShopping.bought_epic;
                    break;
            }
            return multiplier;
        }

        public static void Validate(PlayerProfileData profile)
        {
            AddClanCoinsToProfile(profile);
            SlotsMultipliers(profile);
        }

        private static void SlotsMultipliers(PlayerProfileData profile)
        {
            if (profile.clanShopping == null) profile.clanShopping = new ClanShopping();

            int weekOfYear = GetWeekOfYear(DateTime.UtcNow);
            // At each new week all three counters go back to 1, so prices and token rewards return
            // to their base amounts.
            if (profile.clanShopping.currentWeek != weekOfYear)
            {
                profile.clanShopping.currentWeek = weekOfYear;
                profile.clanShopping.bought_common = 1;
                profile.clanShopping.bought_epic = 1;
                profile.clanShopping.bought_rare = 1;
            }
        }

        public static bool isValidCoin(string type)
        {
            return type_of_clan_coins.Contains(type);
        }

        /// <summary>
        /// Adds a zero balance for each coin type the profile lacks and keeps existing balances
        /// unchanged.
        /// </summary>
        private static void AddClanCoinsToProfile(PlayerProfileData profile)
        {
            foreach (string type in type_of_clan_coins)
            {
                ClanCoins coin = new ClanCoins();
                coin.value = 0;
                coin.type = type;
                ClanCoins pCoin = profile.clanCoins.Where(o => o.type == coin.type).FirstOrDefault();
                if (pCoin == null) profile.clanCoins.Add(coin);
            }
        }
    }
}
