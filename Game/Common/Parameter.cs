/*
 * Reads and edits parameter lists whose entries are "name:value" strings or bare names. Split
 * builds such a list from one comma-separated text. FindParameter returns the text after the first
 * colon of the first entry with a matching name, and the typed Parse methods build on it,
 * returning their default when that text is empty. Parameters wraps one list, keeping the caller's
 * list itself rather than a copy, and forwards to these helpers. DestinationUtils turns a lane
 * choice and a forward offset into a destination clamped to the lane's length.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using InGame.Utils;

namespace Common {
  public class Parameter {
  
    public Parameter () {
    }
  
    // Parses a float parameter
    // If the float ends in a %, the value gets divided by 100
    // Use this for percentages!
    public static float ParseFactor (List<string> parameters, 
        string name, float defaultValue = 0f) {
      float result = defaultValue;
      string strValue = FindParameter (parameters, name);
      if (strValue == String.Empty) {
        return defaultValue;
      }
      // Example: "25%" drops the sign, parses 25 and returns 0.25. A value that is only "%" skips
      // this branch and goes to the plain parse.
      if (strValue.Length > 1 && strValue[strValue.Length-1]=='%') {
        // On a failed parse TryParse sets result to 0, so a malformed value yields 0 rather than
        // defaultValue; the same holds in the other numeric parsers.
        float.TryParse(
          strValue.Substring(0, strValue.Length-1),
          NumberStyles.Float,
          CultureInfo.InvariantCulture, out result);
        result = result / 100;
      }
      else {
        float.TryParse (strValue,
        NumberStyles.Float,
        CultureInfo.InvariantCulture,
        out result);
      }
      return result;
    }
    
    public static float ParseFloat (List<string> parameters, 
        string name, 
        float defaultValue = 0f) {
      float result = defaultValue;
      string strValue = FindParameter (parameters, name);
      if (strValue == String.Empty) {
        return defaultValue;
      }
      float.TryParse (strValue,
          NumberStyles.Float,
          CultureInfo.InvariantCulture, out result);
      return result;
    }

    public static int ParseInt (List<string> parameters,
        string name,
        int defaultValue = 0) {
      int result = defaultValue;
      string strValue = FindParameter (parameters, name);
      if (strValue == String.Empty) {
        return defaultValue;
      }
      // No culture is passed here, so unlike the float parsers this parse uses the current
      // culture.
      int.TryParse (FindParameter (parameters, name), out result);
      return result;
    }
    
    public static bool ParseBool (List<string> parameters,
        string name,
        bool defaultValue = false) {
      int result = defaultValue ? 1 : 0;

      // fast check for parameter presence
      if (parameters.Contains(name)) {
        return true;
      }

      // Lowering the text lets "Yes" and "TRUE" match. Any other text is read as an integer and is
      // true only above zero, so "no", "0" or unparsable text give false, not the default.
      string strValue = FindParameter (parameters, name).ToLowerInvariant();
      if (strValue == String.Empty) {
        return defaultValue;
      }
      if (strValue == "yes" || strValue == "true") {
        return true;
      }

      int.TryParse (strValue, out result);
      return result > 0;

    }

    public static string ParseString (List<string> parameters,
        string name,
        string defaultValue = "") {
      string result = FindParameter (parameters, name);
      if (result == String.Empty) {
        return defaultValue;
      }
      return result;
    }

    public static T ParseEnum<T> (List<string> parameters,
        string name,
        T defaultValue)
        where T : struct, IConvertible {
      if( !typeof(T).IsEnum ) {
        throw new ArgumentException("Precondition: 'T : Enum'");
      }

      string strValue = FindParameter (parameters, name);
      if (strValue == String.Empty) {
        return defaultValue;
      }
      // Enum.Parse here is case-sensitive and throws ArgumentException for text that names no
      // member.
      return (T) Enum.Parse (typeof(T), strValue);
    }

    // Splits a paramerter string into individual parameters
    public static List<string> Split (string s) {
      
      // Empty input gives an empty list rather than a list holding one empty entry.
      if (s.Length<=0) return new List<string>();
      
      // The scan runs from the end, so a character lies outside quotes when an even number of
      // quotes are to its right. Example: a:1, b:"x, y" gives ["a:1", "b:x, y"]. The space after
      // the first comma is dropped, but the comma and space inside the quotes are kept.
      int quoteCount = 0;
      
      var result = new List<string> ();
      for (int i=s.Length-1;i>=0;i--) {
        if (s[i]=='"') quoteCount++;
        else if (s[i]==' ' && quoteCount%2==0) {
          s = s.Remove (i, 1);
        }
        else if (s[i]==',' && quoteCount%2==0) {
          s = s.Remove (i,1);
          // Everything right of the comma becomes one entry with its quotes removed, and the
          // string is then cut at the comma.
          result.Add (s.Substring (i, s.Length-i).Replace("\"",String.Empty));
          s = s.Remove (i);
        }        
      }
      result.Add (s.Replace("\"",String.Empty));
      // Entries were collected from last to first, so reversing restores their order in the text.
      result.Reverse ();
      return result;
    }
    
    // Finds a parameter and returns it's value
    public static string FindParameter (List<string> parameters, string name) {
      foreach (var param in parameters) {
        // Only the first colon separates the name, so "a:b:c" has name "a" and value "b:c".
        // Entries without a colon never match. An entry "name:" returns an empty string, which
        // callers treat like a missing parameter.
        int c = param.IndexOf(':');
        if (c>=0 &&
            param.Substring(0, c) == name) {
            return param.Substring(c+1);
        }
      }
      return String.Empty;
    }
    
    public static List<string> GetNames (List<string> parameters) {
      List<string> result = new List<string> ();
      foreach (var p in parameters) {
        // An entry without a colon contributes its whole text as the name.
        var splits = p.Split (":"[0]);
        result.Add (splits[0]);   
      }
      return result;
    }
    
    public static void CapitalizeFirst (List<string> parameters) {
      for (int i = 0; i < parameters.Count; ++i) {
        if (parameters[i].Length > 0) {
          // Only the first character changes; for example "speed:2" becomes "Speed:2".
          parameters[i] = parameters[i].First().ToString().ToUpper() + parameters[i].Substring(1);
        } else {
          parameters[i] = "";
        }
      }
    }
    
    /// <summary>
    /// The list is edited in place and also returned. Example with replacement 3: "damage:10*{L}%"
    /// becomes "damage:10*3%", the text "10*3" between the colon and the '%' is evaluated, and the
    /// entry becomes "damage:30%".
    /// </summary>
    public static List<string> Replace<T> (List<string> parameters, T replacement, string token="{L}") {
        
      for (int i = 0; i < parameters.Count; ++i) {
        string param = parameters[i];
        int tokPos = param.IndexOf (token);
        if (tokPos < 0) continue;
            
        string newparam = param.Replace (token, replacement.ToString ());
            
        // search backwards from the token for the ':'
        for ( ; newparam[tokPos] != ':'; tokPos--) {}
        tokPos++; // move one down to the expression
            
        // search forward until '%' or EOS
        int endToken = tokPos + 1;
        for ( ; endToken < newparam.Length && newparam[endToken] != '%'; endToken++) {}
            
        // evaluate the expression
        newparam =
            newparam.Substring (0, tokPos) + 
            MathEvaluator.Evaluate (newparam.Substring (tokPos, endToken-tokPos), false).ToString (CultureInfo.InvariantCulture) + 
            newparam.Substring (endToken);
        parameters[i] = newparam;
      }
      return parameters;
    }
 
    // Remove parameter with this name
    internal static void Remove (List<string> list, string p) {
      string prefix = p + ":";
      // Walking backwards keeps RemoveAt from shifting entries that have not been checked yet.
      // Every matching entry is removed, but a bare name without a colon is not.
      for (int i=list.Count-1; i>=0; i--) {
        if (list[i].StartsWith(prefix)) {
          list.RemoveAt(i);
        }
      }
    }

    /// <summary>
    /// Unlike FindParameter, a bare name without a colon also counts as present here.
    /// </summary>
    internal static bool Has (List<string> parameters, string name) {
      foreach (var param in parameters) {
        var splits = param.Split (":"[0]);
        if (splits[0] == name) {
          return true;
        }
      }
      return false;
    }

    // Assures that a parameter is in the list
    // either by overwriting an existing parameter with the same name
    // or by adding it to the end of the list.
    // For example:
    // Assure(["arg1"], "arg2") yields ["arg1", "arg2"]
    // Assure(["arg1:old:param", "arg2"], "arg1:new:param") yields ["arg1:new:param", "arg2"]
    internal static void Assure (List<string> list, string param) {
      // Only the first entry with the same name is overwritten; later duplicates stay.
      var names = param.Split(':');
      var name = names[0];
      for (int i=0; i<list.Count; i++) {
        if (list[i].Split(':')[0] == name) {
          list[i] = param;
          return;
        }
      }
      // not found
      list.Add(param);
    }

    internal static string ToString(List<string> parameters) {
      return parameters.Format ("", "", ";");
    }
  }
  
  public class Parameters {
    
    private List<string> parameters;
    
    public Parameters () {
      parameters = new List<string>();
    }
    
    public Parameters (List<string> list) {
      parameters = list;
    }
    
    public void Add (string key, string value) {
      parameters.Add (String.Format ("{0}:{1}", key, value));
    }
    
    public void Add (string key, int value) {
      parameters.Add (String.Format ("{0}:{1}", key, value));
    }
    
    public void Add (string key, float value) {
      // The float is formatted with the invariant culture, so the invariant parsers can read it
      // back.
      parameters.Add (String.Format (CultureInfo.InvariantCulture, "{0}:{1}", key, value));
    }
    
    public bool Contains (string name) {
      // Bare names and entries with an empty value both report false, because the check goes
      // through FindParameter.
      return Parameter.FindParameter (parameters, name) != String.Empty;
    }
    
    public float ParseFloat (string name, float defaultValue = 0f) {
      return Parameter.ParseFloat (parameters, name, defaultValue);
    }

    public int ParseInt (string name,
        int defaultValue = 0) {
      return Parameter.ParseInt (parameters, name, defaultValue);
    }
    
    public bool ParseBool (string name,
        bool defaultValue = false) {
      return Parameter.ParseBool (parameters, name, defaultValue);
    }

    public string ParseString (string name,
        string defaultValue = "") {
      return Parameter.ParseString (parameters, name, defaultValue);
    }
        
    public List<string> GetParameterNames () {
      return Parameter.GetNames (parameters);
    }
    
    /// <summary>
    /// This is the wrapped list itself, so changes made through it show up in this object.
    /// </summary>
    public List<string> Get () { return parameters; }
    
  }

  public static class DestinationUtils {
    public enum Lane {
      Same,
      Other
    };

    public struct Parameters {
        public Lane lane;
        public float posXDelta;
    }
    public static Messages.Destination CalculateDestination (
        Globals globals,
        Parameters parameters,
        GameObject unit)
    {
        return CalculateDestination (globals, parameters.posXDelta, parameters.lane, unit);
    }

    /// <summary>
    /// The x offset is scaled by SpeedFactor and the result is clamped to half the lane length on
    /// either side. Example: laneLength 100, posx 40, factor 1 and delta 20 give 60, which is
    /// clamped to 50.
    /// </summary>
    public static Messages.Destination CalculateDestination (
        Globals globals,
        float posXDelta, 
        Lane lane,
        GameObject unit) {
      var result = new Messages.Destination ();
      result.posx = unit.posx + GameUtils.SpeedFactor(unit)*posXDelta;
      result.posx = Math.Max (-globals.laneLength/2f,
          Math.Min (result.posx, globals.laneLength/2f));
      switch (lane) {
        case Lane.Other:
          result.lane = GameUtils.OtherLane (unit.lane);
          break;
        // Default falls through to Same, so any lane value other than Other keeps the unit's lane.
        default:
        case Lane.Same:
            result.lane = unit.lane;
            break;
      }
      return result;
    }
  }
}
