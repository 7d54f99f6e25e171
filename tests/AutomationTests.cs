/*
 * Drives the shared world through scripted player lines and asserts on the log, HUD and object
 * lines it returns, for a Scarecrow working beside a Farm Silo. Farm builds each farm in one Run
 * call and returns the log prefix that the tests match against. SwitchOff repeats the
 * walk-up-and-click path to toggle the Scarecrow's Enabled switch. All tests share the "world"
 * collection's single fixture, so config changes carry over into later tests, and each test resets
 * the ones it touched in its finally block.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace LetItGrow.Tests
{
    // The Scarecrow farming on its own, driven as a player sets a farm up. Each test has
    // its own farm 30 m from (-200, -200), so no Scarecrow reaches another's Silo or field, and
    // switches its Scarecrow off when done.
    [Collection("world")]
    public class AutomationTests
    {
        /// <summary>
        /// The shared world: Run executes command lines in order and returns their combined output,
        /// which every assertion here searches.
        /// </summary>
        private readonly WorldFixture _world;

        public AutomationTests(WorldFixture world) => _world = world;

        // Silo 3 m east, Scarecrow 3 m south, cultivated ground south of it; the Silo is
        // stocked, the Scarecrow placed, the crop assigned in its panel, then the extra clicks.
        // Returns how this Scarecrow's log lines start.
        private string Farm(int x, int z, string[] stock, string[] before, params string[] panel)
        {
            // The order matters: the Silo is placed and stocked before the Scarecrow exists, and
            // the panel clicks come last, so the crop is assigned before any extra settings. For
            // Farm(-230, -200, ...) the Silo goes at (-227, -200), the cultivated patch is centred
            // on (-230, -206), and the Scarecrow stands at (-230, -203), which is where the
            // returned prefix points.
            var lines = new[]
            {
                $"at {x} {z}", "wait 1", "give Wood 30", "give BronzeNails 10", "give LeatherScraps 10",
                "equip Hammer", "select LetItGrow_FarmSilo", $"look {x + 3} {z}", "place", "wait 1",
                "equip none", $"cultivate {x} {z - 6} 3", "use",
            }.Concat(stock.SelectMany(s => new[] { "give " + s, "put " + s })).Append("close").Concat(before)
                .Concat(new[] { "equip Hammer", "select LetItGrow_Scarecrow", $"look {x} {z - 3}", "place", "wait 1", "equip none", "use" })
                .Concat(new[] { "click Assign Crop", "click Carrot seeds" }).Concat(panel).Append("click Close");
            _world.Run(lines.ToArray());
            // Built from the same x and z - 3 as the placement, so the prefix only matches lines
            // from this farm's Scarecrow and never a neighbour's.
            return $"Scarecrow at ({x}.00, 0.00, {z - 3}.00) ";
        }

        /// <summary>
        /// Clicks the Enabled toggle, so a second call would switch the Scarecrow back on. Each
        /// test calls it once, in finally, so a failed assertion still leaves the farm off.
        /// </summary>
        private void SwitchOff(int x, int z) => _world.Run($"at {x} {z}", $"look {x} {z - 3}", "use", "click Enabled", "click Close");

        [Fact]
        public void PlantsWithinBudgetAndReserveThenHarvestsIntoTheSilo()
        {
            // With 25 seeds stocked, the asserted plantings of 10, 10 and 2 add up to 22. That
            // leaves the 3 seeds that 'CarrotSeeds x3' later finds in the Silo after the three Min
            // Reserve presses, and the 22 carrots harvested match the 22 planted.
            string me = Farm(-230, -200, new[] { "CarrotSeeds 25" }, new string[0],
                "click Min Reserve > +", "click Min Reserve > +", "click Min Reserve > +");
            try
            {
                // While the player has the only Silo open, its seeds can't be taken, so none are planted.
                string output = _world.Run("look -227 -200", "use", "wait 6", "close",
                    "wait 320", "look -227 -200", "contents", "look -230 -203", "hover");

                // Collects each batch size from this Scarecrow's 'planted' lines in log order, so
                // the sequence assertion below also checks the batching.
                var planted = Regex.Matches(output, Regex.Escape(me) + @"planted (\d+) 'Carrot seeds'").Select(m => int.Parse(m.Groups[1].Value));
                Assert.Contains(me + "not replanting - not enough 'Carrot seeds' in the Silo(s) in range (have 0,", output);
                Assert.Equal(new[] { 10, 10, 2 }, planted);
                Assert.Contains(me + "harvested", output);
                Assert.Contains("CarrotSeeds x3", output);
                Assert.Contains("Carrot x22", output);
                Assert.Contains("[hover] Scarecrow (1 silo in use) | Farming a 12m circle", output);
            }
            finally
            {
                SwitchOff(-230, -200);
            }
        }

        [Fact]
        public void AFullSiloLeavesCropsStandingAndStopsReplanting()
        {
            // 8 seeds with the same reserve leave 5 to plant. Shrinking the Silo to a 1x1 grid
            // afterwards makes it fill, so the 5 ripe carrots are left standing and replanting
            // stops.
            string me = Farm(-170, -200, new[] { "CarrotSeeds 8" }, new string[0],
                "click Min Reserve > +", "click Min Reserve > +", "click Min Reserve > +");
            try
            {
                string output = _world.Run("wait 6", "config Farm Silo Rows = 1", "config Farm Silo Columns = 1",
                    "wait 300", "objects 12", "look -170 -203", "hover");

                Assert.Contains(me + "planted 5 'Carrot seeds'", output);
                Assert.Equal(5, Regex.Matches(output, @"\[object\] Pickable_Carrot .* ready").Count);
                Assert.Contains(me + "not harvesting - the Silo(s) in range are full for 'Carrot'", output);
                Assert.Contains(me + "not replanting - the Silo(s) in range are full for 'Carrot'", output);
                Assert.Contains("(1 silo - FULL, harvest paused)", output);
            }
            finally
            {
                // Restores the 8x8 grid the other tests rely on, since the fixture keeps config
                // across tests.
                _world.Run("config Farm Silo Rows = 8", "config Farm Silo Columns = 8");
                SwitchOff(-170, -200);
            }
        }

        [Fact]
        public void SeedRatioTwoPlantsEveryThirdAsSeedCarrotNearestTheScarecrow()
        {
            // Carrot is stocked alongside the seeds because the seed-loop plantings use whole
            // carrots, as the 'for the seed loop' log line shows.
            string me = Farm(-200, -170, new[] { "CarrotSeeds 20", "Carrot 5" }, new string[0],
                "click Seed Ratio > +", "click Seed Ratio > +");
            try
            {
                string output = _world.Run("wait 6", "objects 12");

                Assert.Contains(me + "planted 10 'Carrot seeds' (3 of them 'Carrot' for the seed loop)", output);
                // Each sapling's squared distance is taken from (-200, -173), this Scarecrow's
                // position. The check then requires every seed-carrot sapling to be no farther
                // away than the nearest ordinary one. Of the 10 plantings, every third one is a
                // seed carrot, which gives 3.
                var saplings = Regex.Matches(output, @"\[object\] (sapling_\w+) \((\S+), (\S+)\)")
                    .Select(m => (seed: m.Groups[1].Value == "sapling_seedcarrot",
                        dist: Sq(float.Parse(m.Groups[2].Value) + 200) + Sq(float.Parse(m.Groups[3].Value) + 173))).ToList();
                Assert.Equal(3, saplings.Count(s => s.seed));
                Assert.True(saplings.Where(s => s.seed).Max(s => s.dist) <= saplings.Where(s => !s.seed).Min(s => s.dist));
            }
            finally
            {
                SwitchOff(-200, -170);
            }
        }

        [Fact]
        public void AboveTheTrackedCropCapItHarvestsButDoesNotReplant()
        {
            // 121 standing carrots around the Scarecrow, cultivated ground to spare beside it.
            var spawn = Enumerable.Range(-5, 11).SelectMany(dx => Enumerable.Range(-14, 11)
                .Select(dz => $"console spawn Pickable_Carrot {-200 + dx} {-230 + dz}")).Append("cultivate -204 -226 2");
            // Set before Farm so the cap is in force from the first scan. 121 tracked, minus 10
            // harvested, leaves 111, which is still above 100, so nothing is replanted.
            _world.Run("config Max Tracked Crops Per Scarecrow = 100");
            try
            {
                string me = Farm(-200, -230, new[] { "CarrotSeeds 20" }, spawn.ToArray());

                string output = _world.Run("wait 6");

                Assert.Contains(me + "harvested 10 (111 still tracked in range)", output);
                Assert.Contains(me + "not replanting - 111 standing crops tracked in range is above the 100 cap", output);
                Assert.DoesNotContain(me + "planted", output);
            }
            finally
            {
                // Puts back the cap value the other tests run with.
                _world.Run("config Max Tracked Crops Per Scarecrow = 6000");
                SwitchOff(-200, -230);
            }
        }

        private static float Sq(float d) => d * d;
    }
}
