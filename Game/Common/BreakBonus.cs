/*
 * Gives a bonus object one hit-point pool per team, each starting at hp: red attacks drain only
 * redHP and blue attacks only blueHP. OnDeath is passed to GameUtils.DoDamage as the callback and
 * activates the bonus for the attacker. Both pools travel through the bonusState values, and once
 * claimed the bonus takes no more damage.
 */
using Messages;

namespace Common
{
	/// <summary>
	/// Bonus: breaker, when HP depletes can be claimed by the team which attacks the last.
	/// </summary>
	public class BreakBonus : BonusComponent
	{
		/// <summary>
		/// hp is the starting value and is not part of the serialized state.
		/// </summary>
		private float hp, redHP, blueHP;

		public BreakBonus(GameObject gameObject, Simulation simulation, float hp): base(simulation, gameObject)
		{
			this.hp = hp;
			this.redHP = hp;
			this.blueHP = hp;
		}
			
		public float Hp { get { return hp; } }
		public float RedHP { get { return redHP; } }
		public float BlueHP { get { return blueHP; } }

		public override void Update (float deltaTime)
		{
		}

		protected override void SetStateImpl (Messages.GameObjectState s)
		{
			// value1 holds red's remaining pool and value2 blue's, matching GetStateImpl.
			s.bonusState.value1 = redHP;
			s.bonusState.value2 = blueHP;
		}

		protected override void GetStateImpl (Messages.GameObjectState s)
		{
			redHP = s.bonusState.value1;
			blueHP = s.bonusState.value2;
		}

		internal override void OnAttacked (AttackContext context, out float damageDone, out float magicDamageDone)
		{
			damageDone = 0;
			magicDamageDone = 0;
			if (claimed) {
				// Bonus does not take damage from that point.
				return;
			}

			// Attacks with no attacker, or from a team other than Red or Blue, deal nothing.
			if (context.attacker != null) {
				switch (context.attacker.team) {
					case PlayerTeam.Red:
						GameUtils.DoDamage (context, 0, 0, ref redHP, out damageDone, out magicDamageDone, OnDeath);
						break;
					case PlayerTeam.Blue:
						GameUtils.DoDamage (context, 0, 0, ref blueHP, out damageDone, out magicDamageDone, OnDeath);
						break;
				}
			}
		}

		private void OnDeath(AttackContext context)
		{
			// Negative pools are clamped to zero before the bonus is activated for the attacker
			// that dealt the final hit.
			if (redHP < 0)
				redHP = 0;

			if (blueHP < 0)
				blueHP = 0;

			Activate (context.attacker);
		}
	}
}
