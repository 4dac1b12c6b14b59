using Lanes;
using ServiceMessages;
using Xunit;
using GameObject = UnityEngine.GameObject;

namespace Game.Tests
{
    /// <summary>The campaign map: a level's fight played to a win and the map after the lobby's answer.</summary>
    public class CampaignTests
    {
        // The current level's fight, won (the debug panel's Win kills the enemy invoker in
        // the local battle), counts the battle in the saved profile and tells the lobby
        // "Campaign.Fight" with the level; the profile the lobby answers with, the fight applied,
        // makes the next level the current one.
        [Fact]
        public void AWonCampaignFightReachesTheLobbyAndItsAnswerAdvancesTheMap()
        {
            using (var session = new LobbySession())
            {
                var data = session.Profile;
                int battles = data.numBattles;
                StartFirstLevelsFight(session);
                SROptions.Current.WinMatch();
                Assert.True(LobbySession.RunUntil(() => GameManager.Instance.IsFinished, 400));

                Assert.Equal(GameManager.Instance.GetPlayerTeam(), GameManager.Instance.GameResult.winner);
                var saved = new PlayerProfileData();
                saved.ParseFromMessage(session.Request("ProfileSave"));
                Assert.Equal(battles + 1, saved.numBattles);
                Assert.Equal("1", session.Request(Model.Campaign.FIGHT).GetString(0));

                // The lobby's answer: the profile it holds with the fight applied, as the server does.
                Model.Campaign.Fight("1", saved, Content.Parser);
                var answer = Message.Create("ProfileLoaded");
                saved.Serialize(answer);
                SceneObjects.Answer(answer);
                Assert.Equal(2, Model.Campaign.getCurrentMission(PlayerProfile.Instance.data));
            }
        }

        /// <summary>Taps the first level's fight button on the map and runs the battle it opens until it has begun.</summary>
        internal static void StartFirstLevelsFight(LobbySession session)
        {
            var holder = new GameObject("PVEmission1");
            var slot = SceneObjects.Place("CampaignSlot", holder.transform, 2, go => SceneObjects.Place("buttonFight", go.GetComponent<CampaignSlotTeam>().status[1].transform, 0, null, typeof(UIButton)), typeof(CampaignSlotTeam)).GetComponent<CampaignSlotTeam>();
            slot.num = 1;

            slot.FightButton();
            Assert.NotNull(session.Request("ProfileFlush"));
            SceneObjects.Answer(Message.Create("ProfileFlush"));
            Assert.True(LobbySession.RunUntil(() => GameManager.Instance && GameManager.Instance.GetSimulation() != null && GameManager.Instance.GetSimulation().GetFrame() > 0, 400));
        }
    }
}
