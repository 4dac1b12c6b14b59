/*
 * Describes one quest condition as raw strings from content and builds per-player copies of it.
 * Instantiate runs each string field through QuestParameters.Apply with the quest's parameters.
 * The repeat and eval_last properties parse the resulting text on every read, so any parameter
 * placeholders in the count fields are resolved before parsing.
 */
using ServiceMessages;
using Lanes;
using System.Collections.Generic;
using System.Diagnostics;
using Common;

namespace Model
{
    [DebuggerDisplay("{id}")]
    public class Condition
    {
        public string id                = string.Empty;
        public string trigger           = string.Empty;
        public string target            = string.Empty;
        public string with              = string.Empty;
        public string without           = string.Empty;
        public string repeat_str        = "1";
        public string eval_last_str     = string.Empty;
        public string contextExpression = string.Empty;
        /// <summary>
        /// Defaults to allowing the condition in the tutorial, ranked and casual modes together.
        /// </summary>
        public EGameModeUtils.Flags modes  = EGameModeUtils.Flags.Tutorial | EGameModeUtils.Flags.Ranked | EGameModeUtils.Flags.Casual;

        /// <summary>
        /// Parsed on every read. Any text that int.TryParse rejects, such as an empty string, gives
        /// 1, while "0" or a negative number is returned as is.
        /// </summary>
        public int repeat
        {
            get
            {
                int value;
                if (int.TryParse(repeat_str, out value))
                {
                    return value;
                }

                return 1;
            }
        }

        /// <summary>
        /// Unlike repeat, a failed parse yields 0, because TryParse sets value to 0 before
        /// returning false.
        /// </summary>
        public int eval_last
        {
            get
            {
                int value;
                int.TryParse(eval_last_str, out value);
                return value;
            }
        }

        internal Condition Instantiate(MetaContentParser content, PlayerProfileData profile, List<QuestParameter> parameters)
        {
            var condition            = new Condition();
            condition.id             = id;
            condition.trigger        = QuestParameters.Apply(trigger,        parameters, content, profile);
            condition.with           = QuestParameters.Apply(with,           parameters, content, profile);
            condition.without        = QuestParameters.Apply(without,        parameters, content, profile);
            condition.target         = QuestParameters.Apply(target,         parameters, content, profile);
            condition.repeat_str     = QuestParameters.Apply(repeat_str,     parameters, content, profile);
            condition.eval_last_str  = QuestParameters.Apply(eval_last_str,  parameters, content, profile);
            condition.contextExpression = QuestParameters.Apply(contextExpression, parameters, content, profile);
            condition.modes          = modes;
            return condition;
        }
    }
}
