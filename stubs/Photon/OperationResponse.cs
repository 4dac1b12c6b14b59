// Stand-in for ExitGames.Client.Photon.OperationResponse (Photon): the server's answer to an operation, its code, return code and parameters.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class OperationResponse
    {
        public byte OperationCode;
        public short ReturnCode;
        public Dictionary<byte, object> Parameters;
    }
}
