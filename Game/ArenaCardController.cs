/*
 * Turns a button into a launcher for arena training in the scene named by arena_id, in a private
 * room.
 */
using InGame.Utils;
using UnityEngine;

public class ArenaCardController:MonoBehaviour
{
	public string arena_id;
	public UIButton button;
	
	void Start()
	{
		// Without an id the click handler is never registered, so the button does nothing.
		if (string.IsNullOrEmpty(arena_id))
		{
			Debug.LogError("ArenaCardController: you need to setup an arena_id");
			return;
		}
		EventDelegate.Add(button.onClick, OnClick);
	}
	
	private void OnClick()
	{
		GameManager.NextGameMode = Common.EGameMode.ArenaTraining;
		// The config is built from the local player's own profile, and only its scene id is then
		// overridden.
		ServiceMessages.BattleConfig config = Lanes.BattleConfigurator.CreateConfig(PlayerProfile.Instance.data.AsSingleElement(), Lanes.Content.Parser);
		config.sceneId = arena_id;
		FightLauncher.LaunchOnRoom(FightLauncher.PrivateRoomName(), string.Empty, config, true);
	}
}
