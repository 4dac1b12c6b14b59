// Stand-in for ExitGames.Client.Photon.LoadBalancing.RaiseEventOptions (Photon): options of a raised event; the stand-in sends every event to the other players of the room.
namespace ExitGames.Client.Photon.LoadBalancing
{
    public class RaiseEventOptions
    {
    }
}
