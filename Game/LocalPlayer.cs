/*
 * Represents the human on this device as a lane player. It wraps a profile, starts on the Red
 * team, always reports id 0, and is never a bot. It produces no commands, because its input
 * reaches the simulation through LocalGameClient's queue. Both Send overloads throw
 * NotSupportedException.
 */
using Common;
using Messages;
using ServiceMessages;

public class LocalPlayer : LanePlayer
{
    private PlayerProfileData profile;
    private PlayerTeam team = PlayerTeam.Red;

    public LocalPlayer(PlayerProfileData profile)
    {
        this.profile = profile;
    }

    public int GetId()
    {
        return 0;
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
        return team;
    }

    public void SetTeam(PlayerTeam playerTeam)
    {
        this.team = playerTeam;
    }

    public Army GetArmy()
    {
        // Selects the army at the currentArmy index of the profile.
        return profile.armies[profile.currentArmy];
    }

    public PlayerProfileData GetProfile()
    {
        return profile;
    }

    public EGameMode GameMode()
    {
        // Reads the mode from the simulation held by GameManager, not from the profile.
        return GameManager.Instance.GetSimulation().GameMode;
    }

    public PlayerCommand GetCommand(Common.Simulation simulation)
    {
        return null;
    }

    public void Send(object message)
    {
        throw new System.NotSupportedException();
    }

    public void Send(string type, params object[] parameters)
    {
        throw new System.NotSupportedException();
    }

    public bool IsBot()
    {
        return false;
    }
}
