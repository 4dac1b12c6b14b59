// Stand-in for Helpshift.HelpshiftSdk (Helpshift SDK for Unity): the in-app help desk; ShowFAQs opens its FAQ screen over the game (nothing is fetched or drawn) and it stays open until the player leaves it (Close, a host's or test's call).
namespace Helpshift
{
    public static class HelpshiftSdk
    {
        /// <summary>True while the help desk's screen is open over the game.</summary>
        public static bool IsOpen { get; private set; }

        public static void ShowFAQs()
        {
            IsOpen = true;
        }

        /// <summary>The player leaves the help desk's screen.</summary>
        public static void Close()
        {
            IsOpen = false;
        }
    }
}
