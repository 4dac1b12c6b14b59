using Common;

/// <summary>
/// Payload of PICKUP_CONTROL_ACTIVATE: the icon of the boost, the team that took it and how many
/// seconds it lasts.
/// </summary>
public class BoostData
{
	public string icon;
	public PlayerTeam team;
	public float time;
}
