/*
 * Spawns a unit on behalf of a power. It picks one of the power's unitParameter entries by weight
 * and builds it with the factory of the invoker owned by playerId. Deploy computes a destination
 * from the power parameters, spawns there and returns Recovering. Charge yields no targets.
 */
using System.Collections.Generic;
using System.Linq;
using InGame.Utils;
using Messages;

namespace Common
{
    public static class SpawnPowerup
    {
        public static List<GameObject> Spawn(Simulation simulation, GameObject gameObject, UnitPower power, PowerType powerType, int lane, float posx, int playerId) {
            // A power with no unit entries logs an error and spawns nothing.
            if (power.unitParameter == null || power.unitParameter.Count == 0) {
                Logger.LogError("power.unitParameter is null");
                return new List<GameObject>();
            }
            // The weight for entry i is read from the key "weight" followed by i, so three entries
            // use weight0, weight1 and weight2. The draw uses the simulation's random source.
            var index = LinqEx.DrawRandomWeighted(Enumerable.Range(0, power.unitParameter.Count), i => Parameter.ParseFloat(power.parameters, "weight" + i), simulation.random);
            var unit = power.unitParameter[index].Copy();
            var invokers = simulation.GetObjectsByType(GameObjectType.Invoker);
            // The invoker whose SummonerComponent playerId matches supplies the factory used to
            // build the unit.
            var invoker = invokers.FirstOrDefault(i => i.SummonerComponent.playerId == playerId);
            var factory = invoker.SummonerComponent.factory;
            // The button is Automatic or Power depending on powerType. The spawner's unit type,
            // the chosen index and the spawner's id are passed along with the lane and position.
            var objects = simulation.SpawnUnit(unit, factory, lane, powerType == PowerType.Automatic ? GameButton.Automatic : GameButton.Power,  playerId, 
                (int)gameObject.unitType, index, gameObject.gameObjectId, posx);
            Logger.Log(string.Format(simulation.IsAuthority ? "[#{0}] unit {1} spawned {2}" : "[#{0}] unit {1} spawned something (expecting update from server)", 
                simulation.GetFrame(), gameObject.gameObjectId, objects.FormatConvert(go => $"{go.gameObjectId}", "{", "}")), Logger.Level.Medium);
            return objects;
        }

        public static PowerupComponent.State Deploy(Simulation simulation, GameObject gameObject, UnitPower power, PowerType powerType, int playerId, int depth)
        {
            var destinationParameters = ContentParser.ParseDestinationParameters(power.parameters);
            var destination = DestinationUtils.CalculateDestination(simulation.globals, destinationParameters, gameObject);
            // The spawned objects are not used here, and the power moves straight to Recovering.
            Spawn(simulation, gameObject, power, powerType, destination.lane, destination.posx, playerId);
            return PowerupComponent.State.Recovering;
        }

        public static IEnumerable<GameObject> Charge(Simulation simulation, GameObject gameObject, UnitPower powerup)
        {
            return Enumerable.Empty<GameObject>();
        }
    }
}
