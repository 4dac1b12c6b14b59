/*
 * Tracks the points one player's side earns for damaging and destroying enemy objects. Points come
 * from simulation globals looked up by key on each event, are added to a running total, and that
 * total is saved and restored through the game-object state snapshot.
 */
using Messages;
using UnityEngine;
namespace Common
{
	public class ScoreComponent : Component
	{
		private int score;

		public ScoreComponent()
		{
		}

		public override void Update(float deltaTime)
		{
		}

		public override void SetState(GameObjectState state)
		{
			score = state.scoreState.score;
		}

		public override void GetState(GameObjectState s)
		{
			s.scoreState = new ScoreComponentState();
			s.scoreState.score = score;
		}

		public int GetScore()
		{
			return score;
		}

		public void OnDamagedEnemyUnit(AttackContext context, float prevHP)
		{
			LivingComponent livingComp = context.enemy.LivingComponent;
			if (context.enemy.type == GameObjectType.Invoker && livingComp != null)
			{

				int maxHP = context.enemy.Stats.hp;
				if (prevHP > 0 && prevHP < maxHP)
				{
					// The invoker's max hp is split into INVOKER_SCORE_FRACTIONS equal integer
					// slices, and points are paid for every slice boundary crossed. For example,
					// max 1000 with 10 slices gives size 100; a hit from 450 to 180 drops slices
					// left from 4 to 1, paying 3 fractions.
					int fractionSize = maxHP/(int)context.simulation.globals.Get("INVOKER_SCORE_FRACTIONS");
					int prevFractionsLeft = (int)(prevHP / fractionSize);
					int currFractionsLeft = (int)(livingComp.health / fractionSize);
					// At zero health the current count is forced to -1, so the last slice also
					// pays out: from 50 to 0 the count goes 0 to -1, which is one fraction.
					if (livingComp.health <= 0)
					{
						currFractionsLeft = -1;
					}
					if (prevFractionsLeft > currFractionsLeft)
					{
						int fractionsDecrease = prevFractionsLeft - currFractionsLeft;

						int score =
							this.score
							+ fractionsDecrease * (int)context.simulation.globals.Get("SCORE_ON_INVOKER_FRACTION_DESTROY");
						this.score = score;

						SimulationEvent fractionDestroyEvent = new SimulationEvent();
						fractionDestroyEvent.type = "InvokerFractionDamaged";
						fractionDestroyEvent.target = context.enemy;
						context.simulation.DispatchEvent(fractionDestroyEvent);
					}
				}
			}
		}

		public void OnDestroyEnemyUnit(AttackContext context)
		{
			int points = PointsForUnit(context.enemy, context.simulation);

			score += points;
		}

		/// <summary>
		/// Only towers, minions and units are worth points; any other type returns 0. Units of type
		/// Unit4 use the titan key instead of the regular unit key.
		/// </summary>
		public static int PointsForUnit(GameObject killed, Simulation simulation)
		{
			int points = 0;
			switch (killed.type)
			{
				case GameObjectType.Tower:
					points = (int)simulation.globals.Get("SCORE_ON_TOWER_DESTROY");
					break;
				case GameObjectType.Minion:
					points = (int)simulation.globals.Get("SCORE_ON_MINION_DESTROY");
					break;
				case GameObjectType.Unit:
					points = (int)simulation.globals.Get(killed.unitType == UnitType.Unit4 ? "SCORE_ON_TITAN_DESTROY" : "SCORE_ON_UNIT_DESTROY");
					break;
			}
			return points;
		}
	}
}
