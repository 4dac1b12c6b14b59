/*
 * Carries a battle's outcome for one player and converts it to and from three forms: positional
 * message slots, a DatabaseObject and a flat string dictionary keyed by a prefix. Each form keeps
 * its own field order or key set, so a writer and its matching reader must change together. The
 * nested profile is optional in every form and is marked by a flag, a null marker or the presence
 * of its own keys. Copy reuses the message form, and Equals and GetHashCode cover all four fields.
 */
using System;
using System.Collections.Generic;
using Common;
using ServiceMessages;
using Persistence;

namespace Messages
{
    /// <summary>
    /// How a battle ended, sent as "GameFinished" to each human player: the winning team
    /// (None on a draw), whether the loser's invoker was destroyed, the player's ELO change and
    /// the player's profile as updated by the result.
    /// </summary>
    public class GameResult : IMessage
    {
        public PlayerTeam winner;
        public bool invokerDestroyed;
        public int eloDelta;
        public PlayerProfileData profile;

        public GameResult()
        {
        }

        /// <summary>
        /// winner as its int value, invokerDestroyed, eloDelta, then a presence flag before the
        /// profile. ParseFromMessage reads the same order.
        /// </summary>
        public void Serialize(Message message)
        {
            // The enum goes out as its int so the reader can cast it back; a slot added here must
            // be read at the same position in ParseFromMessage.
            message.Add((int)winner);
            message.Add(invokerDestroyed);
            message.Add(eloDelta);
            // The flag tells the reader whether profile slots follow; without it the reader could
            // not tell profile slots from whatever comes next under the shared offset.
            if (profile != null)
            {
                message.Add(true);
                profile.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
        }

        public void ParseFromMessage(Message message)
        {
            // Starting at slot 0 assumes the result is the first content of the message.
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }

        public void ParseFromMessage(Message message, ref uint offset)
        {
            winner = (PlayerTeam)message.GetInt(offset++);
            invokerDestroyed = message.GetBoolean(offset++);
            eloDelta = message.GetInt(offset++);
            // A false flag leaves the current profile as it is rather than clearing it; a true
            // flag refills an existing profile instance or creates one.
            if (message.GetBoolean(offset++))
            {
                if (profile == null)
                {
                    profile = new PlayerProfileData();
                }
                profile.ParseFromMessage(message, ref offset);
            }
        }

        public DatabaseObject ToDatabaseObject()
        {
            DatabaseObject dbObject = new DatabaseObject();
            dbObject.Set("winner", (int)winner);
            dbObject.Set("invokerDestroyed", invokerDestroyed);
            dbObject.Set("eloDelta", eloDelta);
            // Written even when true, so a load can clear a profile that an existing instance
            // already holds.
            dbObject.Set("profile_is_null", profile == null);
            if (profile != null)
            {
                dbObject.Set("profile", profile.ToDatabaseObject());
            }
            return dbObject;
        }

        public void FromDatabaseObject(DatabaseObject dbObject)
        {
            winner = (PlayerTeam)dbObject.GetInt("winner", 0);
            invokerDestroyed = dbObject.GetBool("invokerDestroyed", false);
            eloDelta = dbObject.GetInt("eloDelta", 0);
            // A true null marker clears the profile; with neither the marker nor a "profile"
            // entry, the current profile is kept.
            if (dbObject.GetBool("profile_is_null") == true)
            {
                profile = null;
            }
            else if (dbObject.Contains("profile"))
            {
                if (profile == null)
                {
                    profile = new PlayerProfileData();
                }
                profile.FromDatabaseObject(dbObject.GetObject("profile"));
            }
        }

        public void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            // The "!" key has a null value and only marks that a GameResult lives under this
            // prefix. Dictionary.Add throws if the same prefix is written twice into one
            // dictionary.
            _dict.Add(_prefix + "!", null);

            _dict.Add(_prefix + "winner", ((int)winner).ToString());
            // Booleans are stored as "1" or "0" to match the == "1" test on reading, where any
            // other text reads as false.
            _dict.Add(_prefix + "invokerDestroyed", invokerDestroyed ? "1" : "0");
            _dict.Add(_prefix + "eloDelta", eloDelta.ToString());
            if (profile != null)
            {
                // For a null profile no keys under "profile." are written at all.
                profile.SerializeIntoStrDictionary(_dict, _prefix + "profile.");
            }
        }

        /// <summary>
        /// Returns null without the "!" marker; a missing profile marker gives a null profile.
        /// </summary>
        public static GameResult DeserializeFromStrDictionary(Dictionary<string, string> _dict, string _prefix = "")
        {
            if (!_dict.ContainsKey(_prefix + "!"))
            {
                return null;
            }

            GameResult msg = new GameResult();
            // The indexer throws if a key is missing and int.Parse throws on non-numeric text, so
            // a partial dictionary fails instead of falling back to defaults.
            msg.winner = (PlayerTeam)int.Parse(_dict[_prefix + "winner"]);
            msg.invokerDestroyed = _dict[_prefix + "invokerDestroyed"] == "1";
            msg.eloDelta = int.Parse(_dict[_prefix + "eloDelta"]);
            msg.profile = PlayerProfileData.DeserializeFromStrDictionary(_dict, _prefix + "profile.");
            return msg;
        }

        public override bool Equals(object other)
        {
            GameResult o = other as GameResult;
            if (o == null)
            {
                return false;
            }
            // The profile comparison runs only when this profile is non-null; a null profile here
            // matches any profile in the other object.
            return winner.Equals(o.winner)
                && invokerDestroyed.Equals(o.invokerDestroyed)
                && eloDelta.Equals(o.eloDelta)
                && (profile == null || profile.Equals(o.profile));
        }

        public override int GetHashCode()
        {
            // Each field is mixed in by multiplying by 7 and adding its hash; e.g. a winner whose
            // hash code is 1 gives 13*7+1 = 92 after the first step.
            int hash = 13;
            hash = (hash * 7) + winner.GetHashCode();
            hash = (hash * 7) + invokerDestroyed.GetHashCode();
            hash = (hash * 7) + eloDelta.GetHashCode();
            hash = (hash * 7) + (profile == null ? 0 : profile.GetHashCode());
            return hash;
        }

        /// <summary>
        /// Copies through a message round trip, so the profile is copied too.
        /// </summary>
        public GameResult Copy()
        {
            // The message is only a scratch buffer for the round trip and is never sent.
            Message message = Message.Create("GameResult");
            Serialize(message);
            GameResult obj = new GameResult();
            uint offset = 0;
            obj.ParseFromMessage(message, ref offset);
            return obj;
        }
    }
}
