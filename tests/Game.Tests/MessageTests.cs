/*
 * Checks that game data survives its serialized forms: a player profile through a message, a
 * database object and a string dictionary; a unit power as a hash key and when read over an
 * existing object; a typed message through the proto serializer; and null entries or missing keys.
 * The private helpers Profile and Power build fresh objects on each call, so no state is shared
 * between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using game;
using Persistence;
using ServiceMessages;
using Xunit;

namespace Game.Tests
{
    public class MessageTests
    {
        /// <summary>
        /// Two armies of different lengths, units, tokens and a tutorial make each round trip cover
        /// nested lists as well as scalar fields.
        /// </summary>
        private static PlayerProfileData Profile()
        {
            var profile = new PlayerProfileData { device_id = "device-1", gems = 120, numBattles = 7, currentArmy = 1 };
            profile.pub = new PublicProfile { id = "p1", username = "Ana", rank = 15, elo = 1000 };
            profile.armies.Add(new Army { heroes = new List<string> { "Leader", "Swordsman", "Guardian" } });
            profile.armies.Add(new Army { heroes = new List<string> { "Leader", "Shaman" } });
            profile.units.Add(new ServiceMessages.Unit { name = "Swordsman", level = 3, power_level = 2, times_used = 4 });
            // Guardian leaves times_used unset, so a default value also has to cross each format.
            profile.units.Add(new ServiceMessages.Unit { name = "Guardian", level = 1, power_level = 1 });
            profile.tokens.Add(new Token { id = "Swordsman", quantity = 12 });
            profile.completed_tutorials.Add("FirstBattle");
            return profile;
        }

        [Fact]
        public void ProfileSurvivesTheMessageTheDatabaseAndTheStringDictionary()
        {
            var profile = Profile();

            var message = Message.Create("ProfileLoaded");
            profile.Serialize(message);
            var fromMessage = new PlayerProfileData();
            fromMessage.ParseFromMessage(message);
            // Whole-object equality is followed by spot checks on a token quantity and the second
            // army's hero list.
            Assert.Equal(profile, fromMessage);
            Assert.Equal(12, fromMessage.tokens[0].quantity);
            Assert.Equal(new[] { "Leader", "Shaman" }, fromMessage.armies[1].heroes);

            var fromDatabase = new PlayerProfileData();
            fromDatabase.FromDatabaseObject(profile.ToDatabaseObject());
            Assert.Equal(profile, fromDatabase);
            Assert.Equal(3, fromDatabase.units[0].level);

            var dict = new Dictionary<string, string>();
            profile.SerializeIntoStrDictionary(dict);
            var fromDict = PlayerProfileData.DeserializeFromStrDictionary(dict);
            Assert.Equal(profile, fromDict);
            Assert.Equal("Ana", fromDict.pub.username);
        }

        private static Messages.UnitPower Power()
        {
            // The influence and chain power are nested objects, so copying and reading must carry
            // them along with the scalar id.
            var power = new Messages.UnitPower { id = "p_fire", influence = new Messages.Influence { id = "area" }, chainPower = new Messages.UnitPower { id = "p_burn" } };
            power.parameters.Add("damage:{L}");
            power.levels.AddRange(new[] { 10f, 20f });
            return power;
        }

        // A power and its copy are one key in a hash set.
        [Fact]
        public void APowersCopyIsTheSameHashKey()
        {
            var power = Power();
            Assert.Contains(power.Copy(), new HashSet<Messages.UnitPower> { power });
        }

        // A power read into an object that held another one takes the read power's state
        // whole: no influence or chain of the old one, no list items kept beside the read ones.
        [Fact]
        public void APowerReadIntoAUsedObjectHoldsOnlyWhatWasRead()
        {
            var plain = new Messages.UnitPower { id = "p_plain" };
            var message = Message.Create("UnitPower");
            plain.Serialize(message);
            // Reading into a fully populated Power makes any leftover influence, chain or list
            // item visible in the equality check against the plain power.
            var fromMessage = Power();
            fromMessage.ParseFromMessage(message);
            Assert.Equal(plain, fromMessage);

            var fromDatabase = Power();
            // If read list items were appended beside the existing ones, parameters would hold two
            // entries and levels four, and the comparison with a fresh Power would fail.
            fromDatabase.FromDatabaseObject(Power().ToDatabaseObject());
            Assert.Equal(Power(), fromDatabase);
        }

        [Fact]
        public void MessageCrossesTheWireWithItsTypeValuesAndKinds()
        {
            // Eight values of different kinds, including a null, plus the byte array added next,
            // give a Count of 9.
            var message = Message.Create("LoginExtended", "device-1", 42, 7u, 3.5f, 2.25, true, 1234567890123L, null);
            message.Add(new byte[] { 1, 2, 3 });

            var stream = new MemoryStream();
            new GameProtoSerializer().Serialize(stream, message.ToGameRequest());
            // The bytes written from the request are read back as a GameReply, from which a
            // Message is built.
            var reply = (GameReply)new GameProtoSerializer().Deserialize(new MemoryStream(stream.ToArray()), null, typeof(GameReply));
            var back = new Message(reply);

            Assert.Equal("LoginExtended", back.Type);
            Assert.Equal(9u, back.Count);
            Assert.Equal("device-1", back.GetString(0));
            Assert.Equal(42, back.GetInt(1));
            // The uint and double are checked only by type, so the test catches a value that
            // arrives as another numeric kind.
            Assert.IsType<uint>(back[2]);
            Assert.Equal(3.5f, back.GetFloat(3));
            Assert.IsType<double>(back[4]);
            Assert.True(back.GetBoolean(5));
            Assert.Equal(1234567890123L, back.GetLong(6));
            Assert.Null(back.GetString(7));
            Assert.Equal(new byte[] { 1, 2, 3 }, back.GetByteArray(8));
        }

        [Fact]
        public void NullListEntriesAndMissingKeysReadBackAsTheSiblingsSay()
        {
            var list = new BattleLogList();
            list.battles.Add(null);
            var dict = new Dictionary<string, string>();
            list.SerializeIntoStrDictionary(dict);
            var back = BattleLogList.DeserializeFromStrDictionary(dict);
            Assert.Single(back.battles);
            Assert.Null(back.battles[0]);
            // A dictionary with no entries for the list gives null, not an empty list.
            Assert.Null(BattleLogList.DeserializeFromStrDictionary(new Dictionary<string, string>()));

            var coins = new ClanCoins { type = "gold", value = 5 };
            // An empty DatabaseObject overwrites the existing fields with string.Empty and 0
            // instead of keeping "gold" and 5.
            coins.FromDatabaseObject(new DatabaseObject());
            Assert.Equal(string.Empty, coins.type);
            Assert.Equal(0, coins.value);
        }
    }
}
