// Stand-in for the code constants of ExitGames.Client.Photon.LoadBalancing (Photon): OperationCode, ErrorCode, EventCode, ParameterCode, with Photon's values.
namespace ExitGames.Client.Photon.LoadBalancing
{
    /// <summary>
    /// Photon's OperationCode class defines many more operations than these five; the values here
    /// match Photon's.
    /// </summary>
    public class OperationCode
    {
        public const byte Authenticate = 230;
        public const byte JoinLobby = 229;
        public const byte CreateGame = 227;
        public const byte JoinGame = 226;
        public const byte RaiseEvent = 253;
    }

    public class ErrorCode
    {
        public const int Ok = 0;
        public const int OperationNotAllowedInCurrentState = -3;
        public const int InternalServerError = -1;
        public const int InvalidAuthentication = 0x7FFF;
        public const int GameFull = 0x7FFF - 2;
        public const int ServerFull = 0x7FFF - 5;
    }

    public class EventCode
    {
        public const byte GameList = 230;
        public const byte AppStats = 226;
        public const byte Join = 255;
        public const byte Leave = 254;
    }

    public class ParameterCode
    {
        public const byte GameList = 222;
        public const byte MasterPeerCount = 227;
        public const byte GameCount = 228;
        public const byte PeerCount = 229;
        public const byte CustomEventContent = 245;
        public const byte GameProperties = 248;
        public const byte ActorList = 252;
        public const byte ActorNr = 254;
    }
}
