using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace LetItGrow.Tests
{
    // Grid planting with the Cultivator and its seed source, around (-400, 0).
    // Grid mode, its size and the seed source are static in the mod: each test starts from a 1x1
    // grid and turns grid mode (and the chest source) off again at the end.
    [Collection("world")]
    public class GridTests
    {
        private readonly WorldFixture _world;

        public GridTests(WorldFixture world) => _world = world;

        // Grid mode on, then the decrease keys down to a 1x1 grid whatever an earlier test left.
        private static readonly string[] GridOn = new[] { "key G" }
            .Concat(Enumerable.Repeat("key LeftBracket", 10)).Concat(Enumerable.Repeat("key Minus", 10)).ToArray();

        private int Seeds() => int.Parse("0" + Regex.Match(_world.Run("inventory"), @"CarrotSeeds x(\d+)").Groups[1].Value);

        [Fact]
        public void GridPreviewsEachCellAndPlantsTheLegalOnesCapped()
        {
            _world.Run("at -400 0", "wait 1", "cultivate -400 3 2", "give CarrotSeeds 20", "equip Cultivator",
                "select sapling_carrot", "look -400 3", "wait 0.5", "place", "wait 0.5", "look -401 3");
            int before = Seeds();
            // A wild pickable planted earlier leaves a random build rotation; the grid turns with it.
            Player.m_localPlayer.m_placeRotation = 0;
            try
            {
                string grid = _world.Run(GridOn.Concat(new[] { "key RightBracket", "key RightBracket", "key Equals", "key Equals",
                    "key Period", "key Comma", "ghosts 6", "config Max Cells Per Confirm = 8", "key KeypadEnter", "wait 0.5", "objects 6" }).ToArray());

                Assert.Contains("[hud] Grid placement: ON", grid);
                Assert.Contains("[hud] Grid: 3x1 @ 1.0m", grid);
                Assert.Contains("[hud] Grid: 3x3 @ 1.0m", grid);
                Assert.Contains("[hud] Grid: 3x3 @ 1.3m", grid);
                // Eight ghosts around the centre: red on the crop planted by hand and off the
                // cultivated ground, green elsewhere.
                Assert.Equal(6, Regex.Matches(grid, @"\[ghost\] LetItGrow_GridPreviewCell \(.*\) green").Count);
                Assert.Contains("[ghost] LetItGrow_GridPreviewCell (-400.0, 3.0) red", grid);
                Assert.Contains("[ghost] LetItGrow_GridPreviewCell (-402.0, 4.0) red", grid);
                Assert.Contains("[hud] Planted 6/9 - 2 blocked - 1 skipped (grid cap)", grid);
                Assert.Contains("[object] sapling_carrot (-401.0, 3.0) Healthy", grid);
                Assert.DoesNotContain("(-400.0, 4.0)", grid.Substring(grid.IndexOf("[hud] Planted")));
                Assert.Equal(before - 6, Seeds());
            }
            finally
            {
                _world.Run("config Max Cells Per Confirm = 64", "key G");
            }
        }

        [Fact]
        public void TheGridDrawsSeedsFromTheChosenChest()
        {
            _world.Run("at -400 8", "wait 1", "cultivate -400 11 3", "give Wood 10", "give CarrotSeeds 3", "equip Hammer",
                "select piece_chest_wood", "look -403 6", "place", "wait 0.5", "use", "put CarrotSeeds 3", "close",
                "give CarrotSeeds 10", "equip Cultivator", "select sapling_carrot", "look -400 11", "wait 0.5");
            int before = Seeds();
            try
            {
                string picked = _world.Run(GridOn.Concat(new[] { "key Equals", "key Equals", "key Equals", "key P", "screen",
                    "click $piece_chest_wood", "place", "wait 0.5" }).ToArray());

                Assert.Contains("[screen] == Seed source ==\n[screen] Seed source\n[screen] [Player Inventory]\n[screen] [$piece_chest_wood (3.6m)]", picked);
                Assert.Contains("[hud] Seed source: Chest", picked);
                Assert.Contains("[hud] Planted 3/4 - 1 out of seeds", picked);
                Assert.Equal(before, Seeds());
                Assert.Contains("[contents] 5x2: \n", _world.Run("look -403 6", "contents") + "\n");
            }
            finally
            {
                _world.Run("key P", "click Player Inventory", "key G");
            }
        }
    }
}
