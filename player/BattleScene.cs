using System.Linq;
using Lanes;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The host's part of the battle scene `Battle_castles`: the root objects the engine's scene file
    /// holds (the game manager, the level's geometry, the camera with the view's controllers, the lanes'
    /// tap areas, the in-game HUD with its hero buttons, surrender button, powerup tap and kill
    /// messages, the tutorial's label, the view effects) and the components the placeholders of the
    /// prefab paths the code loads carry (a character, tower or bonus view is bound to its model through
    /// ModelConnection, which hands the model's events to a character's MinionView or a tower's
    /// TowerView; a character's view walks by its NavMeshAgent).
    /// </summary>
    public static class BattleScene
    {
        public const string Name = "Battle_castles";

        /// <summary>The scene's lanes: their length and their distance from the level's middle.</summary>
        public const float LaneLength = 100f, LaneSpacing = 10f;

        /// <summary>The project's layer of the lanes' tap areas, which the camera's lane tap casts its ray into.</summary>
        public const int UiScenarioLayer = 8;

        /// <summary>The project's layers of the menus' UI (the HUD's camera draws it) and of each team's views.</summary>
        public const int UiMenusLayer = 9, RedTeamLayer = 10, BlueTeamLayer = 11;

        /// <summary>The winner of the last battle played in the scene, once it has finished.</summary>
        public static Common.PlayerTeam? Winner;

        static float nextTap;
        static bool playing;
        static int laneToTap = -1;

        /// <summary>
        /// The player's hand, called each frame: while a battle runs it taps the HUD as a player
        /// does, through the controls' own handlers: a hero's button, then a lane on the next frame
        /// (Hud_HeroDeploy sends the deploy). When the tutorial asks for a hero it sends the first
        /// ready hero to the first lane; afterwards each hero whose button is ready (tier open, no
        /// cooldown, not on the field), and the powerup of a hero on the field once it is ready (no
        /// cooldown, the mana there) by selecting the hero and tapping its lane
        /// (TapScreenToDeployPowerup), at most one tap a second. It notes the winner when the battle
        /// ends.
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
            if (laneToTap >= 0)
            {
                TapLane(laneToTap);
                laneToTap = -1;
                return;
            }
            if (Time.time < nextTap)
                return;
            foreach (var button in Object.FindObjectsOfType<Hud_HeroDeploy>().OrderBy(b => b.UnitType))
            {
                var hero = button.UnitType;
                var unit = manager.FindGameObject(hero);
                if (unit == null && Common.SummonerComponent.TierActive(manager.GetPlayerTier(), hero) && manager.GetPlayerCooldown(hero) <= 0)
                    laneToTap = asked ? 0 : (int)hero % 2;
                else if (unit != null && !asked && manager.GetPowerupCooldown(hero) <= 0 && manager.GetPlayerMana() >= manager.GetPowerupMana(hero))
                    laneToTap = manager.GetPlayerTeam() == Common.PlayerTeam.Red ? unit.lane : 1 - unit.lane;
                else
                    continue;
                Debug.Log("Player: taps " + hero + (unit == null ? " and deploys it" : " for its powerup") + " on lane " + laneToTap);
                if (Hud_HeroDeploy.UnitSelected != hero)
                    UICamera.Notify(button.gameObject, "OnClick", null);
                nextTap = Time.time + 1f;
                return;
            }
        }

        /// <summary>A tap on the screen where the lane shows: the camera, which takes the taps no widget takes, casts it onto the lanes.</summary>
        public static void TapLane(int lane)
        {
            var area = Object.FindObjectsOfType<HudGenericData>().First(d => d.laneID == lane);
            UICamera.lastEventPosition = Camera.main.WorldToScreenPoint(area.transform.position);
            UICamera.Notify(UICamera.fallThrough, "OnClick", null);
        }

        public static void Register()
        {
            LayerMask.SetLayerName(UiScenarioLayer, "UI scenario");
            LayerMask.SetLayerName(UiMenusLayer, "Ui menus");
            LayerMask.SetLayerName(RedTeamLayer, "RedTeam");
            LayerMask.SetLayerName(BlueTeamLayer, "BlueTeam");
            EngineLoop.RegisterScene(Name, Build);
        }

        static void Build()
        {
            Winner = null;
            playing = false;
            nextTap = 0;
            laneToTap = -1;
            // The content is loaded before GameFlow loads a battle: the view prefab of each unit is
            // named by its content row.
            foreach (var unit in Content.UnitsData.Values.Where(u => !string.IsNullOrEmpty(u.prefab)))
            {
                View("Characters/" + unit.prefab, typeof(NavMeshAgent), typeof(NavMeshObstacle), typeof(MinionView));
                View("Towers/" + unit.prefab, typeof(NavMeshObstacle), typeof(TowerView));
                EngineLoop.RegisterPrefab("Bonuses/" + unit.prefab, typeof(ModelConnection));
            }
            // The bars a view's CharacterUI hangs beside the UI camera: a sprite with its slider.
            foreach (var (bar, type) in new[] { ("HealthBar", typeof(HealthBar)), ("ShieldBar", typeof(ShieldBar)), ("PowerUpBar", typeof(PowerBar)) })
                foreach (var suffix in new[] { "", "_small" })
                {
                    var prefab = Prefab("Characters_UIs/" + bar + suffix, typeof(UISprite));
                    if (!prefab.GetComponent(type))
                    {
                        Slider(prefab);
                        prefab.AddComponent(type);
                    }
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

            // The scene-wide catalogue of view effects and HUD colours (kept across scenes by itself).
            var effects = new GameObject("ViewEffectsData").AddComponent<ViewEffectsData>();
            effects.hudColorData = new HUDColorData();
            effects.effectMaterials = new EffectMaterial[0];

            // The lanes' tap areas (the lane selection's hint objects, over each lane in the tap layer),
            // woken by the visual manager.
            var laneSelection = new GameObject("LaneSelection");
            laneSelection.SetActive(false);
            var lanes = laneSelection.AddComponent<LaneSelectionController>();
            lanes.lane0 = LaneArea(laneSelection, 0);
            lanes.lane1 = LaneArea(laneSelection, 1);
            lanes.lane0Highlight = Child(lanes.lane0, "Highlight").AddComponent<ParticleSystem>();
            lanes.lane1Highlight = Child(lanes.lane1, "Highlight").AddComponent<ParticleSystem>();
            lanes.show = AnimationCurve.EaseInOut(0f, 0f, 0.25f, 1f);
            lanes.hide = AnimationCurve.EaseInOut(0f, 1f, 0.25f, 0f);
            lanes.select = AnimationCurve.EaseInOut(0f, 1f, 0.5f, 0f);
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            lanes.SelectLaneFx = Child(prefabs, "SelectLaneFx");
            lanes.SelectLaneFx.AddComponent<ParticleSystem>();
            lanes.SelectLaneFx.AddComponent<MoveAlongLane>().speed = LaneLength;

            // The camera over the level, from the red side: the view's controllers, its audio
            // listener, the lane taps and the game over sequence.
            var camera = new GameObject("Main Camera");
            camera.SetActive(false);
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0f, 60f, -60f);
            camera.AddComponent<Camera>().cullingMask = ~(1 << UiMenusLayer);
            camera.AddComponent<AudioListener>();
            var cameraController = camera.AddComponent<CameraController>();
            cameraController.camTarget = new GameObject("CameraTarget").transform;
            cameraController.leftLimit = new GameObject("CameraLimitLeft").transform;
            cameraController.leftLimit.position = new Vector3(-LaneLength / 2, 0f, -2 * LaneSpacing);
            cameraController.rightLimit = new GameObject("CameraLimitRight").transform;
            cameraController.rightLimit.position = new Vector3(LaneLength / 2, 0f, 2 * LaneSpacing);
            var visual = camera.AddComponent<VisualManager>();
            visual.laneSelectionController = lanes;
            visual.tapHUDLane = Child(camera, "TapHUDLane");
            visual.spotlight = Child(camera, "Spotlight");
            camera.AddComponent<GameOverSequence>();
            camera.SetActive(true);

            var ui = new GameObject("UI Root");
            ui.AddComponent<UIRoot>();
            var uiCamera = Child(ui, "UI Camera");
            uiCamera.layer = UiMenusLayer;
            uiCamera.AddComponent<Camera>().cullingMask = 1 << uiCamera.layer;
            uiCamera.AddComponent<UICamera>();
            var hud = Child(ui, "panel - HUD ingame");
            hud.AddComponent<UIPanel>();
            var time = Child(hud, "label - time");
            time.AddComponent<UILabel>();
            time.AddComponent<Hud_GameTime>();
            var status = Child(hud, "label - status");
            status.AddComponent<UILabel>();
            status.AddComponent<Hud_StatusText>();
            Child(hud, "TutorialText").AddComponent<UILabel>();

            // The hero buttons, shown once the battle starts.
            var heroes = Child(hud, "container - heroes");
            heroes.SetActive(false);
            heroes.AddComponent<Hud_ActivateOnMessage>().message = MessengerEventsEnum.GAME_ON_GAME_START;
            heroes.SetActive(true);
            foreach (var hero in new[] { Common.UnitType.Unit1, Common.UnitType.Unit2, Common.UnitType.Unit3, Common.UnitType.Unit4 })
                HeroButton(heroes, hero);

            var popups = Child(hud, "panel - popups");
            popups.SetActive(false);
            var surrender = Child(hud, "button - surrender").AddComponent<SurrenderButton>();
            surrender.panelPopUps = popups;
            surrender.panelSurrenderPrefab = Child(prefabs, "popup - surrender");
            var popup = surrender.panelSurrenderPrefab.AddComponent<Popup>();
            popup.panel = surrender.panelSurrenderPrefab.AddComponent<UIPanel>();
            popup.header = Child(popup.gameObject, "label - header").AddComponent<UILabel>();
            popup.body = Child(popup.gameObject, "label - body").AddComponent<UILabel>();
            popup.accept = Child(popup.gameObject, "button - accept").AddComponent<UIButton>();
            popup.cancel = Child(popup.gameObject, "button - cancel").AddComponent<UIButton>();
            surrender.text_header = "TID_SURRENDER_HEADER";
            surrender.text_body = "TID_SURRENDER_BODY";

            // The powerup tap's class is internal to the game's code: the scene names it by its type.
            Child(hud, "powerup tap").AddComponent(typeof(GameManager).Assembly.GetType("TapScreenToDeployPowerup"));

            // The kill and streak messages.
            var messages = Child(hud, "SimulationEventMsgManager");
            messages.SetActive(false);
            var killMessages = messages.AddComponent<SimulationEventMsgManager>();
            killMessages.playerUnitKilledMessage = Child(messages, "message - player unit killed").AddComponent<KillMsg>();
            killMessages.streakMessages = Enumerable.Range(1, 3).Select(i => new SimulationEventMsgManager.MessageSetup { obj = Child(messages, "message - streak " + i).AddComponent<KillMsg>(), cooldown = 3f }).ToArray();
            killMessages.multiKillMessage = new SimulationEventMsgManager.MessageSetup { obj = Child(messages, "message - multikill").AddComponent<KillMsg>(), cooldown = 3f };
            killMessages.defaultSkullAnchor = Child(messages, "SkullAnchor").transform;
            killMessages.enemyTitanMsg = Child(messages, "message - enemy titan");
            killMessages.enemyTitanSprite = Child(killMessages.enemyTitanMsg, "avatar").AddComponent<UI2DSprite>();
            messages.SetActive(true);

            // The manager picks its game client from the next game mode (a tutorial plays locally
            // against the bot) and, for a replay, swaps the in-game HUD for its own; the start
            // timeout is the scene's own.
            var manager = new GameObject("GameManager");
            manager.AddComponent<TimeOut>();
            manager.AddComponent<GameManager>();
        }

        /// <summary>
        /// A character's or tower's view prefab: bound to its model by ModelConnection, its view class
        /// with the parts it looks up (the model's Animator in a child, the navigation parts), its
        /// bars (CharacterUI, over an anchor point).
        /// </summary>
        static void View(string path, params System.Type[] parts)
        {
            var prefab = Prefab(path, new[] { typeof(ModelConnection) }.Concat(parts).Concat(new[] { typeof(CharacterUI) }).ToArray());
            if (prefab.transform.Find("model") == null)
            {
                Child(prefab, "model").AddComponent<Animator>();
                prefab.GetComponent<CharacterUI>().anchorPoint = Child(prefab, "anchor").transform;
            }
        }

        /// <summary>Registers a prefab path's components and gives its placeholder.</summary>
        static GameObject Prefab(string path, params System.Type[] components)
        {
            EngineLoop.RegisterPrefab(path, components);
            return (GameObject)Resources.Load(path);
        }

        /// <summary>A lane's tap area: a box over the lane, in the tap layer, that names the lane.</summary>
        static GameObject LaneArea(GameObject parent, int lane)
        {
            var area = Child(parent, "Lane" + lane + " tap");
            area.layer = UiScenarioLayer;
            area.transform.position = new Vector3(0f, 0f, lane == 0 ? -LaneSpacing : LaneSpacing);
            area.AddComponent<BoxCollider>().size = new Vector3(LaneLength, 1f, LaneSpacing);
            area.AddComponent<HudGenericData>().laneID = lane;
            return area;
        }

        /// <summary>A hero's deploy button: its animator, its drag and drop, its health and shield bars and the widgets it updates.</summary>
        static void HeroButton(GameObject parent, Common.UnitType hero)
        {
            var go = Child(parent, "button - " + hero);
            go.AddComponent<Animator>();
            var health = Bar<HealthBar>(go, "HealthBar");
            Bar<ShieldBar>(health, "ShieldBar");
            var button = go.AddComponent<Hud_HeroDeploy>();
            button.UnitType = hero;
            button.tier = (int)hero;
            button.icon = Child(go, "icon").AddComponent<UI2DSprite>();
            button.tierUnlockGrayOut = Child(go, "tier gray out").AddComponent<UISprite>();
            button.countdown = Child(go, "countdown").AddComponent<UILabel>();
            button.tierTimer = Child(go, "tier timer").AddComponent<UILabel>();
            button.readyTexts = new[] { Child(go, "ready").AddComponent<I2.Loc.Localize>() };
            button.damage = Child(go, "damage").AddComponent<UISprite>();
            button.powerupCooldown = Child(go, "powerup cooldown").AddComponent<UISprite>();
            button.powerupCooldownBg = Child(go, "powerup cooldown bg").AddComponent<UISprite>();
            button.powerupCooldownBgGradient = Child(go, "powerup cooldown gradient").AddComponent<UISprite>();
            go.AddComponent<DragDropUnit>();
        }

        static GameObject Bar<T>(GameObject parent, string name) where T : StatBar
        {
            var bar = Child(parent, name);
            Slider(bar);
            bar.AddComponent<T>();
            return bar;
        }

        /// <summary>A bar's slider, with its background and foreground sprites.</summary>
        static void Slider(GameObject bar)
        {
            var slider = bar.AddComponent<UISlider>();
            slider.backgroundWidget = Child(bar, "Background").AddComponent<UISprite>();
            slider.foregroundWidget = Child(bar, "Foreground").AddComponent<UISprite>();
        }

        static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }
    }
}
