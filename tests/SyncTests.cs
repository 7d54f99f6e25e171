using System.Linq;
using ServerSync;
using Xunit;

namespace LetItGrow.Tests
{
    // The server sends its synchronized settings to a joining peer; a client takes them.
    [Collection("world")]
    public class SyncTests
    {
        private readonly WorldFixture _world;

        public SyncTests(WorldFixture world) => _world = world;

        [Fact]
        public void AClientTakesTheServersSynchronizedSettingsAndKeepsItsLocalOnes()
        {
            ConfigSync sync = ConfigSync.ConfigSyncs.Single(s => s.Name == "weldevex.letitgrow");
            byte[] sent;
            try
            {
                // As the server: changed values go to the peer that joins.
                string joined = _world.Run("config Growth Speed Multiplier = 5", "config Grid Mode Toggle Key = H",
                    "config Scarecrow Panel X = 300", "peer join grower 200 185");
                Assert.Contains("[host] Grid Mode Toggle Key = H", joined);
                Assert.Contains("[net] grower <- weldevex.letitgrow ConfigSync", joined);
                sent = sync.LastSentTo[ZNet.instance.GetPeerByPlayerName("grower").m_uid];
            }
            finally
            {
                _world.Run("peer leave grower", "config Growth Speed Multiplier = 18", "config Grid Mode Toggle Key = G", "config Scarecrow Panel X = -1");
            }

            try
            {
                // As that client (not an admin): it takes the server's package.
                Assert.True(sync.ApplyReceived(new ZPackage(sent)));
                Assert.Equal(5f, ConfigManager.GrowthSpeedMultiplier.Value);
                // The grid key was H when the package left; the client keeps its own G.
                Assert.Equal(UnityEngine.KeyCode.G, ConfigManager.GridModeToggleKey.Value);
                Assert.Equal(-1f, ConfigManager.ScarecrowWindowX.Value);
                // Lock Configuration is on: its own change goes back to the server's value.
                Assert.Contains("[host] Growth Speed Multiplier = 5", _world.Run("config Growth Speed Multiplier = 3"));
            }
            finally
            {
                sync.ResetToLocal();
                _world.Run("config Growth Speed Multiplier = 18");
            }
            // A server without the mod sends no version at all; the patch accepts it anyway.
            Assert.True(sync.VersionCheck.IsVersionOk());
        }
    }
}
