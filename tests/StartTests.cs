/*
 * Checks the plugin's start and its config file by running the host as its own process with a
 * fresh config folder, outside the shared "world" collection. One test reads the load lines, the
 * section numbering and a key's written defaults, and that quitting leaves no patched methods. The
 * other writes an older config by hand and checks that only an unchanged old default list is
 * upgraded, and only on the first start.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace LetItGrow.Tests
{
    // The plugin's start and its config file, each through a real start of the host.
    public class StartTests
    {
        /// <summary>
        /// The file the plugin writes in the folder HostProcess is given.
        /// </summary>
        private const string ConfigName = "weldevex.letitgrow.cfg";

        /// <summary>
        /// The exact list an older version wrote as its default. The upgrade applies only to a
        /// saved value equal to this.
        /// </summary>
        private const string OldDefaultList = "RaspberryBush, BlueberryBush, CloudberryBush, Pickable_Mushroom, Pickable_Mushroom_yellow, "
            + "Pickable_Mushroom_blue, Pickable_SmokePuff, Pickable_Thistle, Pickable_Dandelion, Pickable_Fiddlehead";

        [Fact]
        public void StartWritesTheConfigPatchesAndQuitUnpatches()
        {
            string dir = HostProcess.NewConfigDir();

            string output = HostProcess.Run(dir, "wait 2\nquit\n");

            Assert.Contains("[Info   :LetItGrow] LetItGrow v0.4.1 loaded - ", output);
            Assert.Contains("added 'Scarecrow' to the hammer's build table", output);
            // Zero patched methods left at quit shows the plugin undid every patch it made.
            Assert.Contains("[host] quit; methods still patched by the plugin: 0", output);
            string config = File.ReadAllText(Path.Combine(dir, ConfigName));
            // Section headers look like "[1 - Name]", and the captured numbers are sorted before
            // the check.
            var sections = Regex.Matches(config, @"^\[(\d+) - [^\]]+\]$", RegexOptions.Multiline)
                .Select(m => int.Parse(m.Groups[1].Value)).OrderBy(n => n);
            // Exactly 1 to 14, each once: no gap and no repeat.
            Assert.Equal(Enumerable.Range(1, 14), sections);
            Assert.Contains("## Multiplies how fast planted crops", config);
            // The \r is removed so the block matches with either line ending.
            Assert.Contains("# Default value: 18\n# Acceptable value range: From 0.1 to 100\nGrowth Speed Multiplier = 18", config.Replace("\r", ""));
        }

        [Fact]
        public void AnOldDefaultListIsUpgradedOnceAndAChangedListStays()
        {
            string oldDir = HostProcess.NewConfigDir();
            WriteOldConfig(oldDir, OldDefaultList);
            string changedDir = HostProcess.NewConfigDir();
            WriteOldConfig(changedDir, "RaspberryBush, Pickable_Thistle");

            string upgraded = HostProcess.Run(oldDir, "quit\n");
            // A second start on the upgraded file must not upgrade again.
            string again = HostProcess.Run(oldDir, "quit\n");
            // A list the user edited is kept as written and never called the old default.
            string changed = HostProcess.Run(changedDir, "quit\n");

            Assert.Contains("the saved Nature Pickable List was the old default - upgraded", upgraded);
            Assert.Contains("Nature Pickable List = RaspberryBush, BlueberryBush, CloudberryBush, LingonberryBush,", File.ReadAllText(Path.Combine(oldDir, ConfigName)));
            Assert.DoesNotContain("was the old default", again);
            Assert.DoesNotContain("was the old default", changed);
            Assert.Contains("Nature Pickable List = RaspberryBush, Pickable_Thistle\n", File.ReadAllText(Path.Combine(changedDir, ConfigName)).Replace("\r", ""));
        }

        // A config from before 0.4.0: no "Regrow In Place List" key yet.
        private static void WriteOldConfig(string dir, string list)
        {
            // Writes just the one section, so every other key is left for the plugin to add with
            // its default.
            File.WriteAllText(Path.Combine(dir, ConfigName),
                "[13 - Nature Pickables]\n\nPlant Nature Pickables = true\n\nNature Pickable List = " + list + "\n");
        }
    }
}
