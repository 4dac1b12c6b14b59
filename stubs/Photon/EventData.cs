// Stand-in for ExitGames.Client.Photon.EventData (Photon): an event a client receives, its code and parameters.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class EventData
    {
        public byte Code;
        public Dictionary<byte, object> Parameters;
    }
}
