/*
 * Manages a fixed row of reward-box slots. A slot whose id is EMPTY is free; any other id is a
 * position in the content's box cycle, which names the box and gives its countdown and image. A
 * new box takes the first free slot and advances a cycle pointer that wraps around. A box opens
 * either when its countdown runs out, with only one countdown running at a time, or when the
 * player pays gems for the time left; either way it grants a gacha of the box's type and frees the
 * slot.
 */
using System;
using System.Linq;
using ServiceMessages;
using Lanes;

namespace Model
{
	using SlotBox = ServiceMessages.SlotBox;
	public class SlotBoxes
	{
		// Events
		public const string START_COUNTING_DOWN = "SlotBoxStartingCountingDown";
		public const string CLAIM = "SlotBoxClaim";
		public const string PAY_TO_UNLOCK = "SlotBoxPayToUnlock";
		public const string POPUP_SLOTS_FULL = "SlotBoxPopupFull";

		// Constants
		public const int EMPTY = -1;

		/// <summary>
		/// Creates the slots on first use with the cycle pointer at 0, then trims or pads the list
		/// to the configured count. Trimming drops slots from the end: 5 slots with a count of 3
		/// lose the last two, along with any boxes in them.
		/// </summary>
		public static void Validate(PlayerProfileData profile, MetaContentParser content)
		{
			// Check if profile has been loaded and has slot boxes
			int num_slots = content.Globals.GetInt("SLOT_BOXES_NUMBER", 3);
			if (profile.slot_boxes == null)
			{
				profile.slot_boxes = new ServiceMessages.SlotBoxes();
				profile.slot_boxes.last_order = 0;
				AddBoxes(profile, num_slots);
			}

			// Check possible inconsistencies
			if (profile.slot_boxes.boxes.Count > num_slots)
				profile.slot_boxes.boxes.RemoveRange(num_slots, profile.slot_boxes.boxes.Count - num_slots);
			if (profile.slot_boxes.boxes.Count < num_slots)
				AddBoxes(profile, num_slots - profile.slot_boxes.boxes.Count);
		}

		private static void AddBoxes(PlayerProfileData profile, int num)
		{
			for (int i = 0; i < num; i++)
			{
				SlotBox box = new SlotBox();
				box.id = EMPTY;
				box.countdown = DateTime.MinValue;
				profile.slot_boxes.boxes.Add(box);
			}
		}

		public static void AddNewBox(PlayerProfileData profile, MetaContentParser content)
		{
			AddNewBox(profile.slot_boxes, content);
		}

		/// <summary>
		/// Returns null, with the pointer unchanged, when no slot is free. Example: with cycle keys
		/// "0" to "9" and the pointer at 9, the box gets id 9 and the pointer wraps to
		/// BOX_ORDER_INDEX_LOOP because "10" is not a key.
		/// </summary>
		public static SlotBox AddNewBox(ServiceMessages.SlotBoxes slot_boxes, MetaContentParser content)
		{
			SlotBox box = GetBox(slot_boxes, EMPTY);
			if (box == null)
				return null;
			box.id = slot_boxes.last_order;
			box.countdown = DateTime.MinValue;
			slot_boxes.last_order++;
			if (!content.boxesCycles.Keys.Contains(slot_boxes.last_order.ToString()))
				slot_boxes.last_order = content.Globals.GetInt("BOX_ORDER_INDEX_LOOP", 0);
			return box;
		}

		public static int GetBoxFreeSlot(ServiceMessages.SlotBoxes slot_boxes)
		{
			SlotBox box = GetBox(slot_boxes, EMPTY);

			// Returns a slot index, not a box id; EMPTY doubles as the result when no slot is
			// free.
			if (box == null)
				return EMPTY;

			return slot_boxes.boxes.IndexOf(box);
		}

		public static void StartCountingDown(ServiceMessages.SlotBoxes slot_boxes, MetaContentParser content, DateTime now, int box_id)
		{
			// Only one box can count down at a time
			if (AnyBoxCountingDown(slot_boxes, now))
				return;

			SlotBox box = GetBox(slot_boxes, box_id);

			if (box == null)
				return;

			// The countdown ends at now plus the box's countdown value, read as seconds.
			box.countdown = now.AddSeconds(LockedTime(content, box_id));
		}

		/// <summary>
		/// Returns 0 when the cycle position is not in the content.
		/// </summary>
		public static double LockedTime(string box_id, MetaContentParser content)
		{
			if (!content.boxesCycles.ContainsKey(box_id))
				return 0;

			string box_name = content.boxesCycles[box_id].box_name;

			return content.boxes[box_name].countdown;
		}

		public static string GetBoxImage(string box_id, MetaContentParser content)
		{
			if (!content.boxesCycles.ContainsKey(box_id))
				return string.Empty;

			string box_name = content.boxesCycles[box_id].box_name;

			return content.boxes[box_name].image;
		}

		// From MetaContentParser data
		public static double LockedTime(MetaContentParser content, int box_id)
		{
			// Get the name of the box
			string box_name = GetBoxName(content, box_id);

			return content.boxes[box_name].countdown;
		}

		public static bool AnyBoxCountingDown(ServiceMessages.SlotBoxes slot_boxes, DateTime now)
		{
			// A box counts as running only while its end time is still ahead of now, so unstarted
			// boxes (MinValue) and finished ones do not count.
			return slot_boxes.boxes.Count(b => b.countdown > now) != 0;
		}

		public static bool CanClaim(PlayerProfileData profile, DateTime now, int box_id)
		{
			SlotBox box = GetBox(profile, box_id);
			if (box == null)
				return false;
			
			return CanClaim(box, now);
		}

		/// <summary>
		/// A box whose countdown never started (MinValue) also passes this test.
		/// </summary>
		public static bool CanClaim(SlotBox box, DateTime now)
		{
			return box.countdown < now;
		}

		public static void Claim(PlayerProfileData profile, MetaContentParser content, DateTime now, int box_id)
		{
			if (!CanClaim(profile, now, box_id))
				return;

			AddEarntBox(profile, content, box_id);
			SetSlotFree(profile, box_id);
		}

		public static void SetSlotFree(PlayerProfileData profile, int box_id)
		{
			SlotBox box = GetBox(profile, box_id);
			SlotFree(box);
		}

		public static void SlotFree(SlotBox box)
		{
			box.countdown = DateTime.MinValue;
			box.id = EMPTY;
		}

		/// <summary>
		/// Grants a gacha whose type is the box name for this cycle position; an unknown position
		/// grants nothing.
		/// </summary>
		public static void AddEarntBox(PlayerProfileData profile, MetaContentParser content, int box_id)
		{
			string box_name = GetBoxName(content, box_id);
			if (!string.IsNullOrEmpty(box_name))
			{
				ServiceMessages.Gacha gacha = new ServiceMessages.Gacha();
				gacha.type = box_name;
				Profile.Add(gacha, profile, "Earn_Slot_Box" + box_name);
			}
		}

		public static SlotBox GetBox(PlayerProfileData profile, int box_id)
		{
			return GetBox(profile.slot_boxes, box_id);
		}

		public static SlotBox GetBox(ServiceMessages.SlotBoxes slot_boxes, int box_id)
		{
			return slot_boxes.boxes.Where(b => b.id == box_id).FirstOrDefault();
		}

		public static bool AnyBoxFree(ServiceMessages.SlotBoxes slot_boxes)
		{
			return slot_boxes.boxes.Count(b => b.id == EMPTY) != 0;
		}

		public static int NumUsedSlots(ServiceMessages.SlotBoxes slot_boxes)
		{
			return slot_boxes.boxes.Count(b => b.id != EMPTY);
		}

		public static string GetBoxName(MetaContentParser content, int box_id)
		{
			if (!content.boxesCycles.ContainsKey(box_id.ToString()))
				return string.Empty;
			
			return content.boxesCycles[box_id.ToString()].box_name;
		}

		public static int CostToUnlock(MetaContentParser content, double seconds)
		{
			// The price is 1 plus the seconds times the TIMEBOX_GEMS_PER_MIN global, truncated by
			// the int cast: 600 seconds at 0.05 gives 1 + 30 = 31 gems, and 0 seconds gives 1.
			return (int)(1 + seconds * content.Globals.GetFloat("TIMEBOX_GEMS_PER_MIN"));
		}

		public static int CostToUnlock(ServiceMessages.SlotBoxes slot_boxes, MetaContentParser content, int box_id, DateTime now)
		{
			return CostToUnlock(GetBox(slot_boxes, box_id), content, now);
		}

		public static int CostToUnlock(SlotBox box, MetaContentParser content, DateTime now)
		{
			double seconds = (box.countdown - now).TotalSeconds;
			return CostToUnlock(content, seconds);
		}

		public static void PayToUnlock(PlayerProfileData profile, MetaContentParser content, DateTime now, int box_id)
		{
			if (box_id == EMPTY)
				return;
			
			// Get the cost in gems
			SlotBox box = GetBox(profile, box_id);
			if (box == null)
				return;
			
			// Get cost
			int cost = 0;
			// There are three cases. An unstarted box is priced on its full countdown from the
			// content, a running box on its time left, and a finished box keeps a cost of 0, so
			// Pay then grants it for free.
			if (box.countdown == DateTime.MinValue)
			{
				// Box hasn't start counting down
				double seconds = LockedTime(box_id.ToString(), content);
				cost = CostToUnlock(content, seconds);
			}
			else if (!CanClaim(box, now))
			{
				// There's still time left
				cost = CostToUnlock(box, content, now);
			}

			// Pay
			Pay(profile, content, cost, box_id);
		}

		/// <summary>
		/// With too few gems nothing happens and the box stays in its slot.
		/// </summary>
		public static void Pay(PlayerProfileData profile, MetaContentParser content, int cost, int box_id)
		{
			// If it can be payed, substract from pocket and claim the box
			if (profile.gems >= cost)
			{
				Profile.SubstractGems(profile, cost, "Spend_SlotBox_" + box_id.ToString());
				AddEarntBox(profile, content, box_id);
				SetSlotFree(profile, box_id);
			}
		}

		public static void PopupSlotFull(PlayerProfileData profile)
		{
			profile.slot_boxes.info_full_shown = true;
		}
	}
}
