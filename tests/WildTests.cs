/*
 * Checks wild pickables grown with the Cultivator in the shared world around (0, 400): planting a
 * bush that starts bare and regrows, the Planting Cost, Cultivated Ground Only and list settings
 * applied live, removing crops with a refund and the stamina cost, and a sapling-grown Magecap
 * that stays after picking. Keeping saves the named settings before a test body and restores them
 * afterwards, whether or not the body fails. The modded-pickable test instead starts its own host
 * with an extra pickable and a fresh config.
 */
using System;
using System.Linq;
using LetItGrow.Farming;
using UnityEngine;
using Xunit;

namespace LetItGrow.Tests
{
    // Wild pickables planted with the Cultivator, removing crops, regrow in place and
    // modded pickables. Works around (0, 400); each test in its own spot there.
    [Collection("world")]
    public class WildTests
    {
        private readonly WorldFixture _world;

        public WildTests(WorldFixture world)
        {
            _world = world;
        }

        // Runs the body, then puts the settings back as they were and runs the after lines.
        private void Keeping(string[] keys, Action body, params string[] after)
        {
            var config = Plugin.Instance.Config;
            // Reads each setting's current value as text before the body runs, turns it into a
            // "config Key = value" line and adds the after lines. First throws if a key is not in
            // the config.
            var saved = keys.Select(k => "config " + k + " = " + config[config.Keys.First(d => d.Key == k)].GetSerializedValue()).Concat(after).ToArray();
            try
            {
                body();
            }
            finally
            {
                // Run in finally, so a failed assert still leaves the settings as they were.
                _world.Run(saved);
            }
        }

        [Fact]
        public void PlantedBushStartsBareRegrowsAndTheSettingsApplyLive()
        {
            Keeping(new[] { "Growth Speed Multiplier", "Nature Pickable List", "Exclude List", "Plant Nature Pickables",
                "Planting Cost", "Cultivated Ground Only" }, () =>
            {
                // At a growth speed of 100 the bush's regrow timer becomes 3 minutes. Cultivating
                // a radius of 3 around (0, 403) covers the bush spot.
                string placed = _world.Run("config Growth Speed Multiplier = 100", "at 0 400", "equip Cultivator",
                    "give Raspberry 3", "give Thistle 3", "cultivate 0 403 3",
                    "select LetItGrow_Wild_RaspberryBush", "look 0 403", "place", "wait 0.5", "objects 3.5", "hover");
                Assert.True(placed.Contains("[object] RaspberryBush (0.0, 403.0) picked"), placed);
                Assert.Contains("Raspberries | Regrows in 2m 5", placed); // 300 min / 100 = 3 min

                // 200 seconds is longer than the 180-second regrow, so the bush is ready again.
                // Using it drops a Raspberry.
                string regrown = _world.Run("wait 200", "objects 3.5", "use", "wait 0.5", "objects 3.5");
                Assert.Contains("[object] RaspberryBush (0.0, 403.0) ready", regrown);
                Assert.Contains("[object] Raspberry (", regrown);

                string thistle = _world.Run("select LetItGrow_Wild_Pickable_Thistle", "look 1.5 402", "place", "wait 0.5");
                // Single fails unless exactly one pickable lies within 0.1 m of (1.5, 402). An
                // active LetItGrow_Sprout child shows the new thistle is still a sprout.
                var sprout = UnityEngine.Object.FindObjectsOfType<Pickable>().Single(p => (p.transform.position - new Vector3(1.5f, 0f, 402f)).magnitude < 0.1f)
                    .transform.Find("LetItGrow_Sprout");
                Assert.True(sprout != null && sprout.gameObject.activeInHierarchy, thistle);

                // A one-shot pickable on the list is skipped with a log line. Thistle, dropped
                // from the list, loses its piece at once.
                string list = _world.Run("config Nature Pickable List = RaspberryBush, Pickable_Stone", "select LetItGrow_Wild_Pickable_Thistle");
                Assert.Contains("'Pickable_Stone' does not regrow (a one-shot pickable) - skipped", list);
                Assert.Contains("no piece LetItGrow_Wild_Pickable_Thistle", list);
                string excluded = _world.Run("config Exclude List = RaspberryBush", "select LetItGrow_Wild_RaspberryBush",
                    "config Exclude List = ", "config Plant Nature Pickables = false", "select LetItGrow_Wild_RaspberryBush",
                    "config Plant Nature Pickables = true", "select LetItGrow_Wild_RaspberryBush");
                // Splitting on the message gives one more part than it has matches, so this counts
                // two refusals: once from the Exclude List and once with planting turned off.
                Assert.Equal(2, excluded.Split("no piece LetItGrow_Wild_RaspberryBush").Length - 1);

                // Cost 10 is refused. With cost 1, (0, 398) lies 5 m from the cultivated centre,
                // outside its radius of 3, so it needs cultivated ground. Turning that rule off
                // lets the same spot be planted.
                string rules = _world.Run("config Planting Cost = 10", "look -1.5 402", "place", "wait 0.5",
                    "config Planting Cost = 1", "look 0 398", "place", "wait 0.5",
                    "config Cultivated Ground Only = false", "place", "wait 0.5", "objects 3");
                Assert.Contains("[hud] Missing requirement", rules);
                Assert.Contains("[hud] Needs cultivated ground", rules);
                Assert.Contains("[object] RaspberryBush (0.0, 398.0) picked", rules);
                Assert.DoesNotContain("(-1.5, 402.0)", rules);
            });
        }

        [Fact]
        public void RemoveClickTakesOutBushAndSaplingWithRefundAndNeedsStamina()
        {
            Keeping(new[] { "Cultivated Ground Only" }, () =>
            {
                // A bush and a carrot sapling are planted and then removed. Each removal drops its
                // refund where the plant stood.
                string removed = _world.Run("at 10 400", "equip Cultivator", "give Raspberry 1", "give CarrotSeeds 1",
                    "cultivate 10 403 4", "select LetItGrow_Wild_RaspberryBush", "look 10 403", "place", "wait 0.5",
                    "select sapling_carrot", "look 12 402", "place", "wait 0.5",
                    "look 10 403", "remove", "wait 0.5", "look 12 402", "remove", "wait 0.5", "objects 3.5");
                Assert.Contains("[object] Raspberry (10.0, 403.0)", removed);
                Assert.Contains("[object] CarrotSeeds (12.0, 402.0)", removed);
                Assert.DoesNotContain("RaspberryBush", removed);
                Assert.DoesNotContain("sapling_carrot", removed);

                // Planting until the stamina runs out, then the remove click is refused.
                string planting = _world.Run("config Cultivated Ground Only = false", "give Thistle 30", "select LetItGrow_Wild_Pickable_Thistle");
                // Places up to 25 thistles on a 5 by 5 grid 0.8 m apart, stopping once stamina
                // runs out. For example, step 7 goes to (8.4 + 0.8·2, 401 + 0.8·1) = (10.0,
                // 401.8).
                for (int i = 0; i < 25 && !planting.Contains("stamina bar flashes"); i++)
                {
                    // Invariant formatting keeps a dot as the decimal point whatever the machine's
                    // culture.
                    planting = _world.Run(FormattableString.Invariant($"look {8.4 + 0.8 * (i % 5)} {401 + 0.8 * (i / 5)}"), "place", "wait 0.45");
                }
                // With no stamina left the remove click is refused, so the first thistle is still
                // there.
                string refused = _world.Run("look 8.4 401", "remove", "wait 0.1", "objects 2");
                Assert.Contains("[hud] (the stamina bar flashes empty)", refused);
                Assert.Contains("[object] Pickable_Thistle (8.4, 401.0) picked", refused);
            }, "wait 18"); // the stamina comes back
        }

        [Fact]
        public void MagecapGrownFromSaplingStaysAfterPickingAndRegrows()
        {
            Keeping(new[] { "Growth Speed Multiplier" }, () =>
            {
                // At growth speed 100 the Magecap sapling has grown after 65 seconds and is
                // picked.
                string picked = _world.Run("config Growth Speed Multiplier = 100", "at -10 400", "equip Cultivator",
                    "give MushroomMagecap 1", "cultivate -10 403 2", "select sapling_magecap", "look -10 403", "place",
                    "wait 65", "use", "wait 0.5", "objects 3.5");
                Assert.Contains("[object] Pickable_Mushroom_Magecap (-10.0, 403.0) picked", picked);
                Assert.Contains("[object] MushroomMagecap (", picked);

                // After 210 more seconds the same pickable at the same spot is ready again, so
                // picking did not remove it.
                Assert.Contains("[object] Pickable_Mushroom_Magecap (-10.0, 403.0) ready", _world.Run("wait 210", "objects 3.5"));
            });
        }

        [Fact]
        public void ModdedPlantPickableIsPlantableAndListed()
        {
            // A separate host with --modded-pickable WildBerryBush adds a pickable that is not
            // from the base game. The script plants it, then prints the report three times: as it
            // is, with it on the Exclude List, and with modded pickables off and Thistle excluded.
            string output = HostProcess.Run(HostProcess.NewConfigDir(),
                "at 0 400\nequip Cultivator\ngive Raspberry 1\ncultivate 0 403 2\nselect LetItGrow_Wild_WildBerryBush\n"
                + "look 0 403\nwait 1\nplace\nwait 0.5\nobjects 3.5\nconsole letitgrow pickables\nconfig Exclude List = WildBerryBush\nconsole letitgrow pickables\n"
                + "config Plant Modded Pickables = false\nconfig Exclude List = Pickable_Thistle\nconsole letitgrow pickables\n",
                "--modded-pickable", "WildBerryBush");

            Assert.Contains("from other mods (1): WildBerryBush.", output);
            Assert.Contains("[object] WildBerryBush (0.0, 403.0) picked", output);
            Assert.Contains("[modded] WildBerryBush: plantable", output);
            Assert.Contains("[modded] WildBerryBush: skipped - on the Exclude List", output);
            // Taken out of the Cultivator, so the report no longer calls them plantable.
            Assert.Contains("[modded] WildBerryBush: would be plantable - Plant Modded Pickables is off", output);
            // Excluding Thistle marks the base-game pickable as not plantable in the report.
            Assert.Contains("[list]   Pickable_Thistle: NOT plantable - see the log", output);
        }
    }
}
