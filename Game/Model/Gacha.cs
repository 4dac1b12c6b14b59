/*
 * Turns gacha purchases into queued boxes on a player profile, and turns throws of those boxes
 * into reward bundles. Purchase checks offer windows, cooldowns and gem cost, then AddItem queues
 * a gacha and may reroll the profile's guaranteed box via changeGuaranteedBox. OnGachaThrow reads
 * the box at the head of profile.gachas and sends it to OpenBox or OpenGuaranteedBox. OpenBox
 * rolls each slot through OpenSlot and may put a hero unlock from NextUnlock at the front. All
 * randomness comes from the caller's System.Random, except the guaranteed-box reroll, which makes
 * its own generator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Lanes;
using Common;
using InGame.Utils;
using ServiceMessages;
using Token = ServiceMessages.Token;
using Model;


namespace Model
{
	public class Gacha
	{

		public const string THROW = "GachaThrow";
		public const string ANSWER = "GachaAnswer";
		public const string PURCHASE = "GachaPurchase";
		public const string PURCHASE_ANSWER = "GachaPurchaseAnswer";

		public const string GUARANTEED = "GachaGuaranteed";
		public const string GUARANTEED_ANSWER = "GachaGuaranteedAnswer";

		/// <summary>
		/// Runs up to numThrows throws and stops early once profile.gachas is empty. Each throw
		/// reads only gachas[0], charges the box under an "Open_Box_" tag, then grants each bundle
		/// and collects it in the answer. A guaranteed box whose id is missing from content yields
		/// no bundles but is still charged.
		/// </summary>
		public static GachaAnswer OnGachaThrow(int numThrows, MetaContentParser content,PlayerProfileData playerProfile ,System.Random random)
		{
			GachaAnswer answer = new GachaAnswer();

			string type = string.Empty;

			for (int i = 0; i < numThrows; i++) 
			{
				if (playerProfile.gachas.Count <= 0)
					break;

				type = playerProfile.gachas[0].type;

				List<Bundle> reward = null;

				// "Guaranteed" boxes take their tokens from the box id and tier stored on the
				// gacha entry; every other type is looked up in content.boxes by its type name.
				if (type == "Guaranteed") 
				{
					reward = OpenGuaranteedBox(playerProfile, content, random);
				}
				else 
				{
					reward = OpenBox (playerProfile, content, random);
				}

				//remove the the Box from the profile can also be done in a RemovePack func.
				Profile.Subtract(playerProfile, "Open_Box_" + type);

				foreach(var pack in reward) 
				{	
					Profile.Reward(pack, playerProfile, content, "Earn_Box_"+type);
					answer.rewards.Add(pack);
				}
			}

			return answer;
		}

		/// <summary>
		/// The box definition comes from content.boxes, keyed by the type of the first queued
		/// gacha, so gachas[0] must be the box being opened.
		/// </summary>
		static List<Bundle> OpenBox (ServiceMessages.PlayerProfileData profile, MetaContentParser content, System.Random random)
		{
			Box box = content.boxes[profile.gachas[0].type.ToString()];
		
			List<Bundle> bundles = new List<Bundle>();
			 
			foreach(var slot in box.slots)
				bundles.Add(OpenSlot(slot, random, profile, content));
			
			// Packing and then unpacking the slot bundles happens before the hero unlock is
			// inserted, so the unlock bundle never takes part in it.
			bundles = Bundle.Pack(bundles).Unpack();

			Bundle heroInOrder = NextUnlock(profile, content, box.unlock);

			// A granted hero resets the unlock throw counter and stamps the unlock date, which
			// also resets the day-based activity bonus.
			if (heroInOrder != null)
			{
				bundles.Insert(0, heroInOrder);
				profile.gacha_unlocker_throws = 0;//Set to zero for new Heroes unlock cycle
				profile.last_unlock_date = DateTime.Now;
			}

			return bundles;
		}

		/// <summary>
		/// Multiplies whole days since the last unlock by a global rate, which defaults to 0.
		/// Example: 4 days at 0.5 gives a bonus of 2.
		/// </summary>
		public static float GetActivityBonus(PlayerProfileData profile, MetaContentParser content, DateTime now)
		{
			return ((float)(now - profile.last_unlock_date).Days) * content.Globals.GetFloat("GACHA_EXTRA_BY_DAY_SINCE_LAST_UNLOCK", 0f);
		}
		
		/// <summary>
		/// Adds box.unlock to the profile's throw counter on every call that finds a locked
		/// candidate, even if no hero is granted, so throws build up across boxes.
		/// </summary>
		public static Bundle NextUnlock(PlayerProfileData profile, MetaContentParser content, int unlock_throws)
		{

			// Units that are campaign heroes are kept out of both counts below.
			var campaign_heroes = content.campaignPVE.Values
				.Select(c => c.hero)
				.Where(hero => !string.IsNullOrEmpty(hero));

			// Candidates are profile units still at level 0 whose content entry is enabled, not
			// clan exclusive, and has rank at least the player's rank.
			var lockedUnitBank = profile.units.Join(content.unitsData.Values, //inner join of dyno profile data with unit bank some fields may be removed and added in parsers
				                     p => p.name, //profile.unit.name = unit.bank.id	
				                     c => c.id,
				                     (p, c) => new { p, c }) //select
		                              .Where(a => !a.c.disabled && //all profile data and unit bank as obj.p and obj.c
					a.p.level == 0 &&
					a.c.rank >= profile.pub.rank &&
					!a.c.clanExclusive && //join with metacontent.units is needed to check this because profile is missing this. Should be added to profile structure
					!campaign_heroes.Contains(a.c.id)
				)
				.Select(a => a.c.id);
				
			// With no locked candidates the counter is left unchanged and nothing is unlocked.
			if (!lockedUnitBank.Any())
				return null;

			profile.gacha_unlocker_throws += unlock_throws;

			// me aseguro que no se rompa la rueda si alguien se olvida de entrar mucho tiempo
			var unlocks = profile.gacha_unlocker_throws + (int)GetActivityBonus(profile, content, DateTime.UtcNow); 

			// Counts qualifying units already above level 0; this count picks the step of
			// unlockOrder that applies now.
			var lockedCount = profile.units.Join(content.unitsData.Values, //inner join of dyno profile data with unit bank some fields may be removed and added in parsers
					                             p => p.name, //profile.unit.name = unit.bank.id	
					                             c => c.id,
					                             (p, c) => new { p, c }) //select
			                              .Where(a => !a.c.disabled && //all profile data and unit bank as obj.p and obj.c
					a.p.level > 0 &&
					a.c.rank >= profile.pub.rank &&
					!a.c.clanExclusive && //join with metacontent.units is needed to check this because profile is missing this. Should be added to profile structure
					!campaign_heroes.Contains(a.c.id)
				)
				.Select(a => a.c.id)
				.Count();

			// Once the count reaches the length of unlockOrder, no more unlocks are given.
			if (content.unlockOrder.Count <= lockedCount)
				return null;
				
			// Example: with 3 qualifying units unlocked, unlockOrder[3].throws must be reached
			// before a hero is granted.
			var neededThrows = content.unlockOrder[lockedCount].throws;
			if (unlocks >= neededThrows)
			{
				// Walks the whole order from the start, not from the current step. Each step
				// offers one token, chosen by unlock_preset modulo its token count, and the first
				// token still locked wins. Example: preset 5 with 3 tokens picks index 2.
				for (int i = 0; i < content.unlockOrder.Count; i++)
				{
					var o = content.unlockOrder[i];
					var token = o.tokens[profile.unlock_preset % o.tokens.Count];
					if (lockedUnitBank.Contains(token))
					{
						return new Bundle
						{
							heroUnlocks = new List<string> { token }
						};
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Picks one reward category by weight and fills a single bundle with it.
		/// </summary>
		public static Bundle OpenSlot(Box.Slot slot, System.Random random, ServiceMessages.PlayerProfileData profile, MetaContentParser content)
		{
			Bundle bundle = new Bundle();
		
			float sum = slot.gems_p + slot.materials_p + slot.tokens_p +  slot.coinsEpic_p;

			// Thresholds stack in the order gems, tokens, materials, coins. Example: weights 10,
			// 60, 20, 10 give a sum of 100, and a raw roll of 45 lands in tokens.
			double raw = random.NextDouble() * sum;

			if (raw < slot.gems_p)
			{
				// The upper bound of Random.Next is exclusive, so the +1 makes the range
				// inclusive: gems 10 with range 2 gives 8 to 12.
				bundle.gems += random.Next(slot.gems - slot.gems_r, slot.gems + slot.gems_r + 1);
			}
			else if (raw < slot.gems_p + slot.tokens_p)
			{
				// A second weighted roll picks the token rarity with the same stacking method.
				float tokensSum = slot.commonTok_p + slot.rareTok_p + slot.epicTok_p;
				raw = random.NextDouble() * tokensSum;

				Rarity rarity = raw < slot.commonTok_p ? Rarity.Common : (raw < slot.commonTok_p + slot.rareTok_p ? Rarity.Rare : Rarity.Epic);

				// The candidate pool is the enabled, non clan-exclusive units of at least the
				// player's rank that the player already owns above level 0.
				var baseUnit = content.unitsData.Values
					.Where(t => t.clanExclusive == false &&
						        t.disabled == false &&
						        t.rank >= profile.pub.rank)
					.Join(profile.units.Where(unit => unit.level > 0), u => u.id, p => p.name, (u, p) => { return u; });

				var candidate_tokens = baseUnit.Where(u => u.rarity == rarity);
				
				// If the rolled rarity has no candidates, the pool falls back to Common, then
				// Rare, then Epic, and finally to any enabled, non-exclusive unit.
				if (!candidate_tokens.Any())
				{
					candidate_tokens = baseUnit.Where(u => u.rarity == Rarity.Common);
					if (!candidate_tokens.Any())
					{
						candidate_tokens = baseUnit.Where(u => u.rarity == Rarity.Rare);
						if (!candidate_tokens.Any())
						{
							candidate_tokens = baseUnit.Where(u => u.rarity == Rarity.Epic);
							if (!candidate_tokens.Any())
							{
								candidate_tokens = content.unitsData.Values.Where(t => t.clanExclusive == false && t.disabled == false);	
							}
						}
					}
				}

				var token = new Token();
				token.id = candidate_tokens.ElementAtChecked(random.Next()).id;

				// Quantity is the rolled count times the rank multiplier, divided by the worth of
				// the rolled rarity. The divisor follows the roll even when a fallback pool was
				// used. Example: 10 × 1.5 / 5 = 3.
				float quantity = random.Next(slot.tokens - slot.tokens_r, slot.tokens + slot.tokens_r + 1);

				quantity *= content.ranks[profile.pub.rank.ToString()].gacha_token_multiplier;

				switch (rarity)
				{
					case Common.Rarity.Common:
						quantity /= content.Globals.GetFloat("TOKEN_WORTH_COMMON");
						break;

					case Common.Rarity.Rare:
						quantity /= content.Globals.GetFloat("TOKEN_WORTH_RARE");
						break;

					case Common.Rarity.Epic:
						quantity /= content.Globals.GetFloat("TOKEN_WORTH_EPIC");
						break;
				}

				// After rounding, the result is kept at 1 or more, so a small roll still gives one
				// token.
				token.quantity = Math.Max(1, (int)Math.Round(quantity, 0));

				bundle.tokens.Add(token);
				
			}
			else if (raw < slot.gems_p + slot.tokens_p + slot.materials_p)
			{
				
				// Picks a material by position: random.Next() modulo the dictionary's entry count.
				var material = content.materials.ElementAt(random.Next() % content.materials.Count).Value.Copy();
				
				material.quantity = random.Next(slot.materials - slot.materials_r, slot.materials + slot.materials_r + 1);

				bundle.materials.Add(material);

			}
			else // RaW < sum
			{
				// Epic clan coins use the slot's fixed amount, with no random range.
				var coins = new ClanCoins
				{
					type = "coinEpic",
					value = slot.coinsEpic
				};

				bundle.clanCoins.Add(coins);
			}

			return bundle;
		}

		/// <summary>
		/// Builds a guaranteed box in this order: the main token of the box, then minor token
		/// slots, then material slots. A hero unlock can be added at the front afterwards.
		/// </summary>
		static List<Bundle> OpenGuaranteedBox(ServiceMessages.PlayerProfileData profile, MetaContentParser metacontent, System.Random random)
		{
			List<Bundle> reward = new List<Bundle>();
			Bundle bundle;
			List<string> excluded = new List<string>();

			// Id and tier come from the queued gacha, set at purchase time, not from the profile's
			// current guaranteed box.
			int id = profile.gachas[0].guaranteed_id;
			int tier = profile.gachas[0].guaranteed_tier;
	
			// cases where the box is corrupted.
			if (!metacontent.guaranteedboxes.ContainsKey(id.ToString()))
			{
				return new List<Bundle>();
			}
			GuaranteedBox box = metacontent.guaranteedboxes[id.ToString()];
			
			reward.Add(GuaranteedToken(random, box, tier, profile, metacontent));

			// The tier's total is split evenly across its slots by integer division: 10 tokens
			// over 3 slots gives 3 per slot, and the remainder is dropped.
			int quantity = box.tiers[tier].tokens;
			int range = box.tiers[tier].tokens_r;
			int slots = box.tiers[tier].tokens_slots;

			for (int i = 0; i < slots; i++)
			{	
				// Adds the id of the most recently added token to the exclusion list, so each
				// minor token differs from the main token and from earlier slots.
				excluded.Add(reward.ElementAt(reward.Count - 1).tokens.ElementAt(0).id);

				bundle = GuaranteedMinorToken(quantity / slots, range, random, profile, metacontent, excluded);
				// A null result means no common candidate is left, so the remaining token slots
				// are skipped.
				if (bundle == null)
					break; //some box configuration had the token slots missing in the file

				reward.Add(bundle);
			}
			
			quantity = box.tiers[tier].materials;
			range = box.tiers[tier].materials_r;
			slots = box.tiers[tier].materials_slots;
			
			for (int i = 0; i < slots; i++)
			{			
				bundle = GuaranteedMaterials(quantity / slots, range, random, profile, metacontent);
				if (bundle == null)
					break;
				
				reward.Add(bundle);
			}

			
			reward = Bundle.Pack(reward).Unpack();

			//add the initial block available for the token of the guaranted box - calculated in calculateGuaranteedBoxes method and set in new box function -
			var guaranteedHeroLocked = metacontent.unitsData.Values.Where(u => u.id == box.token).FirstInOrder(u => u.order);
			
			if (guaranteedHeroLocked != null && profile.units.Any(u => u.level < 1 && u.name == guaranteedHeroLocked.id))
			{
				reward.Insert(0, new Bundle
				{
					heroUnlocks = new List<string> { box.token }
				});
			}
			
			return reward;
		}
		
		/// <summary>
		/// Grants the box's fixed token. Its amount is the tier's guaranteed count plus or minus
		/// its range, scaled by the rank multiplier and rounded, with a minimum of 1.
		/// </summary>
		static Bundle GuaranteedToken(System.Random random, GuaranteedBox box, int box_tier, PlayerProfileData profile, MetaContentParser content)
		{
			Bundle bundle = new Bundle();

			int quantity = box.tiers[box_tier].guaranteed;
			int range = box.tiers[box_tier].guaranteed_r;
			
			var amount = new Token();
			
			amount.id = box.token;
			
			float actual_quantity = random.Next(quantity - range, quantity + range + 1);
			actual_quantity *= content.ranks[profile.pub.rank.ToString()].gacha_token_multiplier;
			amount.quantity = Math.Max(1, (int)Math.Round(actual_quantity, 0));
			bundle.tokens.Add(amount);
			
			return bundle;
		}
		
		static Bundle GuaranteedMinorToken(int quantity, int range, System.Random random, PlayerProfileData profile, MetaContentParser content, List<string> excluded_tokens)
		{
			Bundle bundle = new Bundle();

			// Candidates come from units the player has unlocked. If more tokens are excluded than
			// there are unlocked units, every profile unit is allowed instead.
			IEnumerable<ServiceMessages.Unit> unlockedUnits = profile.units.Where(u => u.level > 0);

			if (excluded_tokens.Count > unlockedUnits.Count())
				unlockedUnits = profile.units;

			// Only Common units that are not yet excluded and have non-empty ids qualify.
			IEnumerable<string> candidate_tokens = content.unitsData.Values
				.Where(u => unlockedUnits.Select(inner => inner.name).Contains(u.id) && u.rarity == Rarity.Common)
				.Select(u => u.id)
				.Except(excluded_tokens)
				.Distinct()
				.Where(t => !string.IsNullOrEmpty(t));
			
			if(candidate_tokens.Count() == 0)
			{
				return null;
			}
			
			var amount = new Token();
			
			amount.id = candidate_tokens.ElementAt(random.Next() % candidate_tokens.Count());
			float actual_quantity = random.Next(quantity - range, quantity + range + 1);

			actual_quantity *= content.ranks[profile.pub.rank.ToString()].gacha_token_multiplier;
			amount.quantity = Math.Max(1, (int)Math.Round(actual_quantity,0));

			bundle.tokens.Add(amount);
			
			return bundle;
			
		}
		
		/// <summary>
		/// Like the materials branch of OpenSlot, but the amount comes from the guaranteed tier's
		/// share and range.
		/// </summary>
		static Bundle GuaranteedMaterials(int quantity, int range, System.Random random, PlayerProfileData profile, MetaContentParser content)
			{
			Bundle bundle = new Bundle();
			
			var material = content.materials.ElementAt(random.Next() % content.materials.Count).Value.Copy();
			
			material.quantity = random.Next(quantity - range, quantity + range + 1);
			
			bundle.materials.Add(material);
			
			return bundle;
			
		}


		/// <summary>
		/// Returns false only when a temporal offer is outside its window or a free box is still on
		/// cooldown.
		/// </summary>
		public static bool Purchase(string id, PlayerProfileData playerProfile, MetaContentParser content)
		{
			// IMPORTANT: we must check that the player is allowed to perform the purchase. eg: gems >= game.body.cost
			var item = content.shopItems[id];

			if (item.type == ShopItem.Type.temporal_offer)
			{
				// An end_date left at MinValue means the offer has no end date.
				if (item.end_date != DateTime.MinValue && item.end_date < DateTime.UtcNow)
				{
					return false;
				}

				if (item.start_date > DateTime.UtcNow)
				{
					return false;
				}

				// A non-zero timer also closes the offer that many seconds after start_date.
				if (item.timer != 0)
				{
					TimeSpan counter = new TimeSpan(0, 0, item.timer);

					if ((item.start_date + counter) < DateTime.UtcNow)
					{
						return false;
					}
				}
			}
			

			if (item.type == ShopItem.Type.free)
			{
				// The claim time is stamped before the box is queued, which restarts the cooldown.
				if (CanClaimFreeBox(playerProfile, item))
				{
					playerProfile.last_free_gacha = DateTime.UtcNow;
					AddItem(playerProfile, content, item);
				}
				else
				{
					return false;
				}
			}
			else
			{
				// Guaranteed items cost the price of the profile's current guaranteed box at its
				// current tier; other items use their listed cost.
				int itemCost = item.type == ShopItem.Type.guaranteed ? 
					content.guaranteedboxes.Values.Where(u => u.id == playerProfile.guaranteed_box.id).Select(u => u.tiers[playerProfile.guaranteed_box.tier]).FirstOrDefault().cost : 
					item.cost;

				// Gems are charged and the item queued only when the balance covers the cost.
				if (playerProfile.gems >= itemCost)
				{
					Profile.SubstractGems(playerProfile, itemCost, "Spend_Buy_Gacha_" + item.box_id);
					AddItem(playerProfile, content, item);
				}
			}
			return true;
		}

		static void AddItem(ServiceMessages.PlayerProfileData playerProfile, MetaContentParser content, ShopItem item)
		{
			//note: a gacha is a order to open a box with 3 throws at once. 3 gachas = 9 throws !!
			var gacha = new ServiceMessages.Gacha
			{
				type = item.box_id
			};

			// The current guaranteed id and tier are copied onto the gacha before the box is
			// rerolled. Reversing this order would give the buyer the new box instead of the one
			// they paid for.
			if (item.type == ShopItem.Type.guaranteed)
			{
				gacha.guaranteed_id = playerProfile.guaranteed_box.id;
				gacha.guaranteed_tier = playerProfile.guaranteed_box.tier;
				changeGuaranteedBox(playerProfile, content, false);
			}

			Profile.Add(gacha, playerProfile, "Purchase_" + gacha.type);
		}

		/// <summary>
		/// The cooldown counts from the last free claim; item.timer is in seconds.
		/// </summary>
		static bool CanClaimFreeBox(ServiceMessages.PlayerProfileData playerProfile, ShopItem item)
		{
			var elapsed = DateTime.UtcNow - playerProfile.last_free_gacha;

			if (elapsed.TotalSeconds >= item.timer)
			{
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// Rerolls the profile's guaranteed box. With checkTimer, a box that is set (id not 0) and
		/// not yet expired is kept, and false is returned.
		/// </summary>
		public static bool changeGuaranteedBox(ServiceMessages.PlayerProfileData playerProfile, MetaContentParser content, bool checkTimer = true)
		{
			//The guaranteed box is in a null state -> this happens only when profile is new created.
			if (playerProfile.guaranteed_box == null)
			{
				return false;
			}
			
			if (checkTimer && playerProfile.guaranteed_box.id != 0 && !ExpiredGuaranteedBox(playerProfile, content))
			{
				return false;
			}
			
			System.Random randomizer = new System.Random();
			
			// A box is valid when its token unit is enabled, not clan exclusive, owned above level
			// 0, and the player's rank is at most the unit's rank plus the box's rank_offset.
			var validIds = content.guaranteedboxes.Values
				.Join(content.unitsData.Values, //inner join of dyno profile data with unit bank some fields may be removed and added in parsers
				      g => g.token, //profile.unit.name = unit.bank.id	
				      c => c.id,
				      (g, c) => new { g, c }) //select
								  	.Where(a => !a.c.disabled && // all profile data and unit bank as obj.p and obj.c
					               	playerProfile.pub.rank <= (a.c.rank + a.g.rank_offset) &&
					               	!a.c.clanExclusive &&
					                		playerProfile.units.First(u => u.name == a.g.token).level > 0
				              	)
				      .Select(a => a.g.id);
							
			
			var count = validIds.Count();
			int id = 0;
			
			// Rerolls until the id differs from the current one, unless only one valid box exists.
			do
			{
				id = validIds.ElementAt(randomizer.Next(count));
			}while(id == playerProfile.guaranteed_box.id && count > 1);
			
			// The tier count comes from the first box and is used for every box; the tier is
			// rerolled in the same way.
			var tierCount = content.guaranteedboxes.First().Value.tiers.Count;
			
			int tier = 0;

			do
			{
				tier = randomizer.Next(tierCount);
			}while(tier == playerProfile.guaranteed_box.tier && tierCount > 1);
			
			
			int image = randomizer.Next(content.guaranteedboxes[id.ToString()].images.Count);
			
			playerProfile.guaranteed_box.id = id;
			playerProfile.guaranteed_box.tier = tier;
			playerProfile.guaranteed_box.image = image;
			playerProfile.guaranteed_box.started = DateTime.UtcNow;

			return true;
		}
		
		/// <summary>
		/// The lifetime is the timer of the first guaranteed-type shop item, in seconds. The box
		/// expires once started plus that time is in the past.
		/// </summary>
		static bool ExpiredGuaranteedBox(PlayerProfileData playerProfile, MetaContentParser content)
		{
			//get the timer element in the shopitem type guaranteed line.
			//Be aware file name is shopItem but element is Box
			int expireTime = content.shopItems.Values.Where(u => u.type == ShopItem.Type.guaranteed).Select(u => u.timer).ElementAt(0);
			var started = playerProfile.guaranteed_box.started;
			TimeSpan timeleft = new TimeSpan(0, 0, expireTime);
			
			if (started + timeleft < DateTime.UtcNow)
				return true;
			
			return false;
		}

		/// <summary>
		/// Drops queued gachas whose type is empty or has no entry in content.boxes.
		/// </summary>
		public static void Sanitize(ServiceMessages.PlayerProfileData playerProfile, MetaContentParser content)
		{
			playerProfile.gachas.RemoveAll(g => string.IsNullOrEmpty(g.type) || !content.boxes.ContainsKey(g.type));
		}
	}
	
}
