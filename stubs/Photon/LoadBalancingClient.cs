// Stand-in for ExitGames.Client.Photon.LoadBalancing.LoadBalancingClient (Photon): connects to the master (in this process), joins the lobby, joins or creates a room by name; callbacks come from Service().
using System;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public class LoadBalancingClient
    {
        public LoadBalancingPeer loadBalancingPeer;

        public string AppId { get; set; }
        public string AppVersion { get; set; }
        public string UserId { get; set; }
        public string MasterServerAddress { get; protected set; }
        public Player LocalPlayer { get; private set; }
        public DisconnectCause DisconnectedCause { get; protected set; }

        /// <summary>Called on every change of State, at once, on the thread that caused it.</summary>
        public Action<ClientState> OnStateChangeAction;

        private ClientState state = ClientState.Uninitialized;

        public ClientState State
        {
            get { return state; }
            protected set
            {
                state = value;
                if (OnStateChangeAction != null)
                    OnStateChangeAction(state);
            }
        }

        public string CurrentServerAddress
        {
            get { return loadBalancingPeer.ServerAddress; }
        }

        public bool IsConnected
        {
            get { return loadBalancingPeer != null && State != ClientState.Uninitialized && State != ClientState.Disconnected; }
        }

        public LoadBalancingClient(ConnectionProtocol protocol = ConnectionProtocol.Udp)
        {
            loadBalancingPeer = new LoadBalancingPeer(this, protocol);
            LocalPlayer = new Player();
        }

        /// <summary>Starts connecting to MasterServerAddress; false when already connected or no address is set.</summary>
        public virtual bool Connect()
        {
            return ConnectTo(MasterServerAddress);
        }

        /// <summary>The region's master is this process's master, as for any address.</summary>
        public bool ConnectToRegionMaster(string region)
        {
            return ConnectTo(region);
        }

        private bool ConnectTo(string address)
        {
            DisconnectedCause = DisconnectCause.None;
            if (!loadBalancingPeer.Connect(address))
                return false;

            State = ClientState.ConnectingToMasterserver;
            return true;
        }

        /// <summary>Leaves the room at once (the others get a Leave event); State becomes Disconnected on a later Service().</summary>
        public void Disconnect()
        {
            if (State == ClientState.Disconnected || State == ClientState.Uninitialized)
                return;

            State = ClientState.Disconnecting;
            loadBalancingPeer.Disconnect();
        }

        /// <summary>Delivers the responses and events that arrived before this call.</summary>
        public void Service()
        {
            loadBalancingPeer.Service();
        }

        /// <summary>Joins the room of that name, creating it when missing; only from the master (connected or in the lobby).</summary>
        public bool OpJoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby lobby, string[] expectedUsers)
        {
            if (State != ClientState.ConnectedToMaster && State != ClientState.JoinedLobby)
                return false;

            return loadBalancingPeer.OpJoinOrCreateRoom(roomName, roomOptions);
        }

        public virtual void OnOperationResponse(OperationResponse operationResponse)
        {
            if (operationResponse.ReturnCode != ErrorCode.Ok)
                return;

            switch (operationResponse.OperationCode)
            {
                case OperationCode.Authenticate:
                    State = ClientState.ConnectedToMaster;
                    loadBalancingPeer.OpJoinLobby();
                    break;
                case OperationCode.JoinLobby:
                    State = ClientState.JoinedLobby;
                    break;
                case OperationCode.JoinGame:
                    State = ClientState.Joined;
                    break;
            }
        }

        public virtual void OnEvent(EventData photonEvent)
        {
        }

        /// <summary>The peer reached the server: authenticate, as Photon does first.</summary>
        internal void OnPeerConnected()
        {
            loadBalancingPeer.OpAuthenticate(AppId, AppVersion, UserId);
        }

        internal void OnPeerDisconnected()
        {
            State = ClientState.Disconnected;
        }
    }
}
