// Stand-in for ExitGames.Client.Photon.LoadBalancing.ClientState (Photon): the steps a client goes through from connecting to being in a room.
namespace ExitGames.Client.Photon.LoadBalancing
{
    public enum ClientState
    {
        Uninitialized,
        ConnectingToMasterserver,
        ConnectedToMaster,
        JoinedLobby,
        Joined,
        Disconnecting,
        Disconnected,
    }
}
