/*
 * Serves as the base for pickups that a unit claims. Activate hands the object to the claimer's
 * team and owner and announces it to the view. It then either charges its own powerup for the
 * claimer's player, marking it to die afterwards, or removes the object at once through
 * GameUtils.OnUnitDied with no attacker. The claim flag and claimer id are saved with the state,
 * and subclasses restore their own fields through SetStateImpl.
 */
using System.Collections.Generic;
using Messages;
using UnityEngine;

namespace Common
{
    public abstract class BonusComponent : Component
    {
        protected bool claimed { get; private set; }
        protected int claimerId;
        protected Simulation simulation;
        protected GameObject gameObject;
        public BonusComponent(Simulation simulation, GameObject gameObject)
        {
            this.simulation = simulation;
            this.gameObject = gameObject;
        }
        public bool Claimed { get { return claimed; } }

        /// <summary>
        /// When this object has a PowerupComponent, the claimer must have one too, since its
        /// playerId is copied over.
        /// </summary>
        protected void Activate(GameObject claimer, Dictionary<string, float> viewParameters = null)
        {
            claimed = true;
            claimerId = claimer.gameObjectId;
            gameObject.team = claimer.team;
            gameObject.owner = claimer.owner;
            
            gameObject.DispatchEvent(new ViewEventArgs 
            { 
                type = "OnViewBonusActivate", 
                target = claimer,
                powerType = PowerType.Active,
                position = gameObject.posx,
                lane = gameObject.lane,
                parameters = viewParameters
            });
            
            PowerupComponent powerup = gameObject.PowerupComponent;
            if (powerup != null)
            {
                powerup.playerId = claimer.PowerupComponent.playerId;
                powerup.Charge(PowerType.Active);
                powerup.mustDieAfterPowerup = true;
            }
            else
            {
                GameUtils.OnUnitDied(new AttackContext(null, gameObject, simulation, new Messages.HitParams(), null));
            }
        }

        protected virtual void SetStateImpl(GameObjectState s) {}
        protected virtual void GetStateImpl(GameObjectState s) {}
        
        /// <summary>
        /// Base fields are restored first, then subclasses read their own.
        /// </summary>
        public override void SetState(GameObjectState s)
        {
            claimed = s.bonusState.claimed;
            claimerId = s.bonusState.claimerId;
            SetStateImpl(s);
        }
        public override void GetState(GameObjectState s)
        {
            s.bonusState = new BonusComponentState();
            s.bonusState.claimed = claimed;
            s.bonusState.claimerId = claimerId;
        }
        /// <summary>
        /// The default absorbs nothing: both damage outputs are zero.
        /// </summary>
        internal virtual void OnAttacked(AttackContext context, out float damageDone, out float magicDamageDone)
        {
            damageDone = 0;
            magicDamageDone = 0;
        }
    }
}
