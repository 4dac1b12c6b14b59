/*
 * Holds a room identifier, a team identifier and an optional BattleConfig, and converts them to
 * and from three forms: a positional Message, a DatabaseObject and a flat string dictionary. In
 * the Message form, ParseFromMessage must read entries in exactly the order Serialize writes them.
 * A boolean flag before the config tells the reader whether config entries follow. Copy clones the
 * object by writing it to a fresh Message and parsing that back, so it relies on both methods
 * staying in step.
 */
using System.Collections.Generic;
using ServiceMessages;
using Persistence;
namespace Messages {
    public class MatchMakingResponse: IMessage {
        public string roomId = string.Empty;
        public string teamId = string.Empty;
        public BattleConfig config;


        public MatchMakingResponse() {
        }

        /// <summary>
        /// Writes roomId, teamId, then a presence flag, followed by the config's own entries only
        /// when the flag is true; a null config therefore adds exactly three entries.
        /// </summary>
        public void Serialize(Message message) {
            message.Add(roomId);
            message.Add(teamId);
            if (config != null) {
                message.Add(true);
                config.Serialize(message);
            } else {
                message.Add(false);
            }
        }

        public void ParseFromMessage(Message message) {
            uint offset = 0;
            ParseFromMessage(message,ref offset);
        }

        /// <summary>
        /// Reads the fields in Serialize order and leaves offset just past the last entry consumed,
        /// so an enclosing parser can continue from there. A false flag leaves any existing config
        /// untouched rather than clearing it.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset) {
            roomId = message.GetString(offset++);
            teamId = message.GetString(offset++);
            if (message.GetBoolean(offset++)) {
                if (config == null) { config = new BattleConfig(); }
                config.ParseFromMessage(message,ref offset);
            }
        }

        public DatabaseObject ToDatabaseObject(){
            DatabaseObject dbObject = new DatabaseObject();
            dbObject.Set("roomId", roomId);
            dbObject.Set("teamId", teamId);
            // The explicit null flag lets FromDatabaseObject tell a stored null apart from a
            // missing key.
            dbObject.Set("config_is_null",config == null);
            if (config != null){ dbObject.Set("config",config.ToDatabaseObject()); }
        return dbObject;
        }

        public void FromDatabaseObject(DatabaseObject dbObject){
            roomId = dbObject.GetString("roomId", string.Empty);
            teamId = dbObject.GetString("teamId", string.Empty);
            // A true flag clears config; a false flag with no "config" key keeps whatever config
            // the object already had.
            if (dbObject.GetBool("config_is_null") == true){
                if (config != null){
                    config = null;
                }
            } else{
                if (dbObject.Contains("config")){
                    if (config == null) { config = new BattleConfig(); }
                    config.FromDatabaseObject(dbObject.GetObject("config"));
                }
            }
        }

        public void SerializeIntoStrDictionary(Dictionary<string,string> _dict, string _prefix=""){
        // The "!" key marks that an instance exists at this prefix. Nested config keys get
        // "config." appended, so prefix "a." gives "a.config.". Dictionary.Add throws if any key
        // is already present, so writing twice under one prefix fails.
        _dict.Add(_prefix+"!",null);
        _dict.Add(_prefix+"roomId", roomId);
        _dict.Add(_prefix+"teamId", teamId);
            if (config != null){config.SerializeIntoStrDictionary(_dict,_prefix+"config.");};
        }

        public static MatchMakingResponse DeserializeFromStrDictionary(Dictionary<string,string> _dict, string _prefix=""){
            if (!_dict.ContainsKey(_prefix + "!")) return null;
            MatchMakingResponse _instance = new MatchMakingResponse();
        // The indexer throws KeyNotFoundException if the marker is present but a field key is
        // missing.
        _instance.roomId = _dict[_prefix+"roomId"];
        _instance.teamId = _dict[_prefix+"teamId"];
        _instance.config = ServiceMessages.BattleConfig.DeserializeFromStrDictionary(_dict,_prefix+"config.");
            return _instance;
        }


        public override bool Equals(object other) {
            // Enforce Type
            MatchMakingResponse BC = other as MatchMakingResponse;
            if (BC == null) return false;

            // Checks
            if (!(
                        roomId.Equals(BC.roomId)
                        && teamId.Equals(BC.teamId)
                        && object.Equals(config, BC.config)
            )){
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each step multiplies the running value by 7 before adding the next field's hash, so
        /// field order affects the result; a null config adds 0.
        /// </summary>
        public override int GetHashCode() {
            int hash = 13;
            hash = (hash * 7) + roomId.GetHashCode();
            hash = (hash * 7) + teamId.GetHashCode();
            hash = (hash * 7) + ((config == null) ? 0 : config.GetHashCode());
            return hash;
        }

        /// <summary>
        /// Because the clone is built by parsing, config becomes a new instance rather than a
        /// shared reference.
        /// </summary>
        public MatchMakingResponse Copy(){
            Message _msg = ServiceMessages.Message.Create("MatchMakingResponse");
            Serialize(_msg);
            MatchMakingResponse _instance = new MatchMakingResponse();
            uint _offset = 0;
            _instance.ParseFromMessage(_msg, ref _offset);
            return _instance;
        }
    }
}
