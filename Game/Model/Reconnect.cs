/*
 * Lets a player rejoin a battle already under way. Save records the start time, the matchmaking
 * response and the game mode. LaunchPendingBattle later restores that mode and relaunches into the
 * saved room. Pending reports true only while the time since the start is under
 * RECONNECTION_WINDOW.
 */
using System;
using Common;
using ServiceMessages;
using UnityEngine;

namespace Model
{
    internal class Reconnect
    {
        private const string GAME_MODE_KEY = "Reconnect.GameMode";

        // In seconds
        public static bool Pending(PlayerProfileData profile)
        {
            return (DateTime.UtcNow - profile.currentBattle.battleStart).TotalSeconds
                    < Lanes.Content.Globals.GetInt("RECONNECTION_WINDOW", 0);
        }

        public static void LaunchPendingBattle(PlayerProfileData profile)
        {
            PhotonGameClient.AddReconnect = true;
            var matchMaking = profile.currentBattle.matchmakingResponse;
            // Enum.Parse throws if the stored text is not an EGameMode name. Ranked is used only
            // when no value was saved.
            GameManager.NextGameMode = (EGameMode)Enum.Parse(typeof(EGameMode), PlayerPrefs.GetString(GAME_MODE_KEY, EGameMode.Ranked.ToString()));
            FightLauncher.LaunchOnRoom(matchMaking.roomId, matchMaking.teamId, matchMaking.config);
        }

        public static void Save(Messages.MatchMakingResponse matchMaking, PlayerProfileData profile)
        {
            var currentBattle = new CurrentBattle();
            currentBattle.battleStart = DateTime.UtcNow;
            currentBattle.matchmakingResponse = matchMaking.Copy();
            PlayerPrefs.SetString(GAME_MODE_KEY, GameManager.NextGameMode.ToString());
            profile.currentBattle = currentBattle;
            PlayerProfile.Instance.Save();
        }
    }
}
