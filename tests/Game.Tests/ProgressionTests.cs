using System;
using System.Linq;
using System.Reflection;
using Lanes;
using ServiceMessages;
using UnityEngine;
using Xunit;
using GameObject = UnityEngine.GameObject;
using Token = ServiceMessages.Token;

namespace Game.Tests
{
    /// <summary>
    /// The progression screens of the main menu (jobs 4, 16–18, 20, 21, 23–25, 36, 40, 41), each
    /// through its own handler, on a new player's profile from the lobby stand-in.
    /// </summary>
    public class ProgressionTests
    {
        // Job 20: a deck card dropped on a team card of its tier swaps them; closing the screen
        // saves the team and tells the lobby.
        [Fact]
        public void TeamEditSwapsADeckHeroIntoTheTeamAndSendsArmyUpdate()
        {
            using (var session = new LobbySession())
            {
                var data = session.Profile;
                Owned(data, "Archer").level = 1;
                new GameObject("Ads").AddComponent<AdsController>();
                var panel = Place<PanelEditTeam>("PanelEditTeam", go =>
                    go.GetComponent<PanelEditTeam>().HeroCardPrefab = Prefab("HeroCard", typeof(HeroCardManager), typeof(HeroCardDragDrop), typeof(SpringPosition)));
                LobbySession.RunUntil(() => false, 3);

                var archer = panel.grid_heroes.transform.Find("Archer").GetComponent<HeroCardDragDrop>();
                var swordsman = panel.grid_team.transform.Find("Swordsman").gameObject;
                archer.StartDragging();
                archer.StopDragging(swordsman);
                panel.gameObject.SetActive(false);

                Assert.Contains("Archer", data.armies[data.currentArmy].heroes);
                Assert.DoesNotContain("Swordsman", data.armies[data.currentArmy].heroes);
                var sent = new ArmyUpdate();
                sent.ParseFromMessage(session.Request("ArmyUpdate"));
                Assert.Contains("Archer", sent.heroes);
            }
        }

        // Job 21: the level-up button of the hero screen pays the upgrade's tokens, raises the
        // hero's level and tells the lobby.
        [Fact]
        public void HeroLevelUpPaysItsTokensAndSendsUnitInstantUpgrade()
        {
            using (var session = new LobbySession())
            {
                var data = session.Profile;
                data.tokens.Add(new Token { id = "Swordsman", quantity = 12 });
                CurrentHero.id = "Swordsman";
                var stat = Prefab("Stat", typeof(UILabel), typeof(Tooltip), typeof(StatController));
                Place("icon", stat.transform, 0, null, typeof(UISprite));
                stat.GetComponent<StatController>().upgrade.AddComponent<UILabel>();
                var screen = Place<ContainerHeroLevel>("ContainerHeroLevel", go =>
                {
                    go.GetComponent<ContainerHeroLevel>().buttonLevelup.AddComponent<UIButton>().isEnabled = false;
                    go.GetComponent<ContainerHeroLevel>().stats_prefab = stat;
                });
                Assert.True(screen.buttonLevelup.GetComponent<UIButton>().isEnabled);

                screen.OnButtonUpgradePressed();

                Assert.Equal(2, Owned(data, "Swordsman").level);
                Assert.Equal(2, data.tokens.Single(t => t.id == "Swordsman").quantity);
                Assert.Equal("Swordsman", session.Request("UnitInstantUpgrade").GetString(0));
            }
        }

        // Job 24: a won achievement's claim button pays its reward once and tells the lobby.
        [Fact]
        public void AchievementClaimPaysItsRewardAndSendsAchievementsClaim()
        {
            using (var session = new LobbySession())
            {
                var data = session.Profile;
                data.achievements.Add(new Achievement { id = "a_win", value = 2, completed = true });
                new GameObject("GameServices").AddComponent<GameServicesManager>();
                var list = Place<FillAchievements>("FillAchievements", go =>
                {
                    var fill = go.GetComponent<FillAchievements>();
                    fill.achievementPrefab = Prefab("Achievement", typeof(UIWidget), typeof(UIDragScrollView), typeof(AchievementWidgetController));
                    fill.ChallengeNotification.AddComponent<UILabel>();
                    fill.AvatarNotification.AddComponent<UILabel>();
                });
                LobbySession.RunUntil(() => false, 2);
                var widget = list.grid.GetComponentInChildren<AchievementWidgetController>();
                Assert.True(widget.claimButton.activeSelf);

                widget.Claim();
                widget.Claim();

                Assert.Equal(40, data.gems);
                Assert.True(data.achievements[0].claimed);
                Assert.Equal(0, session.Request("AchievementsClaim").GetInt(0));
                Assert.Single(session.Lobby.Received, m => m.Type == "AchievementsClaim");
            }
        }

        // Job 40: a beep the listener decodes asks the lobby for the beep's reward.
        [Fact]
        public void BeepHeardAsksTheLobbyForItsReward()
        {
            using (var session = new LobbySession())
            {
                PlayerPrefs.SetInt("Beeping.AskForMicrophonePermission", 1);
                var screen = Place<BeepingController>("Beeping", go => Place("Listener", go.transform, 0, null, typeof(BeepingUnity)));
                var listener = screen.GetComponentInChildren<BeepingUnity>(true);
                Assert.True(listener.listening);

                listener.PlayBeep(1, 0, "{\"type\":\"reward\",\"data\":\"beep_42\"}");

                Assert.Equal("beep_42", session.Request("Beeping.BeepReceived").GetString(0));
                Assert.False(listener.listening);
            }
        }

        // Job 41: choosing a language relabels the screen and tells the lobby.
        [Fact]
        public void LanguageChoiceRelabelsAndSendsProfileSetLanguage()
        {
            using (var session = new LobbySession())
            {
                try
                {
                    var label = Place<LocalizeLabel>("Name", go => { go.AddComponent<UILabel>(); go.GetComponent<LocalizeLabel>().tid = "TID_UNIT_SWORDSMAN"; });
                    var spanish = Place<LanguageSelector>("Spanish", go => { go.AddComponent<UILabel>().text = "Español"; go.GetComponent<LanguageSelector>().languageCode = "es"; });
                    LobbySession.RunUntil(() => false, 2);
                    Assert.Equal("Swordsman", label.GetComponent<UILabel>().text);

                    spanish.OnClick();

                    Assert.Equal("Espadachín", label.GetComponent<UILabel>().text);
                    Assert.Equal("es", session.Request("ProfileSetLanguage").GetString(0));
                }
                finally
                {
                    InGame.Utils.LocUtils.SetLanguage("en");
                }
            }
        }

        // Job 25: the level-up popup pays the new level's reward and tells the lobby.
        [Fact]
        public void LevelUpPopupPaysTheLevelRewardAndSendsTheClaim()
        {
            using (var session = new LobbySession())
            {
                var data = session.Profile;
                data.pub.xp = 150;
                data.xp_level_up = true;
                data.xp_level_up_nlevels = 1;
                new GameObject("Friends").AddComponent<FriendsManager>();
                var popup = Place<LevelUpXP>("LevelUpXP", go =>
                {
                    var panel = Place("panel_level_up", go.transform, 1, null, typeof(GachaNotificationPanelLevelUp));
                    panel.SetActive(false);
                    go.GetComponent<LevelUpXP>().panel_level_up = panel;
                });
                Assert.True(LobbySession.RunUntil(() => popup.panel_level_up.activeSelf, 20));

                Assert.Equal(50, data.gems);
                Assert.False(data.xp_level_up);
                Assert.Equal("2", popup.value_new.text);
                Assert.NotNull(session.Request("ProfileClaimLevelUpReward"));
            }
        }

        // Job 4: the debug panel's "add a box" cheat gives the profile one box and saves it.
        [Fact]
        public void DebugPanelAddBoxCheatGivesOneBoxAndSavesTheProfile()
        {
            using (var session = new LobbySession())
            {
                SROptions.Current.AddGacha1();

                Assert.Equal("basic_box", Assert.Single(session.Profile.gachas).type);
                var saved = new PlayerProfileData();
                saved.ParseFromMessage(session.Request("ProfileSaveAll"));
                Assert.Equal("basic_box", Assert.Single(saved.gachas).type);
            }
        }

        // ---- the profile and the scene's objects ----

        static ServiceMessages.Unit Owned(PlayerProfileData data, string name)
        {
            var unit = data.units.FirstOrDefault(u => u.name == name);
            if (unit == null)
                data.units.Add(unit = new ServiceMessages.Unit { name = name });
            return unit;
        }

        /// <summary>
        /// A new object carrying T, its object fields filled as a scene fills them (blank objects,
        /// the components their types name, arrays of four), two levels deep; setup runs before
        /// the object wakes.
        /// </summary>
        static T Place<T>(string name, Action<GameObject> setup = null) where T : Component
        {
            return (T)Place(name, null, 2, setup, typeof(T)).GetComponent(typeof(T));
        }

        /// <summary>An object carrying the components, kept asleep under an inactive holder, for a screen to copy.</summary>
        static GameObject Prefab(string name, params Type[] types)
        {
            var holder = new GameObject("Prefabs");
            holder.SetActive(false);
            return Place(name, holder.transform, 2, null, types);
        }

        static GameObject Place(string name, Transform parent, int depth, Action<GameObject> setup, params Type[] types)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            if (parent != null)
                go.transform.parent = parent;
            foreach (Type type in types)
            {
                var component = go.GetComponent(type) ?? go.AddComponent(type);
                if (type.Assembly != typeof(PanelEditTeam).Assembly && type.Assembly != typeof(UILabel).Assembly)
                    continue;
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (field.DeclaringType.Assembly != type.Assembly && field.DeclaringType.Assembly != typeof(PanelEditTeam).Assembly)
                        continue;
                    if (field.GetValue(component) is UnityEngine.Object o && o)
                        continue;
                    Type element = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
                    if (depth <= 0 && element != typeof(GameObject) && element != typeof(Transform))
                        continue;
                    if (element != typeof(GameObject) && (!typeof(Component).IsAssignableFrom(element) || element.IsAbstract))
                        continue;
                    if (field.FieldType.IsArray)
                    {
                        var items = Array.CreateInstance(element, 4);
                        for (int i = 0; i < 4; i++)
                            items.SetValue(Object(element, field.Name + i, go.transform, depth - 1), i);
                        field.SetValue(component, items);
                    }
                    else
                        field.SetValue(component, Object(element, field.Name, go.transform, depth - 1));
                }
            }
            if (setup != null)
                setup(go);
            go.SetActive(true);
            return go;
        }

        static object Object(Type type, string name, Transform parent, int depth)
        {
            if (type == typeof(GameObject) || type == typeof(Transform))
            {
                var child = new GameObject(name);
                child.transform.parent = parent;
                return type == typeof(GameObject) ? (object)child : child.transform;
            }
            return Place(name, parent, depth, null, type).GetComponent(type);
        }
    }
}
