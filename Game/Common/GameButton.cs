namespace Common
{
	/// <summary>
	/// Power and Automatic are the buttons SpawnPowerup gives the units a power spawns; the commands
	/// that carry them are read back as SpawnUnitFromActivePowerUp and
	/// SpawnUnitFromAutomaticPowerUp, so they share those values.
	/// </summary>
	public enum GameButton
	{
		SpawnUnit = 0,
		Powerup = 1,
		RetreatBegin = 2,
		RetreatEnd = 3,
		SetMinionLane = 4,
		SpawnMinions = 5,
		Surrender = 6,
		Chat = 7,
		KillUnit = 8,
		SpawnUnitFromActivePowerUp = 9,
		SpawnUnitFromAutomaticPowerUp = 10,
		ServerCreateMinion = 11,
		ServerSpawnBonus = 12,
		ServerAnticipateBonus = 13,
		ServerDeployPowerup = 14,
		Power = SpawnUnitFromActivePowerUp,
		Automatic = SpawnUnitFromAutomaticPowerUp,
	}
}
