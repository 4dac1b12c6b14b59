/*
 * Stands in for a recorded player during a replay. Its identity, team and army come from the
 * stored profile and connection. GetCommand returns the recorded command for the simulation's
 * current frame, or null when none exists for that frame. Sending and changing team do nothing.
 */
using ServiceMessages;
using Messages;
using System.Collections.Generic;
using System.Linq;
using Lanes;
using Common;
using UnityEngine;

public class ReplayPlayer : LanePlayer
{
    public ReplayPlayer(PlayerProfileData profile, PlayerConnectionData connection, List<PlayerCommand> commands)
    {
        this.profile = profile;
        this.connection = connection;
        this.commands = commands;
    }

    public int GetId()
    {
        return connection.id;
    }

    public void Dispose()
    {
    }

    public string GetName()
    {
        return profile.pub.username;
    }

    public string GetUserId()
    {
        return profile.pub.id;
    }

    public PlayerTeam GetTeam()
    {
        return connection.team;
    }

    public void SetTeam(PlayerTeam playerTeam)
    {
        // do nothing
    }

    public Army GetArmy()
    {
        // The army is chosen by using currentArmy as an index into armies.
        return profile.armies[profile.currentArmy];
    }

    public PlayerProfileData GetProfile()
    {
        return profile;
    }

    public EGameMode GameMode()
    {
        return GameManager.Instance.GetSimulation().GameMode;
    }

    public PlayerCommand GetCommand(Simulation simulation)
    {
        // Scans the whole list on each call; if two commands share a frame, only the first is
        // used.
        return commands.Where(c => c.frame == simulation.GetFrame()).FirstOrDefault();
    }

    public void Send(object message)
    {
    }

    public void Send(string type, params object[] parameters)
    {
    }

    public bool IsBot()
    {
        return false;
    }

    private PlayerProfileData profile;
    private PlayerConnectionData connection;
    private List<PlayerCommand> commands;
}
