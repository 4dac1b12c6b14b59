/*
 * Hands out object ids that go up by one. Next and PeekNext ignore their arguments, and GetState
 * and SetState expose the last issued id.
 */
using Common;
using UnityEngine;

namespace Common
{
    public class GameObjectIdCounter
    {
        private int id = 50;

        public int Next(Simulation simulation, Messages.UnitDescription description, PlayerTeam team)
        {
            // The first call returns 51.
            return ++id;
        }

        public int PeekNext(Simulation simulation, Messages.UnitDescription description, PlayerTeam team)
        {
            return id + 1;
        }

        public void SetState(int state)
        {
            id = state;
        }

        public int GetState()
        {
            return id;
        }
    }
}
