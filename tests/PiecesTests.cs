/*
 * Checks the Farm Silo and Scarecrow build pieces in the shared world around (-200, 200): that
 * each is in the Hammer's table once with an icon, that the cost is enforced, how the Scarecrow
 * model's height follows config, how the silo's grid reacts to Rows and Columns, and what hovering
 * a silo shows before and after a link. Each test places its own pieces at its own spot, and
 * config changes are undone in finally blocks.
 */
using System.Linq;
using Xunit;

namespace LetItGrow.Tests
{
    // The Farm Silo and Scarecrow pieces, the silo's size and its hover, around (-200, 200).
    [Collection("world")]
    public class PiecesTests
    {
        private readonly WorldFixture _world;

        public PiecesTests(WorldFixture world) => _world = world;

        [Fact]
        public void BothPiecesAreInTheHammerOnceAndPlaceOnlyWithTheirCost()
        {
            // The Hammer's build table is read from its item prefab's shared data, the same list
            // the build menu uses.
            var hammer = ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
            foreach (string name in new[] { "LetItGrow_FarmSilo", "LetItGrow_Scarecrow" })
            {
                // Single fails on zero and on duplicates, so registering a piece twice is caught.
                Assert.Single(hammer.m_pieces, p => p.name == name);
                Assert.NotNull(ZNetScene.instance.GetPrefab(name).GetComponent<Piece>().m_icon);
            }

            string silo = _world.Run("at -210 200", "wait 0.5", "equip Hammer", "give Wood 20", "give BronzeNails 5",
                "select LetItGrow_FarmSilo", "look -207 200", "place", "wait 0.5", "objects 4");
            // Whatever leather the player carries goes into the silo, so the scarecrow's cost is missing.
            string refused = _world.Run("use", "put LeatherScraps 9999", "close",
                "select LetItGrow_Scarecrow", "look -210 197", "place", "wait 0.5");
            // Giving exactly 5 leather scraps makes the same placement work, which shows leather
            // is part of the Scarecrow's cost.
            string placed = _world.Run("give LeatherScraps 5", "place", "wait 0.5", "objects 4");

            Assert.Contains("[object] LetItGrow_FarmSilo (-207.0, 200.0)", silo);
            Assert.Contains("[hud] Missing requirement", refused);
            Assert.Contains("[object] LetItGrow_Scarecrow (-210.0, 197.0)", placed);

            try
            {
                // Debug Logging makes the height calculation visible. Changing the offset applies
                // at once to the placed Scarecrow: an auto lift of 1 (the mesh's lowest point at
                // -1), plus a nudge of 0.5, gives 1.5.
                string moved = _world.Run("config Debug Logging = true", "config Scarecrow Visual Y Offset = 0.5");
                Assert.Contains("scarecrow visual Y - mesh.bounds.min.y=-1.0000, auto lift=1.0000, manual nudge=0.5000, final=1.5000", moved);
            }
            finally
            {
                // Debug Logging is turned off again so later output has no extra log lines.
                _world.Run("config Scarecrow Visual Y Offset = -1", "config Debug Logging = false");
            }
        }

        [Fact]
        public void ASiloFollowsRowsAndColumnsButKeepsAnOccupiedLowerRow()
        {
            try
            {
                string open = _world.Run("at -200 215", "wait 0.5", "equip Hammer", "give Wood 310", "give BronzeNails 5",
                    "select LetItGrow_FarmSilo", "look -197 215", "place", "wait 0.5", "use", "contents");
                // The grid starts at 8 columns by 8 rows.
                Assert.Contains("[contents] 8x8: ", open);

                // One column: 300 wood fills six rows, so the sixth row stays when Rows drops to 4.
                string kept = _world.Run("config Farm Silo Columns = 1", "put Wood 300", "config Farm Silo Rows = 4",
                    "config Farm Silo Columns = 8", "contents");
                // Columns going back to 8 widens the grid, but it keeps the 6 rows that still hold
                // wood rather than the 4 that were asked for.
                Assert.Contains("[contents] 8x6: Wood x300", kept);

                // Once the wood is taken out, the new Rows value of 3 takes effect at once.
                string shrunk = _world.Run("take Wood 300", "config Farm Silo Rows = 3", "contents");
                Assert.Contains("[contents] 8x3: ", shrunk);
            }
            finally
            {
                // Back to the default 8x8 so other silos are not affected.
                _world.Run("close", "config Farm Silo Rows = 8", "config Farm Silo Columns = 8");
            }
        }

        [Fact]
        public void SiloHoverSaysSharedThenReservedWithTheLinksHint()
        {
            _world.Run("at -190 185", "wait 0.5", "equip Hammer", "give Wood 20", "give BronzeNails 5", "give LeatherScraps 5",
                "select LetItGrow_FarmSilo", "look -187 185", "place", "wait 0.5",
                "select LetItGrow_Scarecrow", "look -190 182", "place", "wait 0.5");

            // Before any link the silo is shared with every nearby Scarecrow.
            string shared = _world.Run("look -187 185", "hover");
            // Left Alt + E opens the silo's link panel, and Link ties it to the one Scarecrow
            // built 3 m away.
            string reserved = _world.Run("use alt", "click Link", "click Close", "hover");

            // Both hover texts end with this key hint to the link panel.
            string hint = "[Left Alt + E] Scarecrow links";
            Assert.Contains("| Shared with nearby Scarecrows | " + hint, shared);
            Assert.Contains("[hud] Silo linked.", reserved);
            Assert.Contains("| Reserved for 1 linked Scarecrow | " + hint, reserved);
        }
    }
}
