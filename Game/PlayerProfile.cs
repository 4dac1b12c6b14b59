/*
 * Loads the player profile from the server session and publishes it to the rest of the game. Start
 * waits for a connection, subscribes to session events, then requests the profile. A ProfileLoaded
 * reply is parsed into the static cache s_data, copied to data, and announced with PROFILE_LOADED.
 * Closing or restarting the session, or calling Refresh, clears the cache so that the next request
 * goes to the server.
 */
using UnityEngine;
using System.Collections;
using System;
using ServiceMessages;

public class PlayerProfile:MonoBehaviour {

	public ServiceMessages.PlayerProfileData data { get; private set; }
	public string UserId { get {return (data == null ? string.Empty : data.pub.id); }}

	/// <summary>
	/// The static cache outlives any single instance, so a new instance can publish the profile
	/// without a server round trip.
	/// </summary>
	static ServiceMessages.PlayerProfileData s_data;

	public static PlayerProfile 	Instance { get; private set; }
	/// <summary>
	/// Awake assigns Instance, but IsLoaded stays false until OnDataLoaded sets data.
	/// </summary>
	public static bool 				IsLoaded { get { return Instance != null && Instance.data != null;}}

	void Awake()
	{
		Instance = this;
	}

    IEnumerator Start()
    {
		while(!Lanes.ClientSession.IsConnected)
		{
			yield return null;
		}
		
		yield return new WaitForSeconds(0.5f);
        // Handlers are attached before the two sends, so the server's reply is received.
        Lanes.ClientSession.instance.OnMessage += OnServerMessage;
		Lanes.ClientSession.instance.OnSessionClosed += OnSessionClosed;
        Lanes.ClientSession.instance.OnSessionRestart += OnSessionStarted;
		Lanes.ClientSession.instance.Send("ProfileCheckReward");
        RequestProfile();
    }

    void OnDestroy()
    {
        if (Lanes.ClientSession.instance == null)
            return;

		Lanes.ClientSession.instance.OnMessage -= OnServerMessage;
		Lanes.ClientSession.instance.OnSessionClosed -= OnSessionClosed;
        Lanes.ClientSession.instance.OnSessionRestart -= OnSessionStarted;
    }

    void OnSessionClosed()
    {
        s_data = null;
    }

	void OnSessionStarted()
	{
	    s_data = null;
		RequestProfile();
	}

	void RequestProfile()
	{
		// With a cached profile, the profile is published immediately instead of being requested
		// again.
		if (s_data == null)
		{
		    Debug.Log("Requesting Profile");
			Lanes.ClientSession.instance.Send("ProfileRequest");
		}
		else
		{
			OnDataLoaded();
		}
	}

    void OnDataLoaded()
	{
		data = s_data;
		Messenger.Broadcast(MessengerEventsEnum.PROFILE_LOADED);
	}

	void OnServerMessage(ServiceMessages.Message m)
	{
		if(m.Type == "ProfileLoaded")
		{
		    s_data = new ServiceMessages.PlayerProfileData();
            try
            {
                s_data.ParseFromMessage(m);			
            }
            catch (Exception e)
            {
                Debug.LogError("There was a problem parsing the profile. Maybe using incompatible versions?");
                throw e;
            }
			OnDataLoaded();
			Debug.Log("Profile Loaded");
        }
    }

	public void Save()
	{
		ServiceMessages.Message m = ServiceMessages.Message.Create("ProfileSave");
		// data is used without a check, so this requires IsLoaded.
		data.Serialize(m);
		Lanes.ClientSession.instance.Send(m);
	}

	public void SaveAll()
	{
		ServiceMessages.Message m = ServiceMessages.Message.Create("ProfileSaveAll");
		data.Serialize(m);
		Lanes.ClientSession.instance.Send(m);
	}
	
	public void Refresh()
	{
		Lanes.ClientSession.instance.Send("ProfileRefresh");
		// data keeps the old profile until the ProfileLoaded reply replaces both the cache and
		// data.
		s_data = null;
	}
}
