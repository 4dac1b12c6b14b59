/*
 * Message type name used to assign a teammate.
 */
namespace TeamMateFinder {

    public class TeamMateFinder {
        public const string ASSIGN_TEAM_MATE = "TeamMateFinderAssignTeamMate";        
    }
}
