// Stand-in for Facebook.Unity.FB (Facebook SDK for Unity): initializes at once; no one signs in unless a test does (TestUser), so a login answers cancelled and Graph API calls and invites answer an error; a test's user gets the Graph answers the test sets (TestGraph) and its invites are sent. Logins, Graph calls and invites answer on a later frame, as the SDK's answers arrive.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>A test's sign-in: the next login answers signed in as this user (null: nobody signs in).</summary>
        public static AccessToken TestUser;

        /// <summary>The JSON a signed-in test user's Graph API paths answer ("/me", "/me/friends" ...).</summary>
        public static readonly Dictionary<string, string> TestGraph = new Dictionary<string, string>();

        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        /// <summary>A new run of the engine: nobody signed in, no answers set.</summary>
        internal static void Reset()
        {
            IsInitialized = false;
            TestUser = null;
            TestGraph.Clear();
            AccessToken.CurrentAccessToken = null;
        }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            if (onInitComplete != null) onInitComplete();
        }

        public static void ActivateApp() { }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            AccessToken user = TestUser;
            EngineLoop.AnswerLater(() =>
            {
                AccessToken.CurrentAccessToken = user ?? AccessToken.CurrentAccessToken;
                if (callback == null) return;
                if (user != null) callback(new LoginResult { Token = user, RawResult = "{\"access_token\":\"" + user.TokenString + "\",\"user_id\":\"" + user.UserId + "\"}" });
                else callback(new LoginResult { Cancelled = true, RawResult = "{\"cancelled\":true}" });
            });
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null) { }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            string json;
            GraphResult result = IsLoggedIn && TestGraph.TryGetValue(query, out json) ? new GraphResult { RawResult = json }
                : new GraphResult { Error = (IsLoggedIn ? "No answer for " : "Not logged in: ") + query, RawResult = string.Empty };
            if (callback != null) EngineLoop.AnswerLater(() => callback(result));
        }

        public static class Mobile
        {
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                // The invite dialog is the SDK's: a signed-in user's invite is sent, else it errs.
                AppInviteResult result = IsLoggedIn ? new AppInviteResult { RawResult = "{\"didComplete\":true}" }
                    : new AppInviteResult { Error = "Not logged in", RawResult = string.Empty };
                if (callback != null) EngineLoop.AnswerLater(() => callback(result));
            }
        }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public AccessToken(string tokenString, string userId, IEnumerable<string> permissions)
        {
            TokenString = tokenString;
            UserId = userId;
            Permissions = permissions;
        }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
    }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }

    public interface IGraphResult : IResult { }

    public interface IAppInviteResult : IResult { }

    internal class ResultBase : IResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string RawResult { get; set; }
        public IDictionary<string, object> ResultDictionary { get { return Lanes.MiniJSON.Json.Deserialize(RawResult ?? string.Empty) as IDictionary<string, object>; } }
        public override string ToString() { return RawResult; }
    }

    internal class LoginResult : ResultBase, ILoginResult { public AccessToken Token; public AccessToken AccessToken { get { return Token; } } }

    internal class GraphResult : ResultBase, IGraphResult { }

    internal class AppInviteResult : ResultBase, IAppInviteResult { }
}
