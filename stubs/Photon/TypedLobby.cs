// Stand-in for ExitGames.Client.Photon.LoadBalancing.TypedLobby (Photon): the lobby a room is listed in; the stand-in has one lobby.
namespace ExitGames.Client.Photon.LoadBalancing
{
    public class TypedLobby
    {
    }
}
