using System.Linq;
using Lanes;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The host's part of the battle scene `Battle_castles`: the root objects the engine's scene file
    /// holds (the game manager, the level's geometry, the in-game HUD, the tutorial's label, the game
    /// over sequence) and the components the placeholders of the prefab paths the code loads carry
    /// (a character, tower or bonus view is bound to its model through ModelConnection; an invoker's
    /// view is placed by its NavMeshAgent).
    /// </summary>
    public static class BattleScene
    {
        public const string Name = "Battle_castles";

        /// <summary>The scene's lanes: their length and their distance from the level's middle.</summary>
        public const float LaneLength = 100f, LaneSpacing = 10f;

        /// <summary>The winner of the last battle played in the scene, once it has finished.</summary>
        public static Common.PlayerTeam? Winner;

        static float nextTap;
        static bool playing;

        /// <summary>
        /// The player's hand, called each frame: while a battle runs it taps the HUD as a player
        /// does. When the tutorial asks for a hero it drags the first ready hero onto the first
        /// lane (the command Hud_HeroDeploy/DragDropUnit send through GameManager); afterwards it
        /// sends each hero whose button is ready (tier open, no cooldown, not on the field), at
        /// most one tap a second. It notes the winner when the battle ends.
        /// </summary>
        public static void Act()
        {
            var manager = GameManager.Instance;
            if (!manager || manager.GetSimulation() == null || manager.GetPlayerInvoker() == null)
                return;
            if (manager.IsFinished)
            {
                Winner = manager.GameResult.winner;
                return;
            }
            bool asked = Tutorial.Running && Tutorial.Instance.debugAction == "WaitEvent" && Tutorial.Instance.debugParams.Contains("UNIT_DEPLOYED");
            playing |= asked || !Tutorial.Running;
            if (!playing)
                return; // the tutorial has not asked for the first hero yet
            if (Time.time < nextTap)
                return;
            foreach (var hero in new[] { Common.UnitType.Unit1, Common.UnitType.Unit2, Common.UnitType.Unit3, Common.UnitType.Unit4 })
            {
                if (Common.SummonerComponent.TierActive(manager.GetPlayerTier(), hero) && manager.GetPlayerCooldown(hero) <= 0 && manager.FindGameObject(hero) == null)
                {
                    int lane = asked ? 0 : (int)hero % 2;
                    Debug.Log("Player: deploys " + hero + " on lane " + lane);
                    manager.DeployUnit(hero, lane);
                    nextTap = Time.time + 1f;
                    return;
                }
            }
        }

        public static void Register()
        {
            EngineLoop.RegisterScene(Name, Build);
        }

        static void Build()
        {
            Winner = null;
            playing = false;
            nextTap = 0;
            // The content is loaded before GameFlow loads a battle: the view prefab of each unit is
            // named by its content row.
            foreach (var unit in Content.UnitsData.Values.Where(u => !string.IsNullOrEmpty(u.prefab)))
            {
                EngineLoop.RegisterPrefab("Characters/" + unit.prefab, typeof(ModelConnection), typeof(NavMeshAgent));
                EngineLoop.RegisterPrefab("Towers/" + unit.prefab, typeof(ModelConnection));
                EngineLoop.RegisterPrefab("Bonuses/" + unit.prefab, typeof(ModelConnection));
            }
            // A replay's HUD takes the in-game HUD's place: GameManager anchors its widget.
            EngineLoop.RegisterPrefab("panel - HUD Replay", typeof(UIWidget));
            // So does a spectator's, which holds the top containers of a battle and of a boss battle.
            EngineLoop.RegisterPrefab("panel - HUD Spectator", typeof(UIWidget));
            var spectatorHud = (GameObject)Resources.Load("panel - HUD Spectator");
            if (spectatorHud.transform.Find("container -  top") == null)
            {
                Child(spectatorHud, "container -  top");
                Child(spectatorHud, "container -  top - boss");
            }

            // The two lanes' waypoint paths, in name order (lane 0 first), across the level from the
            // red side to the blue side.
            for (int lane = 0; lane < 2; lane++)
            {
                var path = new GameObject("Lane" + lane).AddComponent<SWS.PathManager>();
                float z = lane == 0 ? -LaneSpacing : LaneSpacing;
                var red = Child(path.gameObject, "Waypoint0").transform;
                red.position = new Vector3(-LaneLength / 2, 0, z);
                var blue = Child(path.gameObject, "Waypoint1").transform;
                blue.position = new Vector3(LaneLength / 2, 0, z);
                path.waypoints = new[] { red, blue };
            }

            var level = new GameObject("LevelData").AddComponent<LevelData>();
            level.redLeaderPosition = Child(level.gameObject, "RedLeaderPosition").transform;
            level.blueLeaderPosition = Child(level.gameObject, "BlueLeaderPosition").transform;
            level.topLaneHintLayer = Child(level.gameObject, "TopLaneHintLayer");
            level.bottomLaneHintLayer = Child(level.gameObject, "BottomLaneHintLayer");

            var ui = new GameObject("UI Root");
            ui.AddComponent<UIRoot>();
            var hud = Child(ui, "panel - HUD ingame");
            hud.AddComponent<UIPanel>();
            var time = Child(hud, "label - time");
            time.AddComponent<UILabel>();
            time.AddComponent<Hud_GameTime>();
            var status = Child(hud, "label - status");
            status.AddComponent<UILabel>();
            status.AddComponent<Hud_StatusText>();
            Child(hud, "TutorialText").AddComponent<UILabel>();

            new GameObject("GameOverSequence").AddComponent<GameOverSequence>();

            // The manager picks its game client from the next game mode (a tutorial plays locally
            // against the bot); the start timeout is the scene's own.
            var manager = new GameObject("GameManager");
            manager.AddComponent<TimeOut>();
            manager.AddComponent<GameManager>();
        }

        static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }
    }
}
