/*
 * Applies the rules for player token gifts. TokensAllowedToRequest lists one capped token per
 * unlocked unit. CanRequestGift enforces a cooldown on open requests. SetRequestGift records a
 * request in a GiftStatus. SendGift deducts tokens and fires the quest and achievement triggers.
 * ReceiveGift credits at most the amount still requested. AddXP pays rarity-based XP bundles. The
 * string constants name message types and tables.
 */
using ServiceMessages;
using Lanes;
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using Token = ServiceMessages.Token;

namespace Model
{
    public class Gifts 
    {
        public const string REQUEST = "GiftsRequest";
        public const string REQUEST_ANSWER = "GiftsRequestAnswer";
        public const string USER_REQUEST = "GiftsUserRequest";
        public const string SEND = "GiftsSend";
        public const string SEND_ANSWER = "GiftsSendAnswer";
        public const string STATUS = "GiftsStatus";
        public const string STATUS_ANSWER = "GiftsStatusAnswer";
        public const string USER_STATUS = "GiftsUserStatus";
        public const string USER_STATUS_ANSWER = "GiftsUserStatusAnswer";
        public const string FRIENDS_STATUS = "GiftsFriendsStatus";
        public const string FRIENDS_STATUS_ANSWER = "GiftsFriendsStatusAnswer";
        public const string LIST = "GiftsList";
        public const string LIST_ANSWER = "GiftsListAnswer";
        public const string CLAIM = "GiftsClaim";
        public const string CLAIM_ANSWER = "GiftsClaimAnswer";
        public const string RECEIVED = "GiftsReceived";
        public const string SPEEDUP_REQUEST = "GiftsSpeedupRequest";
        public const string ADD_XP = "AddXP";
        private const string GIFTS_TABLE_NAME = "Gifts";
        private const string USERS_TABLE_NAME = "Users";

        /// <summary>
        /// The base cap comes from globals, looked up by category and rarity. The four titan
        /// categories use titan keys, Invoker uses a single totem key, and every other category
        /// uses hero keys. The cap is then multiplied by the rank's gacha_token_multiplier,
        /// truncated, and held to at least 1. For example, base 10 × 1.5 = 15, while base 1 × 0.4 =
        /// 0.4 becomes 0 and then 1.
        /// </summary>
        public static Token MaxTokensToRequest(MetaContentParser content, PlayerProfileData profile, string tokenId)
        {
            Token token = new Token { id = tokenId };
            // tokenId must match a unit id in content, because the switch reads category and
            // rarity from this result.
            UnitData unit = content.unitsData.Values.Where(data => data.id == tokenId).FirstOrDefault();
            switch (unit.category)
            {
                case UnitCategory.TitanDps:
                case UnitCategory.TitanSupport:
                case UnitCategory.TitanTank:
                case UnitCategory.TitanHealer:
                    switch (unit.rarity)
                    {
                        case Rarity.Common:
                            token.quantity = content.Globals.GetInt("GIFT_MAX_TITAN_COMMON_TOKENS");
                            break;
                        case Rarity.Rare:
                            token.quantity = content.Globals.GetInt("GIFT_MAX_TITAN_RARE_TOKENS");
                            break;
                        case Rarity.Epic:
                            token.quantity = content.Globals.GetInt("GIFT_MAX_TITAN_EPIC_TOKENS");
                            break;
                    }
                break;
                case UnitCategory.Invoker:
                    token.quantity = content.Globals.GetInt("GIFT_MAX_TOTEM_TOKENS");
                break;
                default:
                    switch (unit.rarity)
                    {
                        case Rarity.Common:
                            token.quantity = content.Globals.GetInt("GIFT_MAX_HERO_COMMON_TOKENS");
                            break;
                        case Rarity.Rare:
                            token.quantity = content.Globals.GetInt("GIFT_MAX_HERO_RARE_TOKENS");
                            break;
                        case Rarity.Epic:
                            token.quantity = content.Globals.GetInt("GIFT_MAX_HERO_EPIC_TOKENS");
                            break;
                    }
                break;
            }

            float multipliedQuantity = (token.quantity * content.ranks[profile.pub.rank.ToString()].gacha_token_multiplier);

            token.quantity = Math.Max(1,(int)multipliedQuantity);

            return token;
        }

        public static List<Token> TokensAllowedToRequest(MetaContentParser content, PlayerProfileData profile)
        {
            // Units count as unlocked at level above 0. Their names are matched to content unit
            // ids, duplicates and empty ids are dropped, and each remaining id gets its capped
            // token.
            IEnumerable<ServiceMessages.Unit> unlockedUnits = profile.units.Where(u => u.level > 0).Select(u => u);
            IEnumerable<string> validUnits = content.unitsData.Values.Where(u => unlockedUnits.Select(inner => inner.name).Contains(u.id)).Select(u => (u.id)).Distinct().Where(t => { return !string.IsNullOrEmpty(t); });
            List<Token> result = new List<Token>();

            foreach (string unitId in validUnits)
            {
                Token token = MaxTokensToRequest(content, profile, unitId);
                result.Add(token);
            }

            return result;
        }

        /// <summary>
        /// The cooldown applies only while a request is open (gift_request non-empty). Example:
        /// GIFT_REQUEST_TIME 3600 with the last request 1800 seconds ago gives 1800 &lt; 3600, so
        /// the result is false.
        /// </summary>
        public static bool CanRequestGift(MetaContentParser content, GiftStatus profile, DateTime now)
        {
            if (!string.IsNullOrEmpty(profile.gift_request))
            {
                int giftRequestCooldownSeconds = content.Globals.GetInt("GIFT_REQUEST_TIME");
                if ((now - profile.last_gift_request).TotalSeconds < giftRequestCooldownSeconds)
                {
                     return false;
                }
            }
            return true;
        }

        public static bool CanRequestGiftToken(MetaContentParser content, PlayerProfileData profile, GiftStatus status, string tokenId, DateTime now)
        {
            if (!CanRequestGift(content, status, now))
            {
                return false;
            }

            List<Token> validTokensToRequest = TokensAllowedToRequest(content, profile);
            return (validTokensToRequest.FirstOrDefault(token => token.id == tokenId) != null);
        }

        /// <summary>
        /// On success it overwrites any earlier request, sets received to 0 and sets the total to
        /// the capped quantity for that token. On failure the status is left untouched.
        /// </summary>
        public static bool SetRequestGift(MetaContentParser content, PlayerProfileData profile, GiftStatus status, string tokenId, DateTime now)
        {
            if(!CanRequestGiftToken(content,profile,status,tokenId,now))
            {
                return false;
            }
            Token token = MaxTokensToRequest(content,profile,tokenId);
            status.user_id = profile.pub.id;
            status.gift_request = tokenId;
            status.gift_request_received = 0;
            status.gift_request_total = token.quantity;
            status.last_gift_request = now;
            return true;
        }

        /// <summary>
        /// Needs one token entry with that id holding at least amount.
        /// </summary>
        public static bool CanSendGift(PlayerProfileData profile, string tokenId, int amount)
        {
            var tokenValid = profile.tokens.Where(t => t.id == tokenId && t.quantity >= amount);
             return tokenValid.Count() > 0;
        }

        public static void SendGift(PlayerProfileData profile, MetaContentParser content, string tokenId, int amount)
        {        
            if (CanSendGift(profile, tokenId, amount))
            {
                // Takes the first entry with that id, and re-checks its quantity before deducting.
                Token token = profile.tokens.First(t => t.id == tokenId);

                if (token != null)
                {
                    if (token.quantity >= amount)
                    {
                        token.quantity -= amount;
                    }              
                }

                // The trigger carries the amount under both "tokens" and the token id, and fires
                // quests first, then achievements.
                TriggerContext triggerContext = new TriggerContext();
                triggerContext.trigger = "gift";
                triggerContext.contextValues.Add("tokens", amount);
                triggerContext.contextValues.Add(tokenId, amount);
                triggerContext.value = 0;

                Quests.OnTrigger(Common.EGameMode.None, profile, content, triggerContext);
                Achievements.OnTrigger(Common.EGameMode.None, profile, content, triggerContext);
            }
        }

        /// <summary>
        /// Returns the amount actually accepted. Example: total 10, received 8, amount 5 gives
        /// nextTotal 13 &gt; 10, so the result is 2 and received becomes 10. A token id that
        /// doesn't match the open request returns 0 and changes nothing.
        /// </summary>
        public static int ReceiveGift(GiftStatus status, string tokenId, int amount)
        {
            if (status.gift_request != tokenId)
            {
                return 0;
            }

            int result = amount;
            int nextTotal = status.gift_request_received + amount;

            if (nextTotal > status.gift_request_total)
            {
                result = status.gift_request_total - status.gift_request_received;
                status.gift_request_received = status.gift_request_total;
            }
            else
            {
                status.gift_request_received = nextTotal;
            }

            return result;
        }

        /// <summary>
        /// Wraps the amount in a new Token and adds it through Profile.Add, tagged with the source
        /// "Earn_ReceivedGift".
        /// </summary>
        public static void AddGiftToProfile(PlayerProfileData profile, string tokenId, int amount)
        {
            Token token = new Token();
            token.id = tokenId;
            token.quantity = amount;
            Profile.Add(token, profile, "Earn_ReceivedGift");
        }

        /// <summary>
        /// Picks the XP bundle by unit rarity (any other rarity uses the common bundle) and applies
        /// it q times, so q of 0 or less adds nothing.
        /// </summary>
        public static void AddXP(PlayerProfileData profile,MetaContentParser content, string tokenID, int q)
        {
            Bundle b = new Bundle();
            UnitData unit = content.unitsData[tokenID];
            
            switch (unit.rarity)
            {
                case Common.Rarity.Common:
                    b = content.bundles["GIFT_XP_COMMON"];
                    break;
                case Common.Rarity.Rare:
                    b = content.bundles["GIFT_XP_RARE"];
                    break;
                case Common.Rarity.Epic:
                    b = content.bundles["GIFT_XP_EPIC"];
                    break;
                default:
                    b = content.bundles["GIFT_XP_COMMON"];
                    break;
            }
            
            for (int i = 0; i < q; i++)
            {
                   Profile.AddXP(b, profile, content);
            }
        }
    }
}
