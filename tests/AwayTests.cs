/*
 * Exercises the mod's server-side farming through the shared world fixture, plus one test in a
 * separate dedicated host process. The constructor builds a single carrot farm the first time any
 * test in the class is created. The tests then move the player 2400 m away to leave that farm
 * unattended. Fast shortens the dwell and cycle times and turns on debug logging. WaitFor polls in
 * 10 s steps until an expected log line appears, and Restore puts those settings back and returns
 * the player to the farm; tests pair Fast with Restore in try/finally.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Xunit;

namespace LetItGrow.Tests
{
    // The server's side of farming - tending farms nobody is near, scarecrow
    // ownership, the export, the destroy log, the terrain guard and headless picking. The farm
    // sits at (0, -400); "away" is (2400, -400).
    [Collection("world")]
    public class AwayTests
    {
        /// <summary>
        /// Log prefix of the farm's Scarecrow, spawned at (-3, -400); every assertion on farm
        /// activity starts with it.
        /// </summary>
        private const string Farm = "Scarecrow at (-3.00, 0.00, -400.00)";
        /// <summary>
        /// Static because xUnit creates a new class instance for each test; the flag keeps the farm
        /// from being spawned again for every test.
        /// </summary>
        private static bool _farmBuilt;
        private readonly WorldFixture _world;

        public AwayTests(WorldFixture world)
        {
            _world = world;
            if (_farmBuilt) return;
            // Set before building, so a failure while building is not retried by the next test.
            _farmBuilt = true;
            // A carrot farm: silo with seeds, scarecrow with its crop assigned, cultivated ground.
            _world.Run("at 0 -400", "wait 1", "console spawn LetItGrow_FarmSilo 3 -400", "console spawn LetItGrow_Scarecrow -3 -400",
                "cultivate 0 -392 5", "give CarrotSeeds 100", "equip none", "look 3 -400", "use", "put CarrotSeeds 100", "close",
                "look -3 -400", "use", "click Assign Crop", "click Carrot seeds", "click Close", "wait 6");
        }

        // Runs the lines, then waits in 10 s steps until the text shows (at most maxSeconds).
        private string WaitFor(string text, int maxSeconds, params string[] first)
        {
            // The first lines run once, and the loop then waits while the text is still missing.
            // With maxSeconds at 900 that is at most 90 waits of 10 s. The output of every step is
            // kept, so assertions can search all of it.
            var output = new StringBuilder(_world.Run(first));
            for (int waited = 0; waited < maxSeconds && !output.ToString().Contains(text); waited += 10)
            {
                output.Append("\n").Append(_world.Run("wait 10"));
            }
            return output.ToString();
        }

        /// <summary>
        /// Both Run outputs are joined, so the caller sees any config reply lines together with the
        /// output of its own lines.
        /// </summary>
        private string Fast(params string[] then)
            => string.Join("\n", _world.Run("config Dwell Seconds = 5", "config Minimum Cycle Seconds = 10", "config Debug Logging = true"), _world.Run(then));

        /// <summary>
        /// The caller's lines run first, then the defaults. Ending at 0 -400 puts the player back
        /// at the farm, so the next test starts there.
        /// </summary>
        private void Restore(params string[] lines)
            => _world.Run(lines.Concat(new[] { "config Dwell Seconds = 30", "config Minimum Cycle Seconds = 300", "config Debug Logging = false", "at 0 -400" }).ToArray());

        [Fact]
        public void AFarmNobodyIsNearIsVisitedAndKeepsFarming()
        {
            try
            {
                // Moving to (2400, -400) leaves no player near the farm, so any harvest logged now
                // comes from the server tending it.
                Fast("at 2400 -400");
                string away = WaitFor(Farm + " harvested", 900);

                Assert.Contains(Farm + " rescanned", away);
                Assert.Contains(Farm + " harvested", away);
            }
            finally
            {
                Restore();
            }
        }

        [Fact]
        public void ASiteAboveTheObjectCapIsRefusedAndStaysInTheRotation()
        {
            try
            {
                // 500 carrots stacked on one spot, outside the scarecrow's area but in its zones.
                _world.Run(Enumerable.Repeat("console spawn Pickable_Carrot 40 -430", 500).ToArray());
                // The cap is set to exactly 500 while 500 extra carrots plus the farm's own
                // objects sit in its zones, so the site is over the cap and refused.
                string refused = WaitFor("NOT tending the " + Farm + " headless", 900, "config Max Objects Per Site = 500", "at 2400 -400");
                Fast();
                // Raising the cap back to 10000 lets the same site be tended again, which shows it
                // stayed in the rotation after the refusal.
                string again = WaitFor(Farm + " rescanned", 900, "config Max Objects Per Site = 10000");

                Assert.Matches(@"its zones hold \d+ objects \(cap 500", refused);
                Assert.Contains(Farm + " rescanned", again);
            }
            finally
            {
                // Stands on the carrot stack and purges it, so its 500 objects don't count against
                // the site in later tests.
                Restore("config Max Objects Per Site = 10000", "at 40 -430", "console letitgrow purge 2 0", "wait 1");
            }
        }

        [Fact]
        public void AnIdleFarmIsSkippedUntilAPlayerArrives()
        {
            const string idle = "Scarecrow at (-40.00, 0.00, -400.00)";
            try
            {
                // A scarecrow with no crop and no silo can do nothing.
                string first = Fast("config Idle Site Skip Laps = 2",
                    "console spawn LetItGrow_Scarecrow -40 -400", "at 2400 -400");
                // Appended to the Fast output, so the assertions see both the line announcing the
                // skip and the first skipped lap.
                first += WaitFor("skipping the idle " + idle, 900);
                // A peer joining at the idle Scarecrow's spot is the arrival that ends the skip.
                string arrived = WaitFor("a player is at the idle " + idle, 900, "peer join Ann -40 -400");

                // With Idle Site Skip Laps at 2, the announcement names 2 laps, and the next lap
                // counts down to 1 more to go.
                Assert.Contains("the " + idle + " had nothing to do this visit (nothing growing; replant blocked (no crop assigned)) - skipping it for the next 2 lap(s)", first);
                Assert.Contains("skipping the idle " + idle + " this lap (1 more lap(s) to go)", first);
                Assert.Contains("ending its skip early and tending it this lap", arrived);
            }
            finally
            {
                Restore("peer leave Ann", "config Idle Site Skip Laps = 6");
            }
        }

        [Fact]
        public void AScarecrowKeepsTheServerAsOwnerWhenAPeerIsNear()
        {
            try
            {
                // Bob joins right at the farm after the player has moved away, so he is the only
                // peer near it. The assertions check that the silo went to him while the Scarecrow
                // stayed with the server.
                _world.Run("at 2400 -400", "wait 5", "peer join Bob -3 -400", "wait 1");
                long bob = ZNet.instance.GetPeerByPlayerName("Bob").m_uid;
                // The 4 m radius around (0, 0, -400) takes in the silo at x 3 and the Scarecrow at
                // x -3. Filtering by prefab afterwards means other objects in the radius don't
                // matter, and Single fails if either prefab appears more or less than once.
                ZDO[] site = ZDOMan.instance.GetAllZDOs().Where(z => (z.GetPosition() - new UnityEngine.Vector3(0f, 0f, -400f)).magnitude < 4f).ToArray();
                ZDO scarecrow = site.Single(z => z.GetPrefab() == "LetItGrow_Scarecrow".GetStableHashCode());
                ZDO silo = site.Single(z => z.GetPrefab() == "LetItGrow_FarmSilo".GetStableHashCode());

                Assert.Equal(bob, silo.GetOwner());
                Assert.Equal(ZDOMan.GetSessionID(), scarecrow.GetOwner());
            }
            finally
            {
                Restore("peer leave Bob");
            }
        }

        [Fact]
        public void TheServerWritesTheFarmingExportEveryMinute()
        {
            // The wait spans more than a minute, so at least one export is written while the test
            // runs.
            _world.Run("at 0 -400", "wait 61");

            using JsonDocument json = JsonDocument.Parse(File.ReadAllText(Path.Combine(_world.ConfigDir, "LetItGrow", "altetec_farming.json")));
            JsonElement root = json.RootElement;
            Assert.True(root.GetProperty("totals").GetProperty("farms_reporting").GetInt32() >= 1);
            // The farm's entry is keyed by its Scarecrow's position at (-3, -400).
            JsonElement farm = root.GetProperty("farms").GetProperty("Farm at (-3, -400)");
            Assert.Equal("Carrot seeds", farm.GetProperty("crop").GetString());
            Assert.Equal(1, farm.GetProperty("silos_in_range").GetInt32());
            Assert.NotEqual(JsonValueKind.Null, farm.GetProperty("reported_at").ValueKind);
        }

        [Fact]
        public void RemovingASiloWithTheHammerLogsHowAndWhere()
        {
            // The silo is placed and then taken down with the Hammer's remove, so the log line
            // must describe a removal with no hit data.
            string output = _world.Run("at 20 -420", "give Wood 10", "give BronzeNails 5", "equip Hammer", "look 23 -420",
                "select LetItGrow_FarmSilo", "wait 1", "place", "wait 1", "remove", "wait 1", "equip none");

            Assert.Contains("Farm Silo at (23.00, 0.00, -420.00) destroyed on the server - no hit data and support was fine - a removal", output);
        }

        [Fact]
        public void TheTerrainGuardLogsASecondCompilerAndARescanRepairsALateOne()
        {
            // The keeper force-loads the farm's zones: their compiler wakes before the zone's heightmap.
            try
            {
                // Leaving the farm unattended makes the server load its zones, and the guard must
                // log a repair for the compiler at (0, -384) within the 900 s wait.
                string visit = Fast("at 2400 -400") + WaitFor("repaired a terrain compiler at (0.00, 0.00, -384.00)", 900);
                Assert.Contains("that woke before its heightmap (vanilla force-load race)", visit);
            }
            finally
            {
                Restore();
            }

            // Runs after Restore, with the player back at the farm. Spawning a second
            // _TerrainCompiler in that zone makes the guard report the duplicate.
            string spawned = _world.Run("wait 2", "console spawn _TerrainCompiler 0 -384");
            Assert.Contains("two different terrain compiler ZDOs in the zone at (0.00, 0.00, -384.00)", spawned);
            Assert.Contains("so vanilla will destroy the arriving one", spawned);
        }

        [Fact]
        public void ADedicatedServerWithNobodyOnKeepsTimeAndPicksHeadless()
        {
            // A fresh config dir and --dedicated give a server with no player on, and the trailing
            // empty string ends the script with a newline. The first 400 s wait covers the harvest
            // and the first sapling's growth. After Time Flows While Empty is turned off, the
            // second sapling must still be a sapling after its own 400 s.
            string output = HostProcess.Run(HostProcess.NewConfigDir(), string.Join("\n",
                "config Dwell Seconds = 15", "config Minimum Cycle Seconds = 10", "config Debug Logging = true",
                "console spawn LetItGrow_FarmSilo 3 -400", "console spawn LetItGrow_Scarecrow -3 -400",
                "console spawn Pickable_Carrot 0 -396", "console spawn Beech_Sapling 30 -400", "wait 400", "objects 500",
                "config Time Flows While Empty = false", "console spawn Beech_Sapling 30 -410", "wait 400", "objects 500", ""), "--dedicated");

            Assert.Contains(Farm + " harvested 1 ", output);
            Assert.Contains(Farm + " swept 1 loose item(s) into the silo(s)", output);
            Assert.Contains("[object] Beech1 (30.0, -400.0)", output);
            Assert.Contains("[object] Beech_Sapling (30.0, -410.0)", output);
            // The carrot must be gone because the Scarecrow picked it with nobody on, and the
            // swept line shows the picked item reached the silo.
            Assert.DoesNotContain("[object] Pickable_Carrot (0.0, -396.0)", output);
            Assert.DoesNotContain("Exception", output);
        }
    }
}
