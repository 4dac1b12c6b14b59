/*
 * Settles casual games by reporting the result to the quest triggers and then counting unit usage.
 * Only the winner is reported with true, and both a loss and a draw pass false. Arena training and
 * challenge games reuse this behaviour and differ only in their Mode value.
 */
using Lanes;
using ServiceMessages;

namespace Common
{
	public class CasualMode : RankedMode
	{
		public override EGameMode Mode { get { return EGameMode.Casual; } }

        #region On Finish
        public override void UpdateWinnerProfile(PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation, PlayerTeam team)
        {
            QuestTrigger.OnFinish(simulation, profile, metaContent, true);
            CountUnitUsage(profile);
        }
        public override void UpdateLoserProfile(PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation, PlayerTeam team)
        {
            QuestTrigger.OnFinish(simulation, profile, metaContent, false);
            CountUnitUsage(profile);
        }
        public override void UpdateDrawProfile(PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation, PlayerTeam team)
        {
            // A draw passes false, just like a loss, so quest triggers cannot tell the two apart.
            QuestTrigger.OnFinish(simulation, profile, metaContent, false);
            CountUnitUsage(profile);
            #endregion
        }
    }

	/// <summary>
	/// Start, bot creation and settlement all come from CasualMode; only the reported Mode changes.
	/// </summary>
	public class ArenaTrainingMode : CasualMode
	{
		public override EGameMode Mode { get { return EGameMode.ArenaTraining; } }
	}
	
	public class ChallengeMode : CasualMode
	{
		public override EGameMode Mode { get { return EGameMode.Challenge; } }
	}
}
