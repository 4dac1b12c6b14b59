/*
 * Declares the LanePlayer contract and a bot that implements it from a snapshot of another player
 * or of a profile. The bot fixes id, profile copy, name, user id, army and mode at construction,
 * and only the team can change afterwards through SetTeam. It returns no commands and drops every
 * message.
 */
using Common;
using Messages;
using ServiceMessages;
using UnityEngine;

public interface LanePlayer : ISimulationCommandProvider, IBotData {
        
    void Dispose();
    int GetId();
    string GetName();
	string GetUserId();
	PlayerTeam GetTeam();
	void SetTeam(PlayerTeam playerTeam);
    PlayerCommand GetCommand(Simulation simulation);
    void Send(object message);
    void Send(string type, params object[] parameters);
    bool IsBot();
    Army GetArmy();
    PlayerProfileData GetProfile();
    EGameMode GameMode();
}

namespace Common
{
public class IdleReplacementBot : LanePlayer
{
	int id;
	PlayerProfileData profile;
	string userId, name;
	Army army;
	EGameMode gameMode;
	PlayerTeam team;

	public IdleReplacementBot(LanePlayer player)
	{
		this.id = player.GetId();
		// The name and user id are read from the profile copy, not from player.GetName() or
		// player.GetUserId().
		this.profile = player.GetProfile().Copy();
		this.userId = profile.pub.id;
		this.name = profile.pub.username;
		this.army = player.GetArmy();
		this.gameMode = player.GameMode();
		this.team = player.GetTeam();
	}

	public IdleReplacementBot(int id, PlayerProfileData profile, EGameMode gameMode, PlayerTeam team)
	{
		this.id = id;
		this.profile = profile.Copy();
		this.userId = profile.pub.id;
		this.name = profile.pub.username;
		// This reads the profile parameter, not the copy, and currentArmy must be a valid index
		// into armies.
		this.army = profile.armies[profile.currentArmy];
		this.gameMode = gameMode;
		this.team = team;
	}
	
	public void Dispose()
	{
	}
	
	public int GetId()
	{
		return id;
	}
	
	public string GetName()
	{
		return name;
	}
	
	public string GetUserId()
	{
		return userId;
	}
	
	public PlayerTeam GetTeam()
	{
		return team;
	}

	public void SetTeam(PlayerTeam playerTeam)
	{
		team = playerTeam;
	}
	
	public PlayerCommand GetCommand(Simulation simulation)
	{
		return null;
	}

	public void Send(object message)
	{
	}
	public void Send(string type, params object[] parameters)
	{
	}

	public bool IsBot()
	{
		return true;
	}
	
	public Army GetArmy()
	{
		return army;
	}
	
	public PlayerProfileData GetProfile()
	{
		return profile;
	}

	public EGameMode GameMode()
	{
		return gameMode;
	}

	public void SetNameObvious()
	{
		// Writes the stored name back into the copied profile's username, so the two agree again
		// if the username was changed.
		var tmp = name;
		name = tmp;
		profile.pub.username = tmp;
	}
}
}
