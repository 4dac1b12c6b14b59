/*
 * Message type names exchanged for team lobby events.
 */
namespace TeamLobby {

    public class TeamLobby {
        public const string PLAYER_JOIN = "TeamLobbyPlayerJoin";
        public const string PLAYER_LEFT = "TeamLobbyPlayerLeft";
        public const string CHAT = "TeamLobbyChat";
        public const string TEAM_SELECTED = "TeamLobbyTeamSelected";
        public const string READY = "TeamLobbyReady";
        public const string START = "TeamLobbyStart";        
    }
}
