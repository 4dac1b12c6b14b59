/*
 * Holds a quest template and produces per-player instances by substituting quest parameters into
 * its text fields. Instantiate copies timeNext, timePass, slot and obtain unchanged and runs name,
 * icon, filter, chain and each stage's reward, text and text arguments through
 * QuestParameters.Apply. It returns a new Quest and leaves the template's own fields as they were.
 * ParametrizedId derives an identifier from the id and the parameter values.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ServiceMessages;
using InGame.Utils;
using Lanes;

namespace Model
{
	[DebuggerDisplay("{id}({name})")]
	public class Quest
	{
		public enum Obtain
		{
			Default,
			Once,
			Never,
			First
		}

		public string                        id;
		public string                        name;
		public string                        icon;
		public string                        filter;
		public float                         timeNext;
		public float                         timePass;
		public int                           slot;
		public string                        chain;
		public Obtain                        obtain;
		public List<Stage>                   stages     = new List<Stage>();
		public List<QuestParameters.Type>    parameters = new List<QuestParameters.Type>();

		public class Stage
		{
			[DebuggerDisplay("{text}")]
			public List<Condition>   conditions = new List<Condition>();
			public string            reward     = string.Empty;
			public string            text       = string.Empty;
			public List<string>      textArgs   = new List<string>();
		}

	    internal Quest Instantiate(MetaContentParser content, PlayerProfileData profile, List<QuestParameter> parameters)
		{
			var quest = new Quest();

			quest.id        = id;
		    quest.name      = QuestParameters.Apply(name,      parameters, content, profile);
		    quest.icon      = QuestParameters.Apply(icon,      parameters, content, profile);
		    quest.filter    = QuestParameters.Apply(filter,    parameters, content, profile);
		    quest.chain     = QuestParameters.Apply(chain,     parameters, content, profile);
			quest.timeNext  = timeNext;
			quest.timePass  = timePass;
			quest.slot      = slot;
			quest.obtain    = obtain;
		    quest.parameters = this.parameters.Clone().ToList();

			quest.stages = stages.Select(
				s =>
				{
					var stage = new Stage();
					// The instance stage holds the same condition list object as the template
					// stage, and those conditions do not go through parameter substitution here. A
					// change to that list is therefore seen by the template and by every instance.
					stage.conditions = s.conditions;
                    stage.reward     = QuestParameters.Apply(s.reward, parameters, content, profile);
                    stage.text       = QuestParameters.Apply(s.text, parameters, content, profile);
                    stage.textArgs   = s.textArgs.Select(arg => QuestParameters.Apply(arg, parameters, content, profile)).ToList();
					return stage;
				}).ToList();

			return quest;
		}

	    public string ParametrizedId(List<QuestParameter> list)
	    {
		    // With no parameters the result is the bare id. Otherwise the parameter values are
		    // passed to FormatConvert with "(", ")" and "," as its arguments, and the result is
		    // appended to the id.
		    return id + (list.Count <= 0 ? string.Empty : list.FormatConvert(param => param.value, "(", ")", ","));
	    }
    }
}
