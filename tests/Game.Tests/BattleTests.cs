/*
 * Tests the battle rules engine by building simulations from the shared content tables and
 * stepping them frame by frame, with commands injected the way LocalGameClient injects them. The
 * helpers build on each other: Create starts a seeded simulation, Step collects each bot's command
 * before advancing, Run repeats Step until the battle finishes or a step limit is reached,
 * NewBattle builds a ranked two-bot battle with seed 5, and RedUnit adds Red's first hero to that
 * battle. Hit calls GameUtils.AttackUnit directly with parsed hit parameters, without going
 * through any unit's own attack, so damage, shield, score and end rules can be checked against
 * exact numbers. The last tests cover Parameter.Split and TSV.Parse, the cell and sheet forms the
 * content parsers read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Lanes;
using Messages;
using ServiceMessages;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The battle rules engine as LocalGameClient runs it: content from Content/, a mode from the
    /// factory, the players' commands injected each step, until the mode says the battle is over.
    /// </summary>
    public class BattleTests
    {
        /// <summary>
        /// Parsed once and shared by every test in the class, so each test must treat the tables as
        /// read-only.
        /// </summary>
        private static readonly ContentParser content = ContentParser.Create();
        private static readonly MetaContentParser meta = MetaContentParser.Create();

        /// <summary>The two bots of a test battle, Red and Blue, as the mode creates them.</summary>
        internal static List<LanePlayer> TwoBots(GameMode mode)
        {
            // The list is handed to CreateBot while it is still being filled, so Blue's bot is
            // created with Red already in it.
            var players = new List<LanePlayer>();
            // Red gets player id 1, which is the id Press uses for Red's buttons in the tests
            // below.
            players.Add(mode.CreateBot(meta, 1, 11, PlayerTeam.Red, players, false, new BattleConfig()));
            players.Add(mode.CreateBot(meta, 2, 12, PlayerTeam.Blue, players, false, new BattleConfig()));
            return players;
        }

        /// <summary>A battle on the castles scene from the content tables, started but not stepped.</summary>
        internal static Simulation Create(GameMode mode, List<LanePlayer> players, int seed, out GameStartInfo info)
        {
            var config = new BattleConfig { sceneId = "castles" };
            // A seeded Random makes the start info, and so the whole battle, repeat for the same
            // seed; the tests depend on seed 5 giving the same outcome on every run.
            info = mode.CreateGameStartInfo(new System.Random(seed), config, players, content, meta);
            // As authority the simulation applies its own results; the rewind test below switches
            // this off to act as a follower.
            var simulation = new Simulation(info, mode) { IsAuthority = true };
            simulation.Start();
            return simulation;
        }

        private static Simulation Run(GameMode mode, List<LanePlayer> players, int seed, int maxSteps)
        {
            GameStartInfo info;
            var simulation = Create(mode, players, seed, out info);
            // Stops on whichever comes first, the end of the battle or maxSteps, so the caller
            // must check Finished() itself.
            for (int i = 0; i < maxSteps && !simulation.Finished(); i++)
                Step(simulation, players);
            return simulation;
        }

        /// <summary>One step of the battle, each player's command of the step injected first.</summary>
        internal static void Step(Simulation simulation, List<LanePlayer> players)
        {
            foreach (var player in players)
            {
                // A bot returns null on steps where it does nothing, and only non-null commands
                // are injected.
                var command = player.GetCommand(simulation);
                if (command != null)
                    simulation.InjectInput(command);
            }
            // Commands are injected before the step so that they take effect on this step.
            simulation.Step();
        }

        /// <summary>A ranked battle of two bots from the content tables, started but not stepped.</summary>
        private static Simulation NewBattle(out GameStartInfo info)
        {
            var mode = GameModeFactory.Create(EGameMode.Ranked);
            return Create(mode, TwoBots(mode), 5, out info);
        }

        /// <summary>A button press as LocalGameClient takes it: stamped with the current frame, injected before the next step.</summary>
        private static void Press(Simulation simulation, int playerId, GameButton button, UnitType key, int lane = 0)
        {
            // The command is stamped with the current frame, and agent and target are -1, meaning
            // a plain button press with no unit chosen.
            simulation.InjectInput(new PlayerCommand { playerId = playerId, buttonId = button, key = (int)key, laneId = lane, frame = simulation.GetFrame(), agentUnitId = -1, targetUnitId = -1 });
        }

        /// <summary>A new battle with Red's first hero deployed, and Blue's player config for its minions.</summary>
        private static GameObject RedUnit(out Simulation simulation, out PlayerConfig blue)
        {
            GameStartInfo info;
            simulation = NewBattle(out info);
            Press(simulation, 1, GameButton.SpawnUnit, UnitType.Unit1);
            // One step is needed for the spawn to happen; Single then requires exactly one Red
            // unit, the new hero.
            simulation.Step();
            blue = info.playersConfig.Single(c => c.connection.team == PlayerTeam.Blue);
            // Blue's config is returned so that tests can spawn Blue minions with it next to this
            // hero.
            return simulation.GetObjectsByType(GameObjectType.Unit, PlayerTeam.Red).Single();
        }

        private static GameObject Invoker(Simulation simulation, PlayerTeam team)
        {
            // Returns null when the team has no invoker, which the winner check in the bot battle
            // test relies on.
            return simulation.GetObjectsByType(GameObjectType.Invoker, team).FirstOrDefault();
        }

        private static void Hit(Simulation simulation, GameObject attacker, GameObject target, string hit)
        {
            // The hit string goes through the same Split and ParseHitParams path as a content
            // cell, so the test rows use the table syntax.
            GameUtils.AttackUnit(new AttackContext(attacker, target, simulation, ContentParser.ParseHitParams(Parameter.Split(hit)), null), true);
        }

        private static int Score(Simulation simulation, PlayerTeam team)
        {
            return Invoker(simulation, team).ScoreComponent.GetScore();
        }

        private static int MaxFrames
        {
            // The time limit in frames, the seconds from the Globals table divided by the fixed
            // step; for instance 180 seconds at a 0.02 second step would be 9000 frames.
            get { return (int)(content.globals["MAX_GAME_DURATION_SECONDS"] / Simulation.FIXED_DELTA); }
        }

        [Fact]
        public void BotBattleRunsFromTheContentTablesToAWinnerAndItsReward()
        {
            var mode = GameModeFactory.Create(EGameMode.Ranked);
            var players = TwoBots(mode);

            var simulation = Run(mode, players, 5, 60 * 60 * 10);

            Assert.True(simulation.Finished());
            // The winner the rules name: the side whose enemy invoker fell, else at the time limit
            // the side whose invoker scored more.
            var red = Invoker(simulation, PlayerTeam.Red);
            var blue = Invoker(simulation, PlayerTeam.Blue);
            PlayerTeam expected;
            // An invoker that is gone or at zero health decides the winner before any score
            // comparison.
            if (blue == null || blue.health <= 0)
                expected = PlayerTeam.Red;
            else if (red == null || red.health <= 0)
                expected = PlayerTeam.Blue;
            else
            {
                // Neither invoker fell, so the battle must have ended at the time limit, which
                // sets the frame to one past MaxFrames.
                Assert.Equal(MaxFrames + 1, simulation.GetFrame());
                int redScore = red.ScoreComponent.GetScore(), blueScore = blue.ScoreComponent.GetScore();
                // A tie in score means no winner, PlayerTeam.None.
                expected = redScore > blueScore ? PlayerTeam.Red : blueScore > redScore ? PlayerTeam.Blue : PlayerTeam.None;
            }
            var winner = simulation.GetWinner();
            Assert.Equal(expected, winner);

            // On a draw, Red's profile is the one that receives the draw reward.
            var profile = players.First(p => p.GetTeam() == (winner == PlayerTeam.None ? PlayerTeam.Red : winner)).GetProfile();
            int gemsBefore = profile.gems;
            if (winner == PlayerTeam.None)
                mode.UpdateDrawProfile(profile, meta, simulation, PlayerTeam.Red);
            else
                mode.UpdateWinnerProfile(profile, meta, simulation, winner);
            // Either reward path must change the gem count; the test only checks that the value
            // changed, not by how much.
            Assert.NotEqual(gemsBefore, profile.gems);
        }

        // ---- An attack's damage: shield first, then resistance, element bonus on physical damage ----

        [Theory]
        // attacker (Blue), target's stat modifiers, shield given first, the hit, Red invoker's hp and shield after
        [InlineData("Invoker", "", 0, "damage:100", 2900, 0)]
        [InlineData("Invoker", "resistance:0.25,magic_resistance:0.5", 0, "damage:100,magic_damage:40", 2905, 0)]
        [InlineData("Invoker", "", 60, "damage:50", 3000, 10)]
        [InlineData("Invoker", "", 30, "damage:50,magic_damage:10", 2970, 0)]
        [InlineData("Invoker", "resistance:0.5", 30, "damage:50", 2990, 0)]
        [InlineData("Invoker", "", 40, "damage:25,shield_piercing", 2975, 40)]
        [InlineData("Tower", "", 0, "damage:100,magic_damage:100", 2750, 0)]
        public void AHitDrainsTheShieldThenHealthLessResistance(string attackerType, string modifiers, int shield, string hit, float hp, float shieldLeft)
        {
            GameStartInfo info;
            var simulation = NewBattle(out info);
            var target = Invoker(simulation, PlayerTeam.Red);
            // The Tower row uses a Blue tower as attacker; every other row uses Blue's invoker.
            var attacker = simulation.GetObjectsByType(attackerType == "Tower" ? GameObjectType.Tower : GameObjectType.Invoker, PlayerTeam.Blue).First();
            if (modifiers.Length > 0)
                target.AddModifiers(StatsComponent.ParseModifiers(Parameter.Split(modifiers)), "p_test");
            // A hit with no attacker and a shield parameter only gives the target a shield, which
            // the next hit must drain first.
            if (shield > 0)
                Hit(simulation, null, target, "shield:" + shield);

            // Rows traced from 3000 hp: 100 damage at 0.25 resistance plus 40 magic at 0.5 loses
            // 75+20, leaving 2905; with a 30 shield and 0.5 resistance, 50 damage is cut to 20 by
            // the shield, then to 10, leaving 2990; shield_piercing bypasses the shield.
            Hit(simulation, attacker, target, hit);

            // The Tower row loses 250 from 200 dealt; the extra 50 is the element bonus.
            Assert.Equal(hp, target.health, 3);
            Assert.Equal(shieldLeft, target.ShieldComponent.shield, 3);
        }

        [Fact]
        public void AUnitsOwnAttackHitsForAttackRateTimesDpsLessResistance()
        {
            Simulation simulation;
            PlayerConfig blue;
            var unit = RedUnit(out simulation, out blue);
            // Spawns a Blue minion two units ahead of the hero on the same lane, so the hero
            // attacks it without moving.
            var minion = simulation.SpawnUnit(blue.minion, Invoker(simulation, PlayerTeam.Blue).SummonerComponent.factory, unit.lane, GameButton.ServerCreateMinion, 2, 0, 0, -1, unit.posx + 2)[0];
            // Resistance 0.5 halves the hit, which is the 0.5 factor in the expected health below.
            minion.AddModifiers(StatsComponent.ParseModifiers(Parameter.Split("resistance:0.5")), "p_test");

            float before = minion.health;
            // Steps until the first hit lands, at most 50 frames, so exactly one hit is measured.
            for (int i = 0; i < 50 && minion.health == before; i++)
                simulation.Step();

            var stats = unit.StatsComponent.Original;
            // One hit removes attack_rate times dps, using the original stats, times the remaining
            // half after resistance.
            Assert.Equal(before - stats.attack_rate * stats.dps * 0.5f, minion.health, 3);
        }

        [Fact]
        public void AnAreaAttackThatKillsItsNearestTargetStillHitsEveryOther()
        {
            Simulation simulation;
            PlayerConfig blue;
            var unit = RedUnit(out simulation, out blue);
            var factory = Invoker(simulation, PlayerTeam.Blue).SummonerComponent.factory;
            // The minions stand at distances 1, 1.5 and 2 from the hero, all inside the radius-5
            // area set next.
            var minions = new[] { 1f, 1.5f, 2f }.Select(d => simulation.SpawnUnit(blue.minion, factory, unit.lane, GameButton.ServerCreateMinion, 2, 0, 0, -1, unit.posx + d)[0]).ToList();
            unit.Stats.areaAttack = new AreaAttack { radius = 5, first = 100, others = 50 };
            // With one health point the nearest minion dies from the first hit; the other two must
            // still take damage after that death.
            minions[0].LivingComponent.health = 1;
            float second = minions[1].health, third = minions[2].health;

            // The area is centred on the middle minion, so all three are in range.
            unit.AttackComponent.AreaAttack(unit.posx + 1.5f);

            Assert.True(minions[0].health <= 0);
            Assert.True(minions[1].health < second);
            Assert.True(minions[2].health < third);
        }

        [Fact]
        public void EvasionTakesAnEnemysSlowButLetsABuffThrough()
        {
            Simulation simulation;
            PlayerConfig blue;
            var unit = RedUnit(out simulation, out blue);
            // A hit from the enemy invoker gives the hero evasion.
            Hit(simulation, Invoker(simulation, PlayerTeam.Blue), unit, "evade:5");

            // AddModifiers returns whether the modifier was applied: the buff gets through evasion
            // and the slow is refused.
            Assert.True(unit.AddModifiers(StatsComponent.ParseModifiers(Parameter.Split("dps:20%,time:3")), "p_buff"));
            Assert.False(unit.AddModifiers(StatsComponent.ParseModifiers(Parameter.Split("mvt_speed:-50%,time:3")), "p_slow"));
        }

        [Fact]
        public void AStunThatEndsAnInterruptibleAttackSpeedBuffGivesTheAttackItsOwnRateBack()
        {
            Simulation simulation;
            PlayerConfig blue;
            var unit = RedUnit(out simulation, out blue);
            // Reads the rate from the game state snapshot rather than from the component, so the
            // test checks what is saved and restored.
            Func<float> attackRate = () => simulation.GetGameState().units.Single(u => u.id == unit.gameObjectId).attackState.attackRate;
            unit.AddModifiers(StatsComponent.ParseModifiers(Parameter.Split("attack_speed:50%,interruptible")), "p_haste");
            // The haste must first have changed the rate, or the restore checked below would prove
            // nothing.
            Assert.NotEqual(unit.StatsComponent.Original.attack_rate, attackRate());

            // The stun ends the interruptible buff, and the attack must fall back to its original
            // rate.
            Hit(simulation, Invoker(simulation, PlayerTeam.Blue), unit, "stun_time:1");

            Assert.Equal(unit.StatsComponent.Original.attack_rate, attackRate());
        }

        /// <summary>A follower rewinds to a kept snapshot; stepping on from it must leave the snapshot as it was.</summary>
        [Fact]
        public void ARewindToTheSameFrameTwiceRestoresTheSameTimedModifier()
        {
            GameStartInfo info;
            var simulation = NewBattle(out info);
            // As a follower the simulation can rewind to kept snapshots.
            simulation.IsAuthority = false;
            var target = Invoker(simulation, PlayerTeam.Red);
            target.AddModifiers(StatsComponent.ParseModifiers(Parameter.Split("mvt_speed:-50%,time:3")), "p_test");
            for (int i = 0; i < 5; i++)
                simulation.Step();
            // The snapshot frame is taken with the slow partly used up, so its remaining time is
            // not the full 3 seconds.
            int frame = simulation.GetFrame();
            for (int i = 0; i < 5; i++)
                simulation.Step();

            var times = new List<float>();
            for (int rewind = 0; rewind < 2; rewind++)
            {
                // Each rewind is followed by five steps; if stepping changed the stored snapshot,
                // the second rewind would read a different remaining time.
                simulation.Rewind(frame);
                times.Add(simulation.GetGameState().units.Single(u => u.id == target.gameObjectId).statsState.modifiers.Single().time);
                for (int i = 0; i < 5; i++)
                    simulation.Step();
            }
            Assert.Equal(times[0], times[1], 4);
        }

        // ---- A powerup's cost and cooldown ----

        [Fact]
        public void AnActivePowerSpendsItsCostAndIsRefusedWithoutManaOrWhileCoolingDown()
        {
            GameStartInfo info;
            var simulation = NewBattle(out info);
            var mana = Invoker(simulation, PlayerTeam.Red).ManaComponent;
            Press(simulation, 1, GameButton.SpawnUnit, UnitType.Unit1);
            simulation.Step();
            var powerup = simulation.GetObjectsByType(GameObjectType.Unit, PlayerTeam.Red).Single().PowerupComponent;
            var power = powerup.GetActivePowerup();
            Assert.True(power.cost > 0 && power.cooldown > 0);

            // Not enough mana: refused, nothing spent.
            float manaBefore = mana.Mana;
            // A new battle starts with less mana than the hero's power costs, which this first
            // refusal depends on.
            Assert.True(manaBefore < power.cost);
            Press(simulation, 1, GameButton.Powerup, UnitType.Unit1);
            Assert.Equal(PowerupComponent.State.Idle, powerup.CurrentState);
            Assert.Equal(manaBefore, mana.Mana);

            // Enough mana: the cost is spent and the charge starts.
            while (mana.Mana < 2 * power.cost)
                simulation.Step();
            manaBefore = mana.Mana;
            Press(simulation, 1, GameButton.Powerup, UnitType.Unit1);
            Assert.Equal(PowerupComponent.State.Charging, powerup.CurrentState);
            Assert.Equal(manaBefore - power.cost, mana.Mana, 4);

            // Mana enough for another, but the cooldown holds until it has run out.
            int cooldownFrames = (int)(power.cooldown / Simulation.FIXED_DELTA);
            for (int i = 0; i < cooldownFrames - 1; i++)
                simulation.Step();
            // The state is back to Idle while the cooldown still runs, so Idle alone does not mean
            // the power can be used.
            Assert.Equal(PowerupComponent.State.Idle, powerup.CurrentState);
            manaBefore = mana.Mana;
            Assert.True(manaBefore >= power.cost);
            Press(simulation, 1, GameButton.Powerup, UnitType.Unit1);
            // Refused for cooldown alone: mana is enough and nothing is spent.
            Assert.Equal(PowerupComponent.State.Idle, powerup.CurrentState);
            Assert.Equal(manaBefore, mana.Mana);

            // This step completes the cooldown, and the same press is now accepted.
            simulation.Step();
            manaBefore = mana.Mana;
            Press(simulation, 1, GameButton.Powerup, UnitType.Unit1);
            Assert.Equal(PowerupComponent.State.Charging, powerup.CurrentState);
            Assert.Equal(manaBefore - power.cost, mana.Mana, 4);
        }

        // ---- Tiers change with time and unlock the heroes ----

        [Fact]
        public void TheTierRisesAtItsTimeAndUnlocksTheNextHero()
        {
            GameStartInfo info;
            var simulation = NewBattle(out info);
            var tier = Invoker(simulation, PlayerTeam.Red).TierComponent;
            Func<UnitType, bool> present = t => simulation.GetObjectsByType(GameObjectType.Unit, PlayerTeam.Red).Any(u => u.unitType == t);
            // Frame at which tier 1 begins, from that tier's time in the Tiers table.
            int tier1Frame = (int)(content.tiers[1].time / Simulation.FIXED_DELTA);

            // Unit2 is locked at tier 0, so this press spawns nothing.
            Press(simulation, 1, GameButton.SpawnUnit, UnitType.Unit2);
            simulation.Step();
            Assert.Equal(0, tier.GetCurrentTier());
            Assert.False(present(UnitType.Unit2));
            // Twenty-five frames before its time, the tier has still not risen.
            while (simulation.GetFrame() < tier1Frame - 25)
                simulation.Step();
            Assert.Equal(0, tier.GetCurrentTier());

            while (simulation.GetFrame() < tier1Frame)
                simulation.Step();
            Assert.Equal(1, tier.GetCurrentTier());
            // At tier 1 Unit2 spawns while Unit3 stays locked, so each tier unlocks only the next
            // hero.
            Press(simulation, 1, GameButton.SpawnUnit, UnitType.Unit3);
            Press(simulation, 1, GameButton.SpawnUnit, UnitType.Unit2);
            simulation.Step();
            Assert.True(present(UnitType.Unit2));
            Assert.False(present(UnitType.Unit3));
        }

        // ---- The end: invoker destroyed, time limit, winner by score ----

        [Fact]
        public void TheWinnerIsTheHigherScoreAndATieIsNone()
        {
            GameStartInfo info;
            var simulation = NewBattle(out info);
            var red = Invoker(simulation, PlayerTeam.Red);
            var blue = Invoker(simulation, PlayerTeam.Blue);
            var redTowers = simulation.GetObjectsByType(GameObjectType.Tower, PlayerTeam.Red).ToList();
            var blueTowers = simulation.GetObjectsByType(GameObjectType.Tower, PlayerTeam.Blue).ToList();
            Assert.Equal(PlayerTeam.None, simulation.GetWinner());

            // A tower is worth SCORE_ON_TOWER_DESTROY; its fall costs its invoker a share of hp,
            // which scores nothing on the invoker's first hit from full health.
            Hit(simulation, blue, redTowers[0], "damage:5000");
            // One tower destroyed gives Blue 3 points; the tower's fall costs Red's invoker
            // health, but a first hit from full health scores nothing.
            Assert.Equal(3, Score(simulation, PlayerTeam.Blue));
            Assert.Equal(PlayerTeam.Blue, simulation.GetWinner());

            // Two towers, and the second collateral hit crosses a tenth of the invoker's hp.
            Hit(simulation, red, blueTowers[0], "damage:5000");
            Hit(simulation, red, blueTowers[1], "damage:5000");
            // Two towers give 3 + 3, and the second fall's collateral damage takes Blue's invoker
            // past a tenth of its health, which scores 1 more.
            Assert.Equal(3 + 3 + 1, Score(simulation, PlayerTeam.Red));
            Assert.Equal(PlayerTeam.Red, simulation.GetWinner());
        }

        [Fact]
        public void ADestroyedInvokerEndsTheBattleAtOnceAndLosesWhateverTheScore()
        {
            GameStartInfo info;
            var simulation = NewBattle(out info);
            var red = Invoker(simulation, PlayerTeam.Red);
            var blue = Invoker(simulation, PlayerTeam.Blue);
            Hit(simulation, blue, simulation.GetObjectsByType(GameObjectType.Tower, PlayerTeam.Red).First(), "damage:5000");
            // Blue leads on score before Red destroys Blue's invoker.
            Assert.True(Score(simulation, PlayerTeam.Blue) > Score(simulation, PlayerTeam.Red));

            Hit(simulation, red, blue, "damage:5000");
            // One step is enough to end the battle, which is why the frame is 1.
            simulation.Step();

            Assert.True(simulation.Finished());
            Assert.Equal(1, simulation.GetFrame());
            // Red wins although Blue had more points; a destroyed invoker decides the battle
            // before score does.
            Assert.Equal(PlayerTeam.Red, simulation.GetWinner());
        }

        [Fact]
        public void TheTimeLimitEndsTheBattleOnTheFrameAfterMaxGameDuration()
        {
            GameStartInfo info;
            var simulation = NewBattle(out info);
            while (simulation.GetFrame() < MaxFrames)
                simulation.Step();
            // At exactly MaxFrames the battle is still running.
            Assert.False(simulation.Finished());

            simulation.Step();
            // A second step on a finished battle does not move the frame past MaxFrames + 1.
            simulation.Step();

            Assert.True(simulation.Finished());
            Assert.Equal(MaxFrames + 1, simulation.GetFrame());
            Assert.True(Invoker(simulation, PlayerTeam.Red).health > 0 && Invoker(simulation, PlayerTeam.Blue).health > 0);
            int redScore = Score(simulation, PlayerTeam.Red), blueScore = Score(simulation, PlayerTeam.Blue);
            // With seed 5 the scores differ, so the check below names a real winner rather than
            // None.
            Assert.NotEqual(redScore, blueScore);
            Assert.Equal(redScore > blueScore ? PlayerTeam.Red : blueScore > redScore ? PlayerTeam.Blue : PlayerTeam.None, simulation.GetWinner());
        }

        // ---- The table forms the content parsers read ----

        [Theory]
        [InlineData("damage:70,proj_speed:30", new[] { "damage:70", "proj_speed:30" })]
        [InlineData("mvt_speed: -50%, time:3", new[] { "mvt_speed:-50%", "time:3" })]
        [InlineData("distance:5,radius:5,count:1,sort", new[] { "distance:5", "radius:5", "count:1", "sort" })]
        [InlineData("text:\"a, b\",icon:x", new[] { "text:a, b", "icon:x" })]
        [InlineData("", new string[0])]
        public void ParameterSplitCutsACellAtCommasOutsideQuotesAndDropsSpaces(string cell, string[] expected)
        {
            // Cuts at commas outside quotes, trims spaces around and inside parts, removes the
            // quotes, and gives an empty array for an empty cell.
            Assert.Equal(expected, Parameter.Split(cell));
        }

        [Fact]
        public void ParameterSplitOfAMissingCellThrows()
        {
            // A null cell throws instead of returning an empty result, so callers must pass a
            // string.
            Assert.Throws<NullReferenceException>(() => Parameter.Split(null));
        }

        [Fact]
        public void TsvParseGroupsTabRowsUnderTheirSectionAndRejectsARowBeforeAnySection()
        {
            // A line in braces opens a section; each later line is split on tabs into a row of
            // that section, and a trailing tab leaves an empty last cell.
            var sheet = TSV.Parse("{Globals}\nMAX_GAME_DURATION_SECONDS\t180\n{Tiers}\n0\t0\t10\t1\t\n1\t30\t10\t1.25\t\n");

            var globals = (List<object>)sheet["Globals"];
            var tiers = (List<object>)sheet["Tiers"];
            Assert.Equal(new object[] { "MAX_GAME_DURATION_SECONDS", "180" }, (List<object>)globals.Single());
            Assert.Equal(2, tiers.Count);
            // The trailing tab produces the fifth cell, an empty string.
            Assert.Equal(new object[] { "1", "30", "10", "1.25", "" }, (List<object>)tiers[1]);

            // A row before any section has nowhere to go and throws KeyNotFoundException.
            Assert.Throws<KeyNotFoundException>(() => TSV.Parse("MAX_GAME_DURATION_SECONDS\t180\n"));
        }
    }
}
