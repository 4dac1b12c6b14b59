// Stand-in for ExitGames.Client.Photon.LoadBalancing.DisconnectCause (Photon): why the last disconnect happened; the in-process stand-in only disconnects when asked to.
namespace ExitGames.Client.Photon.LoadBalancing
{
    public enum DisconnectCause
    {
        None,
    }
}
