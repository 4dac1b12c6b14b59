/*
 * Describes one player's setup: connection data, public profile, a list of units, leader, tower
 * and minion unit descriptions, a list of tiers, minion spawn settings and a parameters string. In
 * the Message form, each optional object is written as a boolean flag followed by its own entries,
 * and each list as a count followed by that many elements. ParseFromMessage reads in the same
 * sequence, so reordering a field in one without the other shifts every later read. The
 * DatabaseObject and string-dictionary forms name each field by key instead of position. Nested
 * types convert themselves through the same method family, and Copy clones the object by a Message
 * round trip.
 */
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;
using Persistence;
using InGame.Utils;
namespace Messages {
    public class PlayerConfig: IMessage {
        public PlayerConnectionData connection;
        public PublicProfile profile;
        /// <summary>
        /// Starts as an empty list; ToDatabaseObject, SerializeIntoStrDictionary, Equals and
        /// GetHashCode use it without a null check.
        /// </summary>
        public List<UnitDescription> units = new List<UnitDescription>();
        public UnitDescription leader;
        public UnitDescription tower;
        /// <summary>
        /// Starts as an empty list and is used unchecked by the same methods as units.
        /// </summary>
        public List<Tier> tiers = new List<Tier>();
        public UnitDescription minion;
        public MinionSpawnInitialize minionSpawnInit;
        /// <summary>
        /// Starts empty; Equals and GetHashCode call methods on it directly.
        /// </summary>
        public string parameters= string.Empty ;


        public PlayerConfig() {
        }

        /// <summary>
        /// With every optional object null and both lists empty, this writes nine entries: six
        /// false flags, two zero counts and parameters.
        /// </summary>
        public void Serialize(Message message) {
            if (connection != null) {
                message.Add(true);
                connection.Serialize(message);
            } else {
                message.Add(false);
            }
            if (profile != null) {
                message.Add(true);
                profile.Serialize(message);
            } else {
                message.Add(false);
            }
            // A null list is written as count 0, so the reader rebuilds it as an empty list.
            message.Add(units == null?0:units.Count());
            if (units != null) {
                foreach (UnitDescription elem in units){
                    elem.Serialize(message);
                }
            }
            if (leader != null) {
                message.Add(true);
                leader.Serialize(message);
            } else {
                message.Add(false);
            }
            if (tower != null) {
                message.Add(true);
                tower.Serialize(message);
            } else {
                message.Add(false);
            }
            message.Add(tiers == null?0:tiers.Count());
            if (tiers != null) {
                foreach (Tier elem in tiers){
                    elem.Serialize(message);
                }
            }
            if (minion != null) {
                message.Add(true);
                minion.Serialize(message);
            } else {
                message.Add(false);
            }
            if (minionSpawnInit != null) {
                message.Add(true);
                minionSpawnInit.Serialize(message);
            } else {
                message.Add(false);
            }
            message.Add(parameters);
        }

        public void ParseFromMessage(Message message) {
            uint offset = 0;
            ParseFromMessage(message,ref offset);
        }

        /// <summary>
        /// The shared offset is passed by ref into each nested parser, which advances it by however
        /// many entries that object used.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset) {
            if (message.GetBoolean(offset++)) {
                if (connection == null) { connection = new PlayerConnectionData(); }
                connection.ParseFromMessage(message,ref offset);
            }
            if (message.GetBoolean(offset++)) {
                if (profile == null) { profile = new PublicProfile(); }
                profile.ParseFromMessage(message,ref offset);
            }
            // The count is read before any elements; after the Clear below, each of the
            // units_length elements is parsed into a newly added UnitDescription.
            int units_length = message.GetInt(offset++);
            if (units == null) {
                units = new List<UnitDescription>();
            }else{
                units.Clear();
            }
            // The uint counter is compared with an int count by widening both to long, so a
            // negative count reads no elements instead of looping.
            for (uint i=0; i<units_length; i++){
                UnitDescription curr = null;
                if (units.Count > i){
                    curr = units[(int)i];
                } else{
                    curr = new UnitDescription();
                    units.Add(curr);
                }
                curr.ParseFromMessage(message,ref offset);
            }
            if (message.GetBoolean(offset++)) {
                if (leader == null) { leader = new UnitDescription(); }
                leader.ParseFromMessage(message,ref offset);
            }
            if (message.GetBoolean(offset++)) {
                if (tower == null) { tower = new UnitDescription(); }
                tower.ParseFromMessage(message,ref offset);
            }
            // Same count-then-elements scheme as units; a count of 0 leaves tiers empty.
            int tiers_length = message.GetInt(offset++);
            if (tiers == null) {
                tiers = new List<Tier>();
            }else{
                tiers.Clear();
            }
            for (uint i=0; i<tiers_length; i++){
                Tier curr = null;
                if (tiers.Count > i){
                    curr = tiers[(int)i];
                } else{
                    curr = new Tier();
                    tiers.Add(curr);
                }
                curr.ParseFromMessage(message,ref offset);
            }
            if (message.GetBoolean(offset++)) {
                if (minion == null) { minion = new UnitDescription(); }
                minion.ParseFromMessage(message,ref offset);
            }
            if (message.GetBoolean(offset++)) {
                if (minionSpawnInit == null) { minionSpawnInit = new MinionSpawnInitialize(); }
                minionSpawnInit.ParseFromMessage(message,ref offset);
            }
            // The string is the last entry, so the final offset points just past it.
            parameters = message.GetString(offset++);
        }

        public DatabaseObject ToDatabaseObject(){
            DatabaseObject dbObject = new DatabaseObject();
            dbObject.Set("connection_is_null",connection == null);
            if (connection != null){ dbObject.Set("connection",connection.ToDatabaseObject()); }
            dbObject.Set("profile_is_null",profile == null);
            if (profile != null){ dbObject.Set("profile",profile.ToDatabaseObject()); }
            // Lists carry no null flag here; each element is stored as its own nested
            // DatabaseObject in order.
            DatabaseArray units = new DatabaseArray();;
            this.units.ForEach(o => { units.Add(o.ToDatabaseObject()); });
            dbObject.Set("units", units);
            dbObject.Set("leader_is_null",leader == null);
            if (leader != null){ dbObject.Set("leader",leader.ToDatabaseObject()); }
            dbObject.Set("tower_is_null",tower == null);
            if (tower != null){ dbObject.Set("tower",tower.ToDatabaseObject()); }
            DatabaseArray tiers = new DatabaseArray();;
            this.tiers.ForEach(o => { tiers.Add(o.ToDatabaseObject()); });
            dbObject.Set("tiers", tiers);
            dbObject.Set("minion_is_null",minion == null);
            if (minion != null){ dbObject.Set("minion",minion.ToDatabaseObject()); }
            dbObject.Set("minionSpawnInit_is_null",minionSpawnInit == null);
            if (minionSpawnInit != null){ dbObject.Set("minionSpawnInit",minionSpawnInit.ToDatabaseObject()); }
            dbObject.Set("parameters", parameters);
        return dbObject;
        }

        /// <summary>
        /// For each optional field, a true *_is_null flag clears it. A false flag with its key
        /// missing keeps the current value.
        /// </summary>
        public void FromDatabaseObject(DatabaseObject dbObject){
            if (dbObject.GetBool("connection_is_null") == true){
                if (connection != null){
                    connection = null;
                }
            } else{
                if (dbObject.Contains("connection")){
                    if (connection == null) { connection = new PlayerConnectionData(); }
                    connection.FromDatabaseObject(dbObject.GetObject("connection"));
                }
            }
            if (dbObject.GetBool("profile_is_null") == true){
                if (profile != null){
                    profile = null;
                }
            } else{
                if (dbObject.Contains("profile")){
                    if (profile == null) { profile = new PublicProfile(); }
                    profile.FromDatabaseObject(dbObject.GetObject("profile"));
                }
            }
            // Loaded units are appended to the current list, which is not cleared first. On a
            // fresh instance the list starts empty, so it ends up with exactly the stored elements
            // in stored order.
            DatabaseArray unitsArray = dbObject.GetArray("units");
            if (unitsArray != null){
                for (int i = 0; i < unitsArray.Count(); i++){
                    UnitDescription unitsItem = new UnitDescription();
                    unitsItem.FromDatabaseObject(unitsArray.GetObject(i));
                    units.Add(unitsItem);
                }
            }
            if (dbObject.GetBool("leader_is_null") == true){
                if (leader != null){
                    leader = null;
                }
            } else{
                if (dbObject.Contains("leader")){
                    if (leader == null) { leader = new UnitDescription(); }
                    leader.FromDatabaseObject(dbObject.GetObject("leader"));
                }
            }
            if (dbObject.GetBool("tower_is_null") == true){
                if (tower != null){
                    tower = null;
                }
            } else{
                if (dbObject.Contains("tower")){
                    if (tower == null) { tower = new UnitDescription(); }
                    tower.FromDatabaseObject(dbObject.GetObject("tower"));
                }
            }
            // Tiers are appended the same way as units, after any tiers already present.
            DatabaseArray tiersArray = dbObject.GetArray("tiers");
            if (tiersArray != null){
                for (int i = 0; i < tiersArray.Count(); i++){
                    Tier tiersItem = new Tier();
                    tiersItem.FromDatabaseObject(tiersArray.GetObject(i));
                    tiers.Add(tiersItem);
                }
            }
            if (dbObject.GetBool("minion_is_null") == true){
                if (minion != null){
                    minion = null;
                }
            } else{
                if (dbObject.Contains("minion")){
                    if (minion == null) { minion = new UnitDescription(); }
                    minion.FromDatabaseObject(dbObject.GetObject("minion"));
                }
            }
            if (dbObject.GetBool("minionSpawnInit_is_null") == true){
                if (minionSpawnInit != null){
                    minionSpawnInit = null;
                }
            } else{
                if (dbObject.Contains("minionSpawnInit")){
                    if (minionSpawnInit == null) { minionSpawnInit = new MinionSpawnInitialize(); }
                    minionSpawnInit.FromDatabaseObject(dbObject.GetObject("minionSpawnInit"));
                }
            }
            // A missing parameters key yields an empty string.
            parameters = dbObject.GetString("parameters", string.Empty);
        }

        /// <summary>
        /// Nested objects are written under "name." prefixes, and lists as a "name@n" count plus
        /// "name@i." element prefixes. With an empty prefix and two units this gives "units@n" =
        /// "2" and elements under "units@0." and "units@1.". A null element writes no keys but is
        /// still counted. A null optional object writes nothing, so its marker is absent.
        /// </summary>
        public void SerializeIntoStrDictionary(Dictionary<string,string> _dict, string _prefix=""){
        _dict.Add(_prefix+"!",null);
            if (connection != null){connection.SerializeIntoStrDictionary(_dict,_prefix+"connection.");};
            if (profile != null){profile.SerializeIntoStrDictionary(_dict,_prefix+"profile.");};
        _dict.Add(_prefix+"units@n", units.Count.ToString());
            for (int i = 0; i < units.Count; i++){
                UnitDescription element = units[i];
                if (element != null){element.SerializeIntoStrDictionary(_dict, _prefix+"units@"+i.ToString()+".");};
            }
            if (leader != null){leader.SerializeIntoStrDictionary(_dict,_prefix+"leader.");};
            if (tower != null){tower.SerializeIntoStrDictionary(_dict,_prefix+"tower.");};
        _dict.Add(_prefix+"tiers@n", tiers.Count.ToString());
            for (int i = 0; i < tiers.Count; i++){
                Tier element = tiers[i];
                if (element != null){element.SerializeIntoStrDictionary(_dict, _prefix+"tiers@"+i.ToString()+".");};
            }
            if (minion != null){minion.SerializeIntoStrDictionary(_dict,_prefix+"minion.");};
            if (minionSpawnInit != null){minionSpawnInit.SerializeIntoStrDictionary(_dict,_prefix+"minionSpawnInit.");};
        _dict.Add(_prefix+"parameters", parameters);
        }

        /// <summary>
        /// Each optional field comes back null when its nested "!" marker is absent. The list
        /// counts and parameters must be present, or the indexer throws.
        /// </summary>
        public static PlayerConfig DeserializeFromStrDictionary(Dictionary<string,string> _dict, string _prefix=""){
            if (!_dict.ContainsKey(_prefix + "!")) return null;
            PlayerConfig _instance = new PlayerConfig();
        _instance.connection = PlayerConnectionData.DeserializeFromStrDictionary(_dict,_prefix+"connection.");
        _instance.profile = ServiceMessages.PublicProfile.DeserializeFromStrDictionary(_dict,_prefix+"profile.");
            int units_n = int.Parse(_dict[_prefix+"units@n"]);
            _instance.units = new List<UnitDescription>();
            // Reads exactly units_n elements by index prefix, matching the numbering used when
            // writing.
            for (int i=0; i<units_n; i++){
                _instance.units.Add(UnitDescription.DeserializeFromStrDictionary(_dict,_prefix+"units@"+i.ToString()+"."));
            }
        _instance.leader = UnitDescription.DeserializeFromStrDictionary(_dict,_prefix+"leader.");
        _instance.tower = UnitDescription.DeserializeFromStrDictionary(_dict,_prefix+"tower.");
            int tiers_n = int.Parse(_dict[_prefix+"tiers@n"]);
            _instance.tiers = new List<Tier>();
            for (int i=0; i<tiers_n; i++){
                _instance.tiers.Add(Tier.DeserializeFromStrDictionary(_dict,_prefix+"tiers@"+i.ToString()+"."));
            }
        _instance.minion = UnitDescription.DeserializeFromStrDictionary(_dict,_prefix+"minion.");
        _instance.minionSpawnInit = MinionSpawnInitialize.DeserializeFromStrDictionary(_dict,_prefix+"minionSpawnInit.");
        _instance.parameters = _dict[_prefix+"parameters"];
            return _instance;
        }


        /// <summary>
        /// Lists are compared element by element in order using each element's Equals. A null
        /// optional field on this side matches only a null one on the other side.
        /// </summary>
        public override bool Equals(object other) {
            // Enforce Type
            PlayerConfig slice = other as PlayerConfig;
            if (slice == null) return false;

            // Checks
            if (!(
                        object.Equals(connection, slice.connection)
                        && object.Equals(profile, slice.profile)
                        && units.SequenceEqual(slice.units)
                        && object.Equals(leader, slice.leader)
                        && object.Equals(tower, slice.tower)
                        && tiers.SequenceEqual(slice.tiers)
                        && object.Equals(minion, slice.minion)
                        && object.Equals(minionSpawnInit, slice.minionSpawnInit)
                        && parameters.Equals(slice.parameters)
            )){
                return false;
            }
            return true;
        }

        /// <summary>
        /// Combines every field with the multiply-by-7 scheme. Null optional fields add 0, and
        /// lists add ItemsHash of their elements. In the default unchecked context the
        /// multiplication wraps on overflow instead of throwing.
        /// </summary>
        public override int GetHashCode() {
            int hash = 13;
            hash = (hash * 7) + ((connection == null) ? 0 : connection.GetHashCode());
            hash = (hash * 7) + ((profile == null) ? 0 : profile.GetHashCode());
            hash = (hash * 7) + units.ItemsHash();
            hash = (hash * 7) + ((leader == null) ? 0 : leader.GetHashCode());
            hash = (hash * 7) + ((tower == null) ? 0 : tower.GetHashCode());
            hash = (hash * 7) + tiers.ItemsHash();
            hash = (hash * 7) + ((minion == null) ? 0 : minion.GetHashCode());
            hash = (hash * 7) + ((minionSpawnInit == null) ? 0 : minionSpawnInit.GetHashCode());
            hash = (hash * 7) + parameters.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Every nested object and list in the clone is a new instance built by parsing, so
        /// changing the clone does not touch this object.
        /// </summary>
        public PlayerConfig Copy(){
            Message _msg = ServiceMessages.Message.Create("PlayerConfig");
            Serialize(_msg);
            PlayerConfig _instance = new PlayerConfig();
            uint _offset = 0;
            _instance.ParseFromMessage(_msg, ref _offset);
            return _instance;
        }
    }
}
