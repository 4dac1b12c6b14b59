using System;
using System.Collections.Generic;
using UnityEngine;
using Lanes;

/// <summary>
/// Client that joins the match making room and forwards the assigned match
/// </summary>
internal class MatchMakingClient : PhotonBaseClient {

    /// <summary>
    /// Invoked once with the assigned room id, or with an empty string on error, then cleared so a
    /// later error or assignment cannot report a second result.
    /// </summary>
    Action<string> onTrackResult;
    private DateTime timeStart;

    private TimeOut timeout;    // Manage case when there's not compatible rooms

    public MatchMakingClient() : base() { }

    /// <summary>
    /// The TimeOut must sit on the same GameObject; it is fetched here because every callback below
    /// uses it.
    /// </summary>
    public void Connect(Action<string> onResult) {
        timeout = GetComponent<TimeOut>();

        Connect();

        // Start time for TimeElapsed, taken when connecting begins, so it includes the time spent
        // reaching the matchmaking room.
        timeStart = DateTime.Now;
        onTrackResult = onResult;
    }

    protected override void OnConnected() {
        // Ends in OnRoomJoined or OnError; the timer covers only the wait for a compatible room.
        timeout.Begin("game_timeout");

        List<string> emptyArmy = new List<string>();
        // Elo is stored as a number and sent rounded to an int, for example 1512.6 becomes 1513.
        ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable() {
                                                    { "rank", PlayerProfile.Instance.data.pub.rank },        //All time rank
                                                    { "elo", Mathf.RoundToInt((float)PlayerProfile.Instance.data.pub.elo) },            //Current Elo
                                                };

        string lobby;
        // Any mode other than Casual, including Ranked, goes to the ranked matchmaking lobby.
        switch (GameManager.NextGameMode)
        {
            case Common.EGameMode.Casual: lobby = "MatchMakingCasual"; break;
            default: lobby = "MatchMaking"; break;
        }
        CreateJoinRoom(lobby, emptyArmy, customProperties, 0);
        
    }

    public int TimeElapsed() {
        return (int)(DateTime.Now - timeStart).TotalSeconds;
    }

    protected override void OnRoomJoined() {
        timeout.End();
        base.OnRoomJoined();
    }

    protected override void OnDisconnect(string message) {
        base.OnDisconnect(message);
        // Only a disconnect flagged as an error is reported; the deliberate disconnect after a
        // room assignment is not.
        if (IsError) {
            ConnectionError.lastError = "matchmaking";
            Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_ERROR, message);
        }
    }

    protected override void OnError(string error) {

        timeout.End();  // Stop timer

        // A second error after the first has been reported is ignored, so the error is broadcast
        // and the result callback fires only once.
        if (IsError)
            return;   // already handle the error

        base.OnError(error);

        ConnectionError.lastError = "matchmaking";
        Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_ERROR, error);

        if (onTrackResult != null) {
            onTrackResult(string.Empty);
            onTrackResult = null;
        }

    }


    protected override void OnRoomMessage(ServiceMessages.Message m) {

        if (m.Type == "MatchMakingAssignRoom") {

            // Leave the matchmaking room before parsing and launching the fight in the assigned
            // room.
            connection.Disconnect();

            Messages.MatchMakingResponse matchMaking = new Messages.MatchMakingResponse();
            matchMaking.ParseFromMessage(m);
            OnAssignRoom(matchMaking);
        }

    }


    /// <summary>
    /// Called when a new room is available to play, at this point the client is fully connected, prepare the lobby with information sent by the server and launch the battle
    /// </summary>
    public void OnAssignRoom(Messages.MatchMakingResponse matchMaking) {

        UnityEngine.Debug.Log("Loading...");

        // Not null-checked; an assignment arriving after the callback was cleared would throw
        // here.
        onTrackResult(matchMaking.roomId);
        onTrackResult = null;

        // Saved before launching so the fight can be rejoined after a reconnect.
        Model.Reconnect.Save(matchMaking, PlayerProfile.Instance.data);

        FightLauncher.LaunchOnRoom(matchMaking.roomId, matchMaking.teamId, matchMaking.config, false); 
    }


}
