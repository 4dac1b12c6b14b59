// Stand-in for ExitGames.Client.Photon.ConnectionProtocol (Photon): the transport a client asks for; the in-process stand-in carries both alike.
namespace ExitGames.Client.Photon
{
    public enum ConnectionProtocol : byte
    {
        Udp = 0,
        Tcp = 1,
    }
}
