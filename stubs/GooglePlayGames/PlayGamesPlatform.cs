// Stand-in for GooglePlayGames.PlayGamesPlatform (Google Play Games plugin for Unity): the platform's game services sign-in; no one signs in unless a test does (TestPlayerId), so a sign-in answers cancelled, on a later frame as the platform answers; the achievements screen and reported progress show nothing.
using System;
using UnityEngine;

namespace GooglePlayGames
{
    public enum SignInStatus { Success, Canceled }

    public class PlayGamesPlatform
    {
        public static readonly PlayGamesPlatform Instance = new PlayGamesPlatform();

        /// <summary>A test's sign-in: the next sign-in answers signed in as this player (null: nobody signs in).</summary>
        public static string TestPlayerId;

        private string playerId;

        public bool IsAuthenticated() { return playerId != null; }

        public string GetUserId() { return playerId ?? string.Empty; }

        public void Authenticate(Action<SignInStatus> callback)
        {
            string id = TestPlayerId;
            EngineLoop.AnswerLater(() =>
            {
                playerId = id;
                callback(id != null ? SignInStatus.Success : SignInStatus.Canceled);
            });
        }

        public void ShowAchievementsUI()
        {
        }

        public void ReportProgress(string achievementId, double progress, Action<bool> callback)
        {
            if (callback != null) callback(IsAuthenticated());
        }

        /// <summary>Forgets the test's player and the signed-in one (a new run of the engine).</summary>
        internal static void Reset()
        {
            TestPlayerId = null;
            Instance.playerId = null;
        }
    }
}
