/*
 * Gives a unit a shield pool that absorbs incoming damage before it reaches health, and then
 * regenerates. Start fills the pool from the unit's stats. Each absorbed hit restarts a regen
 * delay. Update refills the pool once that delay has run out.
 */
using Messages;
using UnityEngine;
namespace Common
{
	public class ShieldComponent : Component
	{
		GameObject minion;

		public float shield;
		float cooldown;

		public ShieldComponent(GameObject minion)
		{
			this.minion = minion;
		}

		public override void Start()
		{
			shield = minion.Stats.shield;
		}

		public override void Update(float deltaTime)
		{
			UnitStats stats = minion.Stats;
			float maxShield = stats.shield;
			if(stats.shield_regen > 0)
			{
				// The cooldown keeps counting down every frame, including below zero. Regen only
				// starts once it reaches zero and is capped at the unit's current max shield.
				if((cooldown -= deltaTime) <= 0)
				{
					if(shield < maxShield)
					{
						shield += stats.shield_regen*deltaTime;
						if(shield > maxShield)
						{
							shield = maxShield;
						}
					}
				}
			}
		}

		public override void SetState(GameObjectState state)
		{
			cooldown = state.shieldState.cooldown;
			shield = state.shieldState.shield;
		}

		public override void GetState(GameObjectState s)
		{
			s.shieldState = new ShieldComponentState();
			s.shieldState.cooldown = cooldown;
			s.shieldState.shield = shield;
		}

		public void OnAttacked(AttackContext context)
		{
			// Physical damage is absorbed first and magic damage gets whatever shield is left.
			// Shield-piercing hits skip the shield entirely.
			if(shield > 0 && !context.hitParams.shield_piercing)
			{
				Absorb(ref context.hitParams.damage);
				Absorb(ref context.hitParams.magic_damage);
			}
		}

		void Absorb(ref float damage)
		{
			// Absorbs as much as the shield holds and returns the overflow through the ref. For
			// example, a shield of 30 hit for 50 ends at 0 and passes 20 damage on. Every absorbed
			// hit resets the regen delay.
			shield -= damage;
			damage = 0;
			this.cooldown = minion.Stats.shield_regen_time;
			if(shield < 0)
			{
				damage = -shield;
				shield = 0;
			}
		}
	}
}
