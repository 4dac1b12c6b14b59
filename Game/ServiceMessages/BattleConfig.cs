/*
 * Holds the scene, campaign battle number and server address chosen for a battle. It converts them
 * between several forms: a Message, a database object, two string-dictionary layouts and one
 * delimited string. Each writer has a matching reader that must keep the same keys or field order.
 * Equality and hashing use the same three fields, and Copy round-trips the object through a
 * Message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace ServiceMessages
{
    [System.Diagnostics.DebuggerDisplay("{sceneId}")]
    public class BattleConfig : IMessage
    {
        /// <summary>
        /// Default scene value until a scene is chosen; FromDatabaseObject also falls back to it
        /// when the key is missing.
        /// </summary>
        public const string UNDECIDED = "<und>";
        public string sceneId = UNDECIDED;
        public string serverAddress = String.Empty;
        public int campaignBattle;

        public void Serialize(Message message)
        {
            message.Add(sceneId);
            message.Add(campaignBattle);
            message.Add(serverAddress);
        }

        public void ParseFromMessage(Message message)
        {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }

        /// <summary>
        /// Reads the fields in the order Serialize writes them and advances offset by three, so a
        /// caller can go on reading the next value from the same message.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            sceneId = message.GetString(offset++);
            campaignBattle = message.GetInt(offset++);
            serverAddress = message.GetString(offset++);
        }

        public Persistence.DatabaseObject ToDatabaseObject()
        {
            var databaseObject = new Persistence.DatabaseObject();
            databaseObject.Set("sceneId", sceneId);
            databaseObject.Set("campaignBattle", campaignBattle);
            databaseObject.Set("serverAddress", serverAddress);
            return databaseObject;
        }

        public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
        {
            sceneId = dbObject.GetString("sceneId", UNDECIDED);
            campaignBattle = dbObject.GetInt("campaignBattle", 0);
            serverAddress = dbObject.GetString("serverAddress", string.Empty);
        }

        //serializes battle config into string Dictionary
        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            // The prefix plus "!" key, holding null, marks that a config was written, and
            // DeserializeFromStrDictionary returns null without it. Dictionary.Add throws if a key
            // already exists, so each prefix can be written only once per dictionary.
            _dict.Add(_prefix + "!", null);
            _dict.Add(_prefix + "sceneId", sceneId);
            _dict.Add(_prefix + "campaignBattle", campaignBattle.ToString());
            _dict.Add(_prefix + "serverAddress", serverAddress);
        }

        public static BattleConfig DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            if (!_dict.ContainsKey(_prefix + "!")) return null;
            BattleConfig battleConfig = new BattleConfig();
            // Once the marker exists, all three keys must be present and campaignBattle must parse
            // as an integer, or the lookup or the parse throws.
            battleConfig.sceneId = _dict[_prefix + "sceneId"];
            battleConfig.campaignBattle = int.Parse(_dict[_prefix + "campaignBattle"]);
            battleConfig.serverAddress = _dict[_prefix + "serverAddress"];
            return battleConfig;
        }

        public override bool Equals(object other)
        {
            var config = other as BattleConfig;
            if (config == null) return false;

            if (!sceneId.Equals(config.sceneId) || !campaignBattle.Equals(config.campaignBattle) || !serverAddress.Equals(config.serverAddress)) return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Combines the three field hashes as ((13 * 7 + sceneHash) * 7 + battleHash) * 7 +
            // addressHash, so configs that are equal under Equals share a hash.
            int hash = 13;

            hash = (hash * 7) + sceneId.GetHashCode();
            hash = (hash * 7) + campaignBattle.GetHashCode();
            hash = (hash * 7) + serverAddress.GetHashCode();

            return hash;
        }

        public BattleConfig Copy()
        {
            // Copying through Serialize and ParseFromMessage keeps the copy in step with whatever
            // fields those two methods carry.
            Message message = Message.Create("BattleConfig");
            Serialize(message);
            BattleConfig copy = new BattleConfig();
            uint read = 0;
            copy.ParseFromMessage(message, ref read);
            return copy;
        }

        public Dictionary<string, string> SerializeAsStrings(string prefix = "")
        {
            var values = new Dictionary<string, string>();
            // Uses the key "scene" rather than "sceneId", so this layout is read by
            // DeserializeFromStrings and not by DeserializeFromStrDictionary.
            values.Add(prefix + "scene", sceneId);
            values.Add(prefix + "campaignBattle", campaignBattle.ToString());
            values.Add(prefix + "serverAddress", serverAddress);
            return values;
        }

        public void DeserializeFromStrings<C>(C values, string prefix = "") where C : IDictionary
        {
            sceneId = values[prefix + "scene"].ToString();
            campaignBattle = int.Parse(values[prefix + "campaignBattle"].ToString());
            serverAddress = values[prefix + "serverAddress"].ToString();
        }

        public string SerializeAsString()
        {
            List<string> built = new List<string>();
            built.Add(string.Format("scene:{0}", sceneId));
            built.Add(string.Format("campaignBattle:{0}", campaignBattle));
            built.Add(string.Format("serverAddress:{0}", serverAddress));
            // The pairs are handed to TextUtils.Format with ";" as the separator, which is the
            // delimiter DeserializeFromString splits on.
            return InGame.Utils.TextUtils.Format(built, String.Empty, String.Empty, ";");
        }

        public void DeserializeFromString(string src)
        {
            string[] keyValues = src.Split(';');
            foreach (var keyValue in keyValues)
            {
                // Splitting only at the first colon keeps any later colons in the value, so
                // "serverAddress:a:b" sets serverAddress to "a:b".
                string[] split = keyValue.Split(new char[] { ':' }, 2);
                // Unknown keys and entries without a colon are logged as warnings and skipped,
                // leaving that field's current value. An empty input leaves every field unchanged
                // after a single warning.
                if (split.Length == 2)
                {
                    switch(split[0])
                    {
                        case "scene": sceneId = split[1]; break;
                        case "campaignBattle": campaignBattle = int.Parse(split[1]); break;
                        case "serverAddress": serverAddress = split[1]; break;
                        default: Common.Logger.LogWarning(string.Format("Unknown key {0} when deserializing a BattleConfig", split[0])); break;
                    }
                }
                else
                    Common.Logger.LogWarning(string.Format("Incorrect key:value pair {0} when deserializing a BattleConfig", keyValue));
            }
        }
    }
}
