/*
 * Checks the Scarecrow panel end to end by sending text commands to a running world through the
 * shared WorldFixture and matching the lines it prints. The constructor builds the Scarecrow and
 * two silos the first time any test here runs. Open then closes whatever panel is up, walks to the
 * spot and uses the Scarecrow before running each test's own commands. Every test that changes
 * config or opens a panel undoes that in a finally block, because the world and its config file
 * carry over to the next test in the "world" collection.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LetItGrow.Farming;
using UnityEngine;
using Xunit;

namespace LetItGrow.Tests
{
    // The Scarecrow panel, its crop picker, its ring and the input it takes,
    // around (200, -200): a Scarecrow at (204, -200), a stocked silo at 196 (in range) and one at
    // 218 (out of its 10 m silo range).
    [Collection("world")]
    public class PanelTests
    {
        /// <summary>
        /// Static because xUnit constructs a new PanelTests for every test; without it each test
        /// would place another Scarecrow and two more silos on the same spots.
        /// </summary>
        private static bool s_built;
        private readonly WorldFixture _world;

        public PanelTests(WorldFixture world)
        {
            _world = world;
            if (s_built) return;
            // The silo at 196 gets 20 carrot seeds and 7 barley, 8 m from the Scarecrow. The silo
            // at 218 gets turnip seeds but sits 14 m away, beyond the 10 m range, so turnips must
            // never show in the picker. "close" comes first so a panel left open does not swallow
            // these inputs.
            _world.Run("close", "at 200 -200", "give Wood 40", "give BronzeNails 10", "give LeatherScraps 5", "give CarrotSeeds 20",
                "give Barley 7", "give TurnipSeeds 5", "equip Hammer", "select LetItGrow_Scarecrow", "wait 1", "look 204 -200", "place", "wait 1",
                "select LetItGrow_FarmSilo", "look 196 -200", "place", "wait 1", "use", "put CarrotSeeds 20", "put Barley 7", "close",
                "at 222 -200", "look 218 -200", "place", "wait 1", "use", "put TurnipSeeds 5", "close", "equip none");
            // Set only after Run returns, so if building throws, the next test tries again.
            s_built = true;
        }

        /// <summary>
        /// "close" first so each test starts from a freshly opened panel, whatever the last test
        /// left open.
        /// </summary>
        private string Open(params string[] then) =>
            _world.Run(new[] { "close", "at 200 -200", "look 204 -200", "use" }.Concat(then).ToArray());

        [Fact]
        public void PanelControlsGoThroughTheServerWhichClampsAndSaves()
        {
            try
            {
                string shown = Open("screen");
                Assert.Contains("[screen] Farm Silos: 1 in range", shown);
                Assert.Contains("[screen] [x] Enabled", shown);
                // Max Scan Radius 5 is set before any click, so the first save already reports a
                // 5m circle. Each click after that sends one request and gets one "saved" reply.
                // Silo Range + takes the range from 10 m to the 11m checked below. The drag moves
                // the panel, which is then closed.
                string output = _world.Run("config Max Scan Radius = 5", "click Assign Crop", "click Carrot seeds",
                    "click Seeds/Plant > +", "click Square", "click Side > -", "click Rotation > +", "click Rectangle",
                    "click Width > -", "click Length > -", "click Circle", "click Radius > -", "click Silo Range > +",
                    "click Enabled", "click Enabled", "click Seeds/Plant > -", "click Min Reserve > +", "click Seed Ratio > +",
                    "point Enabled", "drag 100 50", "wait 0.2", "screen", "click Close", "screen");

                // One capture per reply, in order. Assign Crop only opens the picker and Close
                // sends nothing, so the 16 expected entries match the 16 clicks from Carrot seeds
                // to Seed Ratio +. Each entry is the area after the server has applied that click.
                var saved = Regex.Matches(output, @"\[hud\] Scarecrow settings saved - farming a (.*)\.").Select(m => m.Groups[1].Value);
                Assert.Equal(new[] { "5m circle", "5m circle", "7.1m square", "6.1m square", "6.1m square, turned 5°",
                    "6.1 x 6.1m rectangle, turned 5°", "5.1 x 6.1m rectangle, turned 5°", "5.1 x 5.1m rectangle, turned 5°",
                    "3.6m circle", "2.6m circle", "2.6m circle", "2.6m circle", "2.6m circle", "2.6m circle", "2.6m circle", "2.6m circle" }, saved);
                Assert.Contains("[hud] Crop set: Carrot seeds. Stock 'Carrot seeds' in the Silo", output);
                Assert.Contains("[tooltip] Turns this one Scarecrow's automation on or off", output);
                foreach (string line in new[] { "Silo Range: 11m", "Crop: Carrot seeds  (20 in Silos)", "[x] Enabled", "Radius: 2.6",
                             "Seeds/Plant: 1", "Min Reserve: 1", "Seed Ratio: 1" })
                    Assert.Contains("[screen] " + line + "\n", output);
                // After Close no panel is shown and the cursor is locked again for play.
                Assert.EndsWith("[screen] (no panel open)\n[screen] cursor locked", output);
                string config = File.ReadAllText(Path.Combine(_world.ConfigDir, "weldevex.letitgrow.cfg"));
                // The \r is removed so the check works with either line ending.
                Assert.Contains("Scarecrow Panel X = 120\n", config.Replace("\r", ""));
                Assert.Contains("Scarecrow Panel Y = 70\n", config.Replace("\r", ""));
            }
            finally
            {
                // Puts back the scan radius and the default panel position even when an assert
                // fails, so later tests see the usual limits.
                _world.Run("close", "config Max Scan Radius = 40", "config Scarecrow Panel X = -1", "config Scarecrow Panel Y = -1");
            }
        }

        [Fact]
        public void OnlyTheBuilderOrAnAdminMayConfigure()
        {
            // Every RPC sent to a remote peer is recorded as "peer <- name (args)".
            var sent = new List<string>();
            System.Action<string> onSent = sent.Add;
            ZRoutedRpc.SentToRemote += onSent;
            try
            {
                // mallory joins as a plain player and boss as an admin. Neither built the
                // Scarecrow.
                _world.Run("peer join mallory 200 -190", "peer join boss 200 -190 admin");
                ScarecrowController scarecrow = Object.FindObjectsOfType<ScarecrowController>()
                    .First(s => Vector3.Distance(s.transform.position, new Vector3(204f, 0f, -200f)) < 1f);
                // Kept so the value can be restored at the end and compared after the refused
                // request.
                int before = scarecrow.GetSeedsPerPlant();

                SendAs("mallory", scarecrow, 7);
                Assert.Equal(before, scarecrow.GetSeedsPerPlant());
                SendAs("boss", scarecrow, 99);
                // boss asks for 99 but 20 is stored, so the server clamps Seeds/Plant at 20.
                Assert.Equal(20, scarecrow.GetSeedsPerPlant());
                // Puts the value back for the other tests, which read the panel's Seeds/Plant.
                SendAs("boss", scarecrow, before);

                Assert.Contains("mallory <- LIG_ScarecrowReply (false, \"That Scarecrow is not yours to configure.\")", sent);
                Assert.Contains(sent, s => s.StartsWith("boss <- LIG_ScarecrowReply (true, \"Scarecrow settings saved - farming a "));
            }
            finally
            {
                // Unsubscribes before the peers leave, so a failed test does not keep recording
                // into this list.
                ZRoutedRpc.SentToRemote -= onSent;
                _world.Run("peer leave mallory", "peer leave boss");
            }
        }

        // A settings request as a remote peer's client sends it (the panel's fields, in order).
        private static void SendAs(string peer, ScarecrowController scarecrow, int seedsPerPlant)
        {
            // Every field except seedsPerPlant is copied from the Scarecrow's current state, so a
            // request that gets through changes only that field. The writes must follow the order
            // in which the server reads the request.
            FarmArea area = scarecrow.GetArea();
            var request = new ZPackage();
            request.Write(scarecrow.GetZdo().m_uid);
            request.Write(scarecrow.GetCropPrefabName());
            request.Write(scarecrow.IsEnabled());
            request.Write((int)area.Shape);
            request.Write(area.HalfX);
            request.Write(area.HalfZ);
            request.Write(area.Yaw);
            request.Write(-1f);
            request.Write(seedsPerPlant);
            request.Write(scarecrow.GetMinReserve());
            request.Write(scarecrow.GetSeedRatio());
            WorldFixture.SendAs(peer, "LIG_ScarecrowConfigure", request);
        }

        [Fact]
        public void CropPickerListsStockedSeedsInRangeBestFirst()
        {
            try
            {
                // Opens the picker, prints it, picks Barley and prints the panel again.
                string output = Open("click Assign Crop", "screen", "click Barley", "screen");

                // Only picker rows hold "[N in Silos]", so this captures exactly the offered
                // crops. Turnip seeds are absent because their silo is out of range.
                var options = Regex.Matches(output, @"\[screen\] \[(.*\[\d+ in Silos\].*)\]").Select(m => m.Groups[1].Value);
                // Barley comes first although it has 7 against 20, since it gives 2 back per seed
                // and keeps itself going, while Carrot seeds need restocking.
                Assert.Equal(new[] { "Barley  [7 in Silos]  (1 seed -> 2 back, self-sustaining)",
                    "Carrot seeds  [20 in Silos]  (1 seed -> 1 Carrot, needs restocking)" }, options);
                Assert.Contains("[hud] Crop set: Barley. Self-sustaining - stock the Silo once to start it off.", output);
                Assert.Contains("[screen] Crop: Barley  (7 in Silos)\n[screen] 1 seed -> 2 back, self-sustaining", output);
            }
            finally
            {
                _world.Run("close");
            }
        }

        [Fact]
        public void RadiusRingFollowsTheAreaWhileThePanelIsOpen()
        {
            // Captures the nearest and farthest distance of the 96 ring points from the
            // Scarecrow's centre. For a circle the two are equal.
            const string Ring = @"\[ring\] 96 points around \(204\.0, -200\.0\), ([\d.]+) to ([\d.]+) m out";
            try
            {
                string circle = Open("screen");
                string square = _world.Run("click Square", "screen");
                string back = _world.Run("click Circle", "screen", "click Close", "screen");
                // With the ring turned off, "use" reopens the panel on the same Scarecrow, and it
                // must show with no ring line.
                string off = _world.Run("config Show Radius Ring = false", "use", "screen");

                Match c = Regex.Match(circle, Ring), s = Regex.Match(square, Ring), b = Regex.Match(back, Ring);
                // On failure the message shows all three outputs, so a missing ring line can be
                // traced.
                Assert.True(c.Success && s.Success && b.Success, circle + square + back);
                Assert.Equal(c.Groups[1].Value, c.Groups[2].Value);
                Assert.Equal(c.Groups[1].Value, s.Groups[1].Value);
                // A square's corner is √2 ≈ 1.414 times as far out as the middle of its side, so
                // the outer distance must exceed 1.4 times the inner.
                Assert.True(float.Parse(s.Groups[2].Value) > float.Parse(s.Groups[1].Value) * 1.4f);
                // Switching back to Circle gives a radius equal to the square's corner distance,
                // so the ring follows each shape change while the panel is open.
                Assert.Equal(s.Groups[2].Value, b.Groups[1].Value);
                Assert.EndsWith("[screen] (no panel open)\n[screen] cursor locked", back);
                Assert.Contains("[screen] == SCARECROW ==", off);
                Assert.DoesNotContain("[ring]", off);
            }
            finally
            {
                // Turns the ring back on for other tests even when an assert fails.
                _world.Run("close", "config Show Radius Ring = true");
            }
        }

        [Fact]
        public void AnOpenPanelTakesTheInputUntilTheInventoryOpens()
        {
            try
            {
                // With the Cultivator held, G and the scroll wheel have build-mode uses: grid
                // placement and rotating the piece.
                _world.Run("equip Cultivator");
                int rotation = Player.m_localPlayer.m_placeRotation;
                string open = Open("key G", "scroll 1", "screen");
                // The scroll reached only the open panel, so the placement rotation did not
                // change.
                Assert.Equal(rotation, Player.m_localPlayer.m_placeRotation);
                // Opening the inventory with Tab closes the panel.
                string tab = _world.Run("key Tab", "screen");
                // With no panel open, the first G turns grid placement on, the scroll rotates by
                // one step and the second G toggles grid placement again.
                string closed = _world.Run("close", "key G", "scroll 1", "key G");

                Assert.DoesNotContain("Grid placement", open);
                Assert.Contains("[screen] == SCARECROW ==", open);
                Assert.EndsWith("[screen] cursor free", open);
                Assert.Contains("[screen] (no panel open)", tab);
                Assert.Contains("[hud] Grid placement: ON", closed);
                Assert.Equal(rotation + 1, Player.m_localPlayer.m_placeRotation);
            }
            finally
            {
                // scroll -1 undoes the one rotation step this test made.
                _world.Run("close", "scroll -1", "equip none");
            }
        }
    }
}
