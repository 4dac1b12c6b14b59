namespace Common
{
	/// <summary>
	/// Each mode carries its EGameModeUtils.Flags bit, which HasAnyFlag tests. The five tutorials
	/// all carry the Tutorial bit and are told apart by a number in the bits above Tournament.
	/// Singleplayer carries no Flags bit (bit 1 is unused by Flags).
	/// </summary>
	public enum EGameMode
	{
		None = 0,
		Tutorial0 = 1,
		Singleplayer = 1 << 1,
		Ranked = 1 << 2,
		Casual = 1 << 3,
		Challenge = 1 << 4,
		ArenaTraining = 1 << 5,
		Campaign = 1 << 6,
		Replay = 1 << 7,
		ClanBoss = 1 << 8,
		Spectator = 1 << 9,
		Tournament = 1 << 10,
		Tutorial1 = 1 | (1 << 11),
		Tutorial2 = 1 | (2 << 11),
		Tutorial3 = 1 | (3 << 11),
		Tutorial4 = 1 | (4 << 11),
	}
}
