/*
 * Names the battle log list request and answer messages and a private table name.
 */
using ServiceMessages;

namespace Model
{
    public class BattleLog
    {
        // outgoing messages
        public const string LIST = "BattleLogList";
        public const string LIST_ANSWER = "BattleLogListAnswer";

        private const string BATTLELOG_TABLE_NAME = "BattleLog";
    }
}
