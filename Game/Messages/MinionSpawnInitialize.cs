/*
 * Holds the starting lane, the starting pool amount and the starting auto cooldown for minion
 * spawning, with Message, DatabaseObject and string-dictionary conversions. None of the fields can
 * be null, so the Message form has no presence flags: it is always an int, an int and a float, in
 * that order. Serialize and ParseFromMessage must keep that order. Copy goes through the Message
 * form, so it also depends on it.
 */
using System.Collections.Generic;
using ServiceMessages;
using Persistence;
namespace Messages {
    public class MinionSpawnInitialize: IMessage {
        public int startingLane;
        public int startingPoolAmount;
        public float startingAutoCooldown;


        public MinionSpawnInitialize() {
        }

        /// <summary>
        /// Adds exactly three entries; PlayerConfig embeds these right after its own presence flag.
        /// </summary>
        public void Serialize(Message message) {
            message.Add(startingLane);
            message.Add(startingPoolAmount);
            message.Add(startingAutoCooldown);
        }

        public void ParseFromMessage(Message message) {
            uint offset = 0;
            ParseFromMessage(message,ref offset);
        }

        /// <summary>
        /// Advances offset by exactly three, leaving it on the next entry for an enclosing parser.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset) {
            startingLane = message.GetInt(offset++);
            startingPoolAmount = message.GetInt(offset++);
            startingAutoCooldown = message.GetFloat(offset++);
        }

        public DatabaseObject ToDatabaseObject(){
            DatabaseObject dbObject = new DatabaseObject();
            dbObject.Set("startingLane", startingLane);
            dbObject.Set("startingPoolAmount", startingPoolAmount);
            dbObject.Set("startingAutoCooldown", startingAutoCooldown);
        return dbObject;
        }

        public void FromDatabaseObject(DatabaseObject dbObject){
            // Missing keys fall back to 0 for every field.
            startingLane = dbObject.GetInt("startingLane", 0);
            startingPoolAmount = dbObject.GetInt("startingPoolAmount", 0);
            startingAutoCooldown = dbObject.GetFloat("startingAutoCooldown", 0);
        }

        public void SerializeIntoStrDictionary(Dictionary<string,string> _dict, string _prefix=""){
        _dict.Add(_prefix+"!",null);
        _dict.Add(_prefix+"startingLane", startingLane.ToString());
        _dict.Add(_prefix+"startingPoolAmount", startingPoolAmount.ToString());
        // The "R" format with the invariant culture keeps enough digits to round-trip the float
        // and always uses '.' as the decimal separator. This lets the float.Parse below read back
        // the same value under any thread culture.
        _dict.Add(_prefix+"startingAutoCooldown", startingAutoCooldown.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        }

        public static MinionSpawnInitialize DeserializeFromStrDictionary(Dictionary<string,string> _dict, string _prefix=""){
            if (!_dict.ContainsKey(_prefix + "!")) return null;
            MinionSpawnInitialize _instance = new MinionSpawnInitialize();
        // int.Parse throws FormatException on non-numeric text, and the indexer throws if a key is
        // missing even though the "!" marker exists.
        _instance.startingLane = int.Parse(_dict[_prefix+"startingLane"]);
        _instance.startingPoolAmount = int.Parse(_dict[_prefix+"startingPoolAmount"]);
        _instance.startingAutoCooldown = float.Parse(_dict[_prefix+"startingAutoCooldown"], System.Globalization.CultureInfo.InvariantCulture);
            return _instance;
        }


        /// <summary>
        /// The float comparison uses Single.Equals, so two NaN cooldowns compare equal, unlike with
        /// the == operator.
        /// </summary>
        public override bool Equals(object other) {
            // Enforce Type
            MinionSpawnInitialize BC = other as MinionSpawnInitialize;
            if (BC == null) return false;

            // Checks
            if (!(
                        startingLane.Equals(BC.startingLane)
                        && startingPoolAmount.Equals(BC.startingPoolAmount)
                        && startingAutoCooldown.Equals(BC.startingAutoCooldown)
            )){
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same multiply-by-7 combination as the other message types; field order changes the
        /// result.
        /// </summary>
        public override int GetHashCode() {
            int hash = 13;
            hash = (hash * 7) + startingLane.GetHashCode();
            hash = (hash * 7) + startingPoolAmount.GetHashCode();
            hash = (hash * 7) + startingAutoCooldown.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Round-trips through a Message, so the clone's values are exactly what the three-entry
        /// layout carries.
        /// </summary>
        public MinionSpawnInitialize Copy(){
            Message _msg = ServiceMessages.Message.Create("MinionSpawnInitialize");
            Serialize(_msg);
            MinionSpawnInitialize _instance = new MinionSpawnInitialize();
            uint _offset = 0;
            _instance.ParseFromMessage(_msg, ref _offset);
            return _instance;
        }
    }
}
