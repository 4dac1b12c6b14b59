// Stand-in for ExitGames.Client.Photon.LoadBalancing.RoomOptions (Photon): the settings of a room to create; MaxPlayers 0 means no limit.
namespace ExitGames.Client.Photon.LoadBalancing
{
    public class RoomOptions
    {
        public byte MaxPlayers;
        public bool PublishUserId;
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby;
    }
}
