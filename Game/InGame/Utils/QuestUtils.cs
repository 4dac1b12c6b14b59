using System;
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;
using UnityEngine;

namespace InGame.Utils
{
	/// <summary>
	/// Texts and icons of mission and achievement cards: the objective with its arguments, the
	/// progress of a stage, the reward icon, the header art and the time until the next mission.
	/// </summary>
	public static class QuestUtils
	{
		public const string MISSIONS_HEADER_PATH = "Missions/";
		public const string ICON_GEMS = "gems_sack_small";

		/// <summary>
		/// Localises the objective text and fills {0}, {1}, {2} with the arguments; an argument
		/// that is itself a text id ("TID_...") is localised first.
		/// </summary>
		public static string BakeConditionText(string text, List<string> textArgs)
		{
			if (textArgs == null || textArgs.Count == 0)
				return LocUtils.Localize(text);

			string[] args = textArgs.Select(a => a.StartsWith("TID_") ? LocUtils.Localize(a) : a).ToArray();
			return LocUtils.Localize(text, args);
		}

		/// <summary>
		/// "done/goal" over the stage's conditions: each condition counts its score, capped at its
		/// repeat count. For example 3 wins of 5 gives "3/5".
		/// </summary>
		public static string DisplayProgress(QuestStage progress, Model.Quest.Stage stage)
		{
			int done = 0;
			int goal = 0;
			foreach (var condition in stage.conditions)
			{
				int repeat = condition.repeat;
				goal += repeat;
				var p = progress.conditions.FirstOrDefault(c => c.id == condition.id);
				if (p != null)
					done += Math.Min(Model.Quests.GetQuestScore(condition.eval_last, p), repeat);
			}
			return done + "/" + goal;
		}

		/// <summary>
		/// The sprite of the first box of the reward, else the gems icon when it gives gems, else
		/// no sprite.
		/// </summary>
		public static string getGachaIcon(Bundle bundle)
		{
			if (bundle.gachas.Count > 0)
				return Lanes.Content.Boxes[bundle.gachas[0].type].image;
			if (bundle.gems > 0)
				return ICON_GEMS;
			return string.Empty;
		}

		public static Sprite GetMissionsHeader(string icon)
		{
			return Resources.Load<Sprite>(MISSIONS_HEADER_PATH + icon);
		}

		/// <summary>
		/// Time left of a period of hours that started at timestamp; an ended period shows zero.
		/// </summary>
		public static string getRemainingTime(float hours, string timestamp, DateTime now)
		{
			TimeSpan remaining = Utils.GetRemainingTime(hours, timestamp, now);
			if (remaining < TimeSpan.Zero)
				remaining = TimeSpan.Zero;
			return remaining.FormatLocalize();
		}
	}
}
