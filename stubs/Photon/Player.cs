// Stand-in for ExitGames.Client.Photon.LoadBalancing.Player (Photon): the local player's name.
namespace ExitGames.Client.Photon.LoadBalancing
{
    public class Player
    {
        public string NickName { get; set; }
    }
}
