using System;
using System.Collections.Generic;
using Lanes;
using Messages;
using ServiceMessages;

namespace Common
{
	/// <summary>
	/// The rules of one kind of match: how the simulation is set up and when it ends, who wins,
	/// which bot fills an empty seat, and what a finished match does to each player's profile.
	/// GameModeFactory picks the implementation from an EGameMode.
	/// </summary>
	public interface GameMode
	{
		EGameMode Mode { get; }

		void Start(Simulation simulation, GameStartInfo info, ref GameObjectIdCounter objectIdCounter);
		bool Finished(Simulation simulation);
		PlayerTeam GetWinner(Simulation simulation);

		LanePlayer CreateBot(MetaContentParser metaContent, int bot_id, int seed, PlayerTeam team, IEnumerable<LanePlayer> players, bool victim, BattleConfig battleConfig);
		GameStartInfo CreateGameStartInfo(Random random, BattleConfig battleConfig, List<LanePlayer> lanePlayers, ContentParser content = null, MetaContentParser metacontent = null);

		void UpdateWinnerProfile(PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation, PlayerTeam team);
		void UpdateLoserProfile(PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation, PlayerTeam team);
		void UpdateDrawProfile(PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation, PlayerTeam team);
		void UpdateELO(IEnumerable<LanePlayer> players, PlayerTeam winnerTeam, Simulation simulation, MetaContentParser metaContent);
	}
}
