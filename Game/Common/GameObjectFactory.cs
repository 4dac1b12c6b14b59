/*
 * Builds the game objects for one player from unit descriptions. Create takes the next id from a
 * GameObjectIdCounter, which can be shared with other factories. InternalRecreate then attaches
 * the components that fit the object type, sets team, spawn position and stats, applies spawn
 * modifiers and calls Start. Only after that does Create apply the caller's lane, parent and
 * optional position, hook up the view and dispatch OnViewStart. SetState and GetState read and
 * write the counter so the id sequence can be saved and restored.
 */
using Common;
using InGame.Utils;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Logger = Common.Logger;

namespace Common
{
    /// <summary>
    /// Game object factory.
    /// </summary>
    public class GameObjectFactory {

        private Simulation simulation;

        private Messages.PlayerConfig playerConfig;

        private GameObjectIdCounter counter;

        /// <summary>
        /// The counter object is kept, so ids drawn here also advance any other holder of the same
        /// counter.
        /// </summary>
        public GameObjectFactory(Simulation simulation, Messages.PlayerConfig playerConfig, ref GameObjectIdCounter counter)
        {
            this.simulation = simulation;
            this.playerConfig = playerConfig;
            this.counter = counter;
        }

        /// <summary>
        /// Each shortcut below falls back when playerConfig is null: team is the default
        /// PlayerTeam, id is -1, profileId is empty, the lists are new and empty, and the reload
        /// rate is 0.
        /// </summary>
        Messages.UnitDescription minion => playerConfig?.minion ?? null;
        PlayerTeam team => playerConfig != null ? playerConfig.connection.team : default(PlayerTeam);
        int id => playerConfig?.connection.id ?? -1;
        string profileId => playerConfig != null ? playerConfig.profile.id : string.Empty;
        List<Messages.Tier> tiers => playerConfig != null ? playerConfig.tiers : new List<Messages.Tier>();
        List<Messages.UnitDescription> units => playerConfig != null ? playerConfig.units : new List<Messages.UnitDescription>();
        float manaReloadRate => playerConfig?.leader.stats.mana_reload_rate ?? 0f;
        Messages.MinionSpawnInitialize minionSpawnInit => playerConfig?.minionSpawnInit ?? null;

        /// <summary>
        /// Create a gameobject from the specified unit description
        /// </summary>
        /// <param name="unitDescription">Unit description</param>
        public GameObject Create(Messages.UnitDescription unitDescription, int lane, int parentId = -1, float posx = float.MinValue)
        {
            GameObject gameObject = new GameObject(simulation);
            // The id is taken before any component is built.
            gameObject.gameObjectId = counter.Next(simulation, unitDescription, team);

            Logger.Log(string.Format("[#{4}] Created minion {0} at (L{2},{3})", gameObject.gameObjectId, gameObject.GetHashCode(), gameObject.lane, gameObject.posx, simulation.GetFrame()), Logger.Level.Medium);

            InternalRecreate(gameObject, unitDescription);
            
            // posx defaults to float.MinValue. Unless IsNoPos reports a real position, the
            // team-based spawn position set in InternalRecreate stays.
            if (!Simulation.IsNoPos(posx))
            {
                gameObject.posx = posx;
            }

            // Lane, parentId and a caller-given posx are set after InternalRecreate, so Start runs
            // before they are in place.
            gameObject.lane = lane;
            gameObject.parentId = parentId;

            ConnectView(gameObject, unitDescription);

            gameObject.DispatchEvent("OnViewStart", gameObject);

            return gameObject;
        }

        private void InternalRecreate(GameObject gameObject, Messages.UnitDescription description)
        {
            gameObject.owner = profileId;
            gameObject.StatsComponent = new StatsComponent(simulation, gameObject);

            // Components depend on type. A negative speed or attack_rate leaves out MoveComponent
            // or AttackComponent.
            switch (description.type)
            {
                case GameObjectType.Unit:
                case GameObjectType.Minion:
                case GameObjectType.Wall:
                    gameObject.LivingComponent = new LivingComponent(gameObject, simulation, description.stats.hp, description.stats.lifeTime, description.unitType);
                    if(description.stats.speed >= 0)
                        gameObject.MoveComponent = new MoveComponent(gameObject, simulation);
                    if(description.stats.attack_rate >= 0)
                        gameObject.AttackComponent = new AttackComponent(gameObject, simulation);
                    gameObject.PowerupComponent = new PowerupComponent(gameObject, simulation, description, id);
                    gameObject.ProjectileComponent = new ProjectileComponent(gameObject, simulation);
                    gameObject.ShieldComponent = new ShieldComponent(gameObject);
                    break;

                // Invokers get the tier, mana, summoner, minion spawner and score components, and
                // never a MoveComponent.
                case GameObjectType.Invoker:
                    gameObject.LivingComponent = new LivingComponent(gameObject, simulation, description.stats.hp, description.stats.lifeTime, description.unitType);
                    gameObject.TierComponent = new TierComponent(simulation, tiers, gameObject);
                    gameObject.ManaComponent = new ManaComponent(simulation, gameObject, description);
                    gameObject.SummonerComponent = new SummonerComponent(team, simulation, gameObject);
                    gameObject.MinionSpawnerComponent = new MinionSpawnerComponent(simulation, minion, tiers, id, team, minionSpawnInit);
                    if(description.stats.attack_rate >= 0)
                        gameObject.AttackComponent = new AttackComponent(gameObject, simulation);
                    gameObject.PowerupComponent = new PowerupComponent(gameObject, simulation, description, id);
                    gameObject.ProjectileComponent = new ProjectileComponent(gameObject, simulation);
                    gameObject.ShieldComponent = new ShieldComponent(gameObject);
                    gameObject.ScoreComponent = new ScoreComponent();
                    break;

                // Towers get no MoveComponent and no PowerupComponent.
                case GameObjectType.Tower:
                    gameObject.LivingComponent = new LivingComponent(gameObject, simulation, description.stats.hp, description.stats.lifeTime, description.unitType);
                    if(description.stats.attack_rate >= 0)
                        gameObject.AttackComponent = new AttackComponent(gameObject, simulation);
                    gameObject.ProjectileComponent = new ProjectileComponent(gameObject, simulation);
                    gameObject.ShieldComponent = new ShieldComponent(gameObject);
                    break;

                case GameObjectType.Mine:
                case GameObjectType.Pickup:
                case GameObjectType.ControlBonus:
                case GameObjectType.BreakBonus:
                    // Among these four types, only a Mine with hp of 0 or more gets a
                    // LivingComponent.
                    if(description.type == GameObjectType.Mine && description.stats.hp >= 0)
                        gameObject.LivingComponent = new LivingComponent(gameObject, simulation, description.stats.hp, description.stats.lifeTime, description.unitType);
                    gameObject.PowerupComponent = new PowerupComponent(gameObject, simulation, description, id);
                    // A ProjectileComponent is added only when the active or automatic action
                    // fires a projectile.
                    if ((description.active != null && description.active.action == ActionType.Projectile) || (description.automatic != null && description.automatic.action == ActionType.Projectile))
                        gameObject.ProjectileComponent = new ProjectileComponent(gameObject, simulation);
                    // A Mine gets no BonusComponent. A Pickup's bonus is created with
                    // PlayerTeam.None.
                    switch(description.type)
                    {
                        case GameObjectType.Pickup: 
                            gameObject.BonusComponent = new Pickup(gameObject, simulation, description.stats.range, PlayerTeam.None);
                            break;
                        case GameObjectType.ControlBonus:
                            gameObject.BonusComponent = new ControlBonus(gameObject, simulation, description.stats.range, description.stats.resistance);
                            break;
                        case GameObjectType.BreakBonus:
                            gameObject.BonusComponent = new BreakBonus(gameObject, simulation, description.stats.resistance);
                            break;
                    }
                    break;
            }

            // Any type with an automatic action gets an AutomaticComponent.
            if(description.automatic != null)
                gameObject.AutomaticComponent = new AutomaticComponent(gameObject, simulation, description.automatic);

            gameObject.type = description.type;
            gameObject.team = team;

            if (gameObject.type == GameObjectType.Invoker)
            {
                // Invokers sit invokerOffset in from their lane end: with laneLength 100 and
                // invokerOffset 5, Red is at -45 and Blue at 45. Any other team is at 0.
                gameObject.posx = gameObject.team == PlayerTeam.Red ? -simulation.globals.laneLength / 2 + simulation.globals.invokerOffset
                            : gameObject.team == PlayerTeam.Blue ? (simulation.globals.laneLength / 2) - simulation.globals.invokerOffset
                            : 0;
            }
            else
            {
                // Other objects start at the lane end, -50 or 50 in the same example.
                gameObject.posx = gameObject.team == PlayerTeam.Red ? -(simulation.globals.laneLength / 2)
                            : gameObject.team == PlayerTeam.Blue ? (simulation.globals.laneLength / 2)
                            : 0;
            }

            // The object gets a Copy() of the description's stats.
            gameObject.StatsComponent.SetStats(description.stats.Copy());

            // Units take modifiers from their team's first Invoker. The tier spawn modifier is
            // tagged with the invoker name plus "_tier" and the current tier. The summoner
            // modifiers are added untagged, only when the list is non-empty.
            if (description.type == GameObjectType.Unit)
            {
                GameObject invoker = simulation.GetObjectsByType(GameObjectType.Invoker, playerConfig.connection.team).FirstOrDefault();
                if (invoker != null && invoker.TierComponent != null)
                {
                    string tierSpawnModifier = invoker.TierComponent.GetSpawnModifier();
                    if (!string.IsNullOrEmpty(tierSpawnModifier))
                        gameObject.AddModifiers(StatsComponent.ParseModifiers(Parameter.Split(tierSpawnModifier)), invoker.Stats.name + "_tier" + invoker.TierComponent.GetCurrentTier());
                }

                if (invoker != null && invoker.SummonerComponent != null && invoker.SummonerComponent.Modifiers.Count > 0)
                {
                    gameObject.AddModifiers(invoker.SummonerComponent.Modifiers, string.Empty);
                }
            }

            // A spawnModifier applies to every type.
            if (!string.IsNullOrEmpty(description.spawnModifier))
            {
                var modifiers = Parameter.Split(description.spawnModifier);

                gameObject.AddModifiers(
                    StatsComponent.ParseModifiers(modifiers),
                    description.stats.name + "_spawnModifier");

                if (gameObject.LivingComponent != null)
                {
                    // The same split list also gives the unstoppable duration, which defaults to
                    // 0. It is applied only when positive and the object has a LivingComponent.
                    float unstoppableTime = Parameter.ParseFloat(modifiers, "unstoppable", 0);
                    if (unstoppableTime > 0)
                    {
                        gameObject.LivingComponent.Unstoppable(unstoppableTime, null);
                    }
                }
            }
            // Start runs after components, team, position, stats and modifiers are all set.
            gameObject.Start();
        }

        private void ConnectView(GameObject gameObject, Messages.UnitDescription unitDescription)
        {
            // No view is connected when the simulation is the authority or the application is not
            // playing. Otherwise it goes through GameManager.Instance, if there is one.
            if (simulation.IsAuthority)
                return;   
        
            if (!Application.isPlaying)
                return;

            GameManager manager = GameManager.Instance;
            if (manager)
                manager.ConnectView(gameObject, unitDescription);
        }

        public void SetState(int state)
        {
            counter.SetState(state);
        }

        public int GetState()
        {
            return counter.GetState();
        }
    }
}
