/*
 * GameStateRestore and Replay each hold optional start info and an ordered list of player
 * commands. GameStateRestore adds an optional state snapshot, and Replay adds the surrendering
 * team. Each converts to and from a positional binary Message, a DatabaseObject and a flat string
 * dictionary with dotted key prefixes, and copies itself through the binary form. The binary
 * layout is a presence flag and body for startInfo, then a command count followed by each command,
 * then the state flag and body or the team as an int. Reading must follow that exact order because
 * every field advances the shared offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;


using Persistence;

namespace Messages
{
  public class GameStateRestore : IMessage
{
    
    /// <summary>
    /// Null means absent; each form records the absence with a flag or a missing key.
    /// </summary>
    public GameStartInfo startInfo;
    
    // array
    public List<PlayerCommand> commands = new List<PlayerCommand>();
    
    public GameStateUpdate state;
  public GameStateRestore ()
  {
      }
  
  public void Serialize (Message message)
  {
      if (this.startInfo != null) {
          message.Add (true);
          startInfo.Serialize (message);
      } else {
          message.Add (false);
      }
      // A null list is written as count 0, so it reads back as an empty list rather than null.
      message.Add (commands == null ? 0 : this.commands.Count());
      if (commands != null) {
          foreach (var o in commands) {
              o.Serialize (message);
          }
      }
          
      if (this.state != null) {
          message.Add (true);
          state.Serialize (message);
      } else {
          message.Add (false);
      }
  }
      
  public void ParseFromMessage (Message message)
  {
      uint offset = 0;
      ParseFromMessage (message, ref offset);
  }
      
  public void ParseFromMessage (Message message, ref uint offset)
  {
      // A false flag leaves an existing startInfo in place, so parsing into a reused object can
      // keep its earlier start info; the state flag below behaves the same way.
      if (message.GetBoolean (offset++)) {
          if (startInfo == null) {
              startInfo = new GameStartInfo ();
          }
          startInfo.ParseFromMessage (message, ref offset);
      }
      // The count is an int compared against a uint index, so the comparison is done as long and a
      // negative count reads no commands.
      var commandsCount = message.GetInt (offset++);
      if (commands == null) {
          commands = new List<PlayerCommand> ();
      } else {
          commands.Clear ();
      }
      for(uint i = 0; i < commandsCount; i++) {
          PlayerCommand commands__i = null;
          if (commands.Count > i) {
              commands__i = commands[(int)i];
          } else {
              commands__i = new PlayerCommand();
              commands.Add (commands__i);
          }
          commands__i.ParseFromMessage (message, ref offset);
      }
          
      if (message.GetBoolean (offset++)) {
          if (state == null) {
              state = new GameStateUpdate ();
          }
          state.ParseFromMessage (message, ref offset);
      }
  }
      
  // Database --------------------------------------------------
  
  public DatabaseObject ToDatabaseObject ()
  {
      var dbObject = new DatabaseObject ();
      // The null flag is stored next to the object so the reader can tell an explicit null from a
      // missing key.
      dbObject.Set ("startInfo_is_null", this.startInfo == null);
      if (this.startInfo != null) {
          dbObject.Set ("startInfo", startInfo.ToDatabaseObject ());
      }
      var commands = new DatabaseArray ();
      this.commands.ForEach (o => {
          commands.Add (o.ToDatabaseObject ());
      });
      dbObject.Set ("commands", commands);    
      dbObject.Set ("state_is_null", this.state == null);
      if (this.state != null) {
          dbObject.Set ("state", state.ToDatabaseObject ());
      }
      return dbObject;
  }
      
  public void FromDatabaseObject (DatabaseObject dbObject)
  {
      // A true null flag clears the field. Otherwise the field is filled in place only when its
      // key exists, and left as it was when it does not.
      if (dbObject.GetBool ("startInfo_is_null") == true) {
          if (this.startInfo != null) { this.startInfo = null; }
      } else if (dbObject.Contains ("startInfo")) {
          if (startInfo == null) {
              startInfo = new GameStartInfo ();
          }
          startInfo.FromDatabaseObject (dbObject.GetObject ("startInfo"));
      }
      // Loaded commands are appended without clearing the list first, so loading into an object
      // that already has commands adds to them.
      var commands = dbObject.GetArray ("commands");
      if (commands != null) {
          for (int i = 0; i < commands.Count (); i++) {
              var v = new Messages.PlayerCommand ();
              v.FromDatabaseObject (commands.GetObject (i));
              this.commands.Add (v);
          }
      }
      if (dbObject.GetBool ("state_is_null") == true) {
          if (this.state != null) { this.state = null; }
      } else if (dbObject.Contains ("state")) {
          if (state == null) {
              state = new GameStateUpdate ();
          }
          state.FromDatabaseObject (dbObject.GetObject ("state"));
      }
  }
      
  // str Dictionary --------------------------------------------------
      
  public void SerializeIntoStrDictionary (Dictionary<string, string> _dict, string _prefix = "")
  {
      // The "!" key, with a null value, marks the object as present; DeserializeFromStrDictionary
      // returns null without it. Dictionary.Add throws on a duplicate key, so each prefix can be
      // written only once into the same dictionary.
      _dict.Add (_prefix + "!", null);
      if (this.startInfo != null) {
          startInfo.SerializeIntoStrDictionary (_dict, _prefix + "startInfo.");
      }
      // With an empty prefix, the count goes under "commands@n" and the commands under
      // "commands@0.", "commands@1." and so on.
      _dict.Add (_prefix + "commands@n", commands.Count.ToString ());
      for (int i = 0; i < commands.Count; i++) {
          Messages.PlayerCommand o = commands [i];
          if (o != null) {
              // A null command still counts toward commands@n but writes no keys under its prefix.
              o.SerializeIntoStrDictionary (_dict, _prefix + "commands@" + i.ToString () + ".");
          }
      }
      if (this.state != null) {
          state.SerializeIntoStrDictionary (_dict, _prefix + "state.");
      }
  }
      
  public static GameStateRestore DeserializeFromStrDictionary (Dictionary<string, string> _dict, string _prefix = "")
  {
      if (_dict.ContainsKey (_prefix + "!") == false) {
          return null;
      }
      var o = new GameStateRestore ();
      o.startInfo = Messages.GameStartInfo.DeserializeFromStrDictionary (_dict, _prefix + "startInfo.");
      // int.Parse throws when the count key is missing or not a number.
      int commands_count = int.Parse (_dict [_prefix + "commands@n"]);
      o.commands = new List<PlayerCommand> ();
      for (int i = 0; i < commands_count; i++) {
          o.commands.Add (Messages.PlayerCommand.DeserializeFromStrDictionary (_dict, _prefix + "commands@" + i.ToString () + "."));
      }
      o.state = Messages.GameStateUpdate.DeserializeFromStrDictionary (_dict, _prefix + "state.");
      return o;
  }
      
  // Equals --------------------------------------------------
      
  public override bool Equals (object other)
  {
      var o = other as Messages.GameStateRestore;
      if (o == null) {
          return false;
      }
      // A null startInfo or state on this object counts as equal to anything on the other. The
      // commands are compared element by element and in order.
      return (((this.startInfo == null || this.startInfo.Equals (o.startInfo))) && (this.commands.SequenceEqual (o.commands))
          && ((this.state == null || this.state.Equals (o.state))));
  }
      
  // HashCode --------------------------------------------------
  
  public override int GetHashCode ()
  {
      // Field hashes are combined as hash*7 plus the field's hash, starting from 13; null fields
      // add 0.
      var hash = 13;
      hash = (hash * 7) + (this.startInfo == null ? 0 : this.startInfo.GetHashCode ());
      hash = (hash * 7) + this.commands.GetHashCode ();
      hash = (hash * 7) + (this.state == null ? 0 : this.state.GetHashCode ());
      return hash;
  }
      
  // Copy --------------------------------------------------
      
  public GameStateRestore Copy ()
  {
      // Makes the copy by writing this object into a fresh Message and parsing it back into a new
      // instance, so the copy holds exactly what Serialize writes.
      Message message = Message.Create ("GameStateRestore");
      this.Serialize (message);
      var _copy = new GameStateRestore ();
      uint offset = 0;
      _copy.ParseFromMessage (message, ref offset);
      return _copy;
  }
 }   
}



namespace Messages
{
  public class Replay : IMessage
{
    
    public GameStartInfo startInfo;
    
    // array
    public List<PlayerCommand> commands = new List<PlayerCommand>();
    
    /// <summary>
    /// The team has no presence flag; every form stores it as an int.
    /// </summary>
    public Common.PlayerTeam teamSurrendered;
  public Replay ()
  {
      }
  
  public void Serialize (Message message)
  {
      if (this.startInfo != null) {
          message.Add (true);
          startInfo.Serialize (message);
      } else {
          message.Add (false);
      }
      message.Add (commands == null ? 0 : this.commands.Count());
      if (commands != null) {
          foreach (var o in commands) {
              o.Serialize (message);
          }
      }
          
      // The team takes the place of GameStateRestore's state section as the final field of the
      // layout.
      message.Add((int)this.teamSurrendered);
  }
      
  public void ParseFromMessage (Message message)
  {
      uint offset = 0;
      ParseFromMessage (message, ref offset);
  }
      
  public void ParseFromMessage (Message message, ref uint offset)
  {
      if (message.GetBoolean (offset++)) {
          if (startInfo == null) {
              startInfo = new GameStartInfo ();
          }
          startInfo.ParseFromMessage (message, ref offset);
      }
      var commandsCount = message.GetInt (offset++);
      if (commands == null) {
          commands = new List<PlayerCommand> ();
      } else {
          commands.Clear ();
      }
      for(uint i = 0; i < commandsCount; i++) {
          PlayerCommand commands__i = null;
          if (commands.Count > i) {
              commands__i = commands[(int)i];
          } else {
              commands__i = new PlayerCommand();
              commands.Add (commands__i);
          }
          commands__i.ParseFromMessage (message, ref offset);
      }
          
      // The int is cast without a range check, so any stored number becomes a PlayerTeam value,
      // even one that names no member.
      this.teamSurrendered = (Common.PlayerTeam) message.GetInt (offset++);  
  }
      
  // Database --------------------------------------------------
  
  public DatabaseObject ToDatabaseObject ()
  {
      var dbObject = new DatabaseObject ();
      dbObject.Set ("startInfo_is_null", this.startInfo == null);
      if (this.startInfo != null) {
          dbObject.Set ("startInfo", startInfo.ToDatabaseObject ());
      }
      var commands = new DatabaseArray ();
      this.commands.ForEach (o => {
          commands.Add (o.ToDatabaseObject ());
      });
      dbObject.Set ("commands", commands);    
      dbObject.Set ("teamSurrendered", (int)this.teamSurrendered);
      return dbObject;
  }
      
  public void FromDatabaseObject (DatabaseObject dbObject)
  {
      if (dbObject.GetBool ("startInfo_is_null") == true) {
          if (this.startInfo != null) { this.startInfo = null; }
      } else if (dbObject.Contains ("startInfo")) {
          if (startInfo == null) {
              startInfo = new GameStartInfo ();
          }
          startInfo.FromDatabaseObject (dbObject.GetObject ("startInfo"));
      }
      var commands = dbObject.GetArray ("commands");
      if (commands != null) {
          for (int i = 0; i < commands.Count (); i++) {
              var v = new Messages.PlayerCommand ();
              v.FromDatabaseObject (commands.GetObject (i));
              this.commands.Add (v);
          }
      }
      this.teamSurrendered = (Common.PlayerTeam) dbObject.GetInt ("teamSurrendered");
  }
      
  // str Dictionary --------------------------------------------------
      
  public void SerializeIntoStrDictionary (Dictionary<string, string> _dict, string _prefix = "")
  {
      _dict.Add (_prefix + "!", null);
      if (this.startInfo != null) {
          startInfo.SerializeIntoStrDictionary (_dict, _prefix + "startInfo.");
      }
      _dict.Add (_prefix + "commands@n", commands.Count.ToString ());
      for (int i = 0; i < commands.Count; i++) {
          Messages.PlayerCommand o = commands [i];
          if (o != null) {
              o.SerializeIntoStrDictionary (_dict, _prefix + "commands@" + i.ToString () + ".");
          }
      }
      _dict.Add(_prefix + "teamSurrendered", ((int)this.teamSurrendered).ToString());
  }
      
  public static Replay DeserializeFromStrDictionary (Dictionary<string, string> _dict, string _prefix = "")
  {
      if (_dict.ContainsKey (_prefix + "!") == false) {
          return null;
      }
      var o = new Replay ();
      o.startInfo = Messages.GameStartInfo.DeserializeFromStrDictionary (_dict, _prefix + "startInfo.");
      int commands_count = int.Parse (_dict [_prefix + "commands@n"]);
      o.commands = new List<PlayerCommand> ();
      for (int i = 0; i < commands_count; i++) {
          o.commands.Add (Messages.PlayerCommand.DeserializeFromStrDictionary (_dict, _prefix + "commands@" + i.ToString () + "."));
      }
      // int.Parse throws when the team key is missing, so a dictionary without it cannot be read
      // back.
      o.teamSurrendered = (Common.PlayerTeam) int.Parse(_dict[_prefix + "teamSurrendered"]);
      return o;
  }
      
  // Equals --------------------------------------------------
      
  public override bool Equals (object other)
  {
      var o = other as Messages.Replay;
      if (o == null) {
          return false;
      }
      return (((this.startInfo == null || this.startInfo.Equals (o.startInfo))) && (this.commands.SequenceEqual (o.commands))
          && (this.teamSurrendered.Equals (o.teamSurrendered)));
  }
      
  // HashCode --------------------------------------------------
  
  public override int GetHashCode ()
  {
      var hash = 13;
      hash = (hash * 7) + (this.startInfo == null ? 0 : this.startInfo.GetHashCode ());
      hash = (hash * 7) + this.commands.GetHashCode ();
      hash = (hash * 7) + this.teamSurrendered.GetHashCode ();
      return hash;
  }
      
  // Copy --------------------------------------------------
      
  public Replay Copy ()
  {
      Message message = Message.Create ("Replay");
      this.Serialize (message);
      var _copy = new Replay ();
      uint offset = 0;
      _copy.ParseFromMessage (message, ref offset);
      return _copy;
  }
 }   
}
