/*
 * Holds event names for spectating battles and viewing users, plus the user id string that marks a
 * spectator.
 */
using UnityEngine;

namespace Model
{
	public class Spectator
	{
		// Events
		public const string BATTLE_DETAILS = "Spectator.BattleDetails";
		public const string BATTLE_DETAILS_ANSWER = "Spectator.BattleDetailsAnswer";
		public const string JOIN_USER_BATTLE = "Spectator.JoinUserBattle";
		public const string BATTLE_NOT_FOUND = "Spectator.BattleNotFound";
		public const string VIEW_USER = "Spectator.ViewUser";

		// Constants
		public const string SPECTATOR_USER_ID = "spectator";
	}
}
