/*
 * Maps an EGameMode to a new GameMode object on every call, so no mode state is shared between
 * games.
 */
namespace Common
{
	public class GameModeFactory
	{
        public static GameMode Create(EGameMode mode)
        {
            switch (mode)
            {
                // All five tutorial values share TutorialMode, which is given the mode so it can
                // tell them apart.
                case EGameMode.Tutorial0:
                case EGameMode.Tutorial1:
                case EGameMode.Tutorial2:
                case EGameMode.Tutorial3:
                case EGameMode.Tutorial4:
                    return new TutorialMode(mode);

                case EGameMode.Ranked:
				    return new RankedMode();
                    
				case EGameMode.Challenge:
				    return new ChallengeMode();

                case EGameMode.Campaign:
				    return new CampaignMode();

				case EGameMode.ArenaTraining:
				    return new ArenaTrainingMode();

                case EGameMode.Replay:
				    return new ReplayMode();
                    
                case EGameMode.ClanBoss:
				    return new ClanBossMode();

                case EGameMode.Tournament:
                    return new TournamentMode();

                // Casual and any value not listed above both produce a CasualMode.
                case EGameMode.Casual:
                default:
                    return new CasualMode();
            }
		}
	}
}
