/*
 * Holds match-wide settings: a table of named global values and the lane length, invoker offset
 * and common-zone width. All of them come from GameStartInfo; the parameterless constructor keeps
 * the defaults and has no table.
 */
using System.Collections.Generic;
using Messages;

namespace Common
{
  public class Globals
  {

    Dictionary<string, float> rows;
    public float laneLength = 200f;
    public float invokerOffset = 40f;
    public float commonZone = 60.0f;

    public Globals()
    {
    }

    public Globals(GameStartInfo info)
    {
      rows = new Dictionary<string, float>();
      // Names and values are paired by index, and a repeated name makes Dictionary.Add throw.
      for (int i = 0; i < info.globalParams.Count; ++i)
      {
        rows.Add(info.globalParams[i], info.globalValues[i]);
      }
      laneLength = info.levelData.laneLength;
      invokerOffset = info.levelData.invokerOffset;
      commonZone = info.levelData.commonZone;
    }

    public float Get(string parameter)
    {
      // Unknown names yield 0, which callers cannot tell from a stored 0 without Has.
      if (Has(parameter))
      {
        return rows[parameter];
      }
      return 0;
    }

    internal bool Has(string parameter)
    {
      // rows is only set by the GameStartInfo constructor; after the empty constructor no
      // name is known.
      return rows != null && rows.ContainsKey(parameter);
    }
  }
}
