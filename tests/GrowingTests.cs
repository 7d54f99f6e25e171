/*
 * Plants crops through the world fixture and checks growth timing, growth-status overrides and
 * hover text under the mod's settings. Each test cultivates its own ground, places or spawns
 * saplings, waits in world seconds and asserts on the object and hover lines the fixture prints.
 * Settings a test changes are put back in finally, so later tests in the shared collection see the
 * defaults.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace LetItGrow.Tests
{
    // Crops planted around (200, 200) in the Meadows, each test on its own patch.
    [Collection("world")]
    public class GrowingTests
    {
        private readonly WorldFixture _world;

        public GrowingTests(WorldFixture world) => _world = world;

        [Fact]
        public void ACarrotIsReadyAfterItsGrowTimeDividedByTheMultiplier()
        {
            // Two seeds: one for the timed carrot and one for the vanilla-speed check below.
            _world.Run("at 200 212", "wait 1", "equip Cultivator", "cultivate 200 215 2", "give CarrotSeeds 2", "select sapling_carrot",
                "look 199 215", "place");
            try
            {
                // Carrots take 4000-5000 s; at the default 18 that is 222-278 s.
                Assert.Contains("[object] sapling_carrot (199.0, 215.0)", _world.Run("wait 215", "objects 5"));
                // After 215 s, short of the 222 s minimum, the carrot must still be a sapling. 75
                // s more makes 290 s, past the 278 s maximum, so it must now be ripe.
                Assert.Contains("[object] Pickable_Carrot (199.0, 215.0) ready", _world.Run("wait 75", "objects 5"));

                // With the multiplier at 1, the second carrot needs the full 4000-5000 s, about 1h
                // 6m to 1h 23m, which the hour-and-minutes pattern covers.
                string vanilla = _world.Run("config Growth Speed Multiplier = 1", "look 201 215", "place", "hover");
                Assert.Matches(@"Ready in 1h [0-9]+m", vanilla);
            }
            finally
            {
                // 18 is the default the other tests assume.
                _world.Run("config Growth Speed Multiplier = 18");
            }
        }

        [Fact]
        public void FailedConditionsAreOverriddenOnlyWhileTheirSwitchIsOn()
        {
            // The second, smaller patch at (215, 195) gives the crowded carrot cultivated ground,
            // so space is the only rule it fails.
            _world.Run("at 212 200", "wait 1", "equip Cultivator", "cultivate 215 200 2", "cultivate 215 195 1", "give Barley 2",
                "select sapling_barley", "look 215 200", "place");
            try
            {
                // Barley wants the Plains; Ignore Biome Requirement is on by default, so it grows here.
                string grown = _world.Run("config Debug Logging = true", "wait 290", "objects 6");
                Assert.Contains("overrode $piece_sapling_barley status WrongBiome -> Healthy", grown);
                Assert.Contains("[object] Pickable_Barley (215.0, 200.0) ready", grown);

                // Switches off: a new barley, a carrot on bare ground and one crowded by a pole keep their status.
                string kept = _world.Run("config Ignore Biome Requirement = false", "look 214 199", "place",
                    "console spawn sapling_carrot 215 205", "console spawn sapling_carrot 215 195", "console spawn wood_pole2 215.3 195",
                    "wait 11", "objects 6");
                Assert.Contains("[object] sapling_barley (214.0, 199.0) WrongBiome", kept);
                Assert.Contains("[object] sapling_carrot (215.0, 205.0) NotCultivated", kept);
                Assert.Contains("[object] sapling_carrot (215.0, 195.0) NotEnoughSpace", kept);

                // Turning both switches on must flip the two carrots to Healthy within the next 11
                // s wait.
                string healthy = _world.Run("config Ignore Cultivation Requirement = true", "config Ignore Space Requirement = true", "wait 11", "objects 6");
                Assert.Contains("[object] sapling_carrot (215.0, 205.0) Healthy", healthy);
                Assert.Contains("[object] sapling_carrot (215.0, 195.0) Healthy", healthy);
                Assert.Contains("overrode $piece_sapling_carrot status NotEnoughSpace -> Healthy", healthy);

                // Sun (a pole 2 m over the carrot, Plains), heat (Ashlands) and cold (Mountain), each on its own spot.
                foreach ((int x, int z, string rule, string status) in new[] { (1500, 203, "Sun", "NoSun"), (0, -1497, "Heat", "TooHot"), (0, 1503, "Cold", "TooCold") })
                {
                    string carrot = $"[object] sapling_carrot ({x}.0, {z}.0) ";
                    Assert.Contains(carrot + status, _world.Run($"config Ignore {rule} Requirement = false", $"at {x} {z - 3}", "wait 1",
                        $"cultivate {x} {z} 1", $"console spawn sapling_carrot {x} {z}", rule == "Sun" ? $"console spawn wood_pole2 {x} {z} 2" : "wait 0", "wait 11", "objects 6"));
                    // Turning the rule's switch back on is what the Healthy status and the
                    // override line are checked against.
                    string on = _world.Run($"config Ignore {rule} Requirement = true", "wait 11", "objects 6");
                    Assert.Contains(carrot + "Healthy", on);
                    Assert.Contains($"overrode $piece_sapling_carrot status {status} -> Healthy", on);
                }
            }
            finally
            {
                // Restores the defaults: biome, sun, heat and cold ignored, while cultivation and
                // space are enforced.
                _world.Run("config Debug Logging = false", "config Ignore Biome Requirement = true", "config Ignore Sun Requirement = true",
                    "config Ignore Heat Requirement = true", "config Ignore Cold Requirement = true",
                    "config Ignore Cultivation Requirement = false", "config Ignore Space Requirement = false");
            }
        }

        [Fact]
        public void AHandPlantedCropKeepsItsCultivatedGroundAcrossAWalkAwayAndBack()
        {
            // Walks to (800, 800) for 20 s and comes back. The first carrot must still be Healthy,
            // and a second placement at (201, 186) must succeed on the same ground.
            string back = _world.Run("at 200 182", "wait 1", "equip Cultivator", "cultivate 200 185 3", "give CarrotSeeds 2",
                "select sapling_carrot", "look 200 185", "place", "at 800 800", "wait 20", "at 200 182", "wait 12",
                "look 201 186", "place", "objects 5");

            Assert.Contains("[object] sapling_carrot (200.0, 185.0) Healthy", back);
            Assert.Contains("[object] sapling_carrot (201.0, 186.0)", back);
        }

        [Fact]
        public void HoveringACropShowsItsTimerAndTheRemoveHintWithTheCultivator()
        {
            string withCultivator = _world.Run("at 185 200", "wait 1", "equip Cultivator", "cultivate 183 200 1", "give CarrotSeeds 1",
                "select sapling_carrot", "look 183 200", "place", "hover");
            // Only single-digit minutes are allowed, which is enough for at most 278 s.
            Match timer = Regex.Match(withCultivator, @"\[hover\] Carrot \( Healthy \) \| Ready in ([0-9])m ([0-9]+)s \| .*Remove");
            Assert.True(timer.Success, withCultivator);
            int seconds = int.Parse(timer.Groups[1].Value) * 60 + int.Parse(timer.Groups[2].Value);
            // A fresh carrot has 222-278 s left at the default multiplier; the lower bound of 215
            // leaves a few seconds of slack.
            Assert.InRange(seconds, 215, 278);

            Assert.DoesNotContain("Remove", _world.Run("equip none", "hover"));

            // A carrot on bare ground never grows, so it stays to show that it is due.
            string due = _world.Run("console spawn sapling_carrot 183 203", "look 183 203", "wait 290", "hover");
            Assert.Contains("[hover] Carrot ( Not cultivated ) | Ready to harvest", due);
        }
    }
}
