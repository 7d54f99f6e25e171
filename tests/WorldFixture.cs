// Test helper: one in-process host per test run (the plugin is loaded once, as the mod expects).
// Tests share it through the "world" collection, each in its own place in the world, and drive it
// with the host's own commands.
using System.Collections.Generic;
using Example;
using Xunit;

namespace LetItGrow.Tests
{
    public sealed class WorldFixture : System.IDisposable
    {
        private readonly List<string> _output = new List<string>();

        public Host Host { get; }
        public string ConfigDir { get; } = HostProcess.NewConfigDir();

        public WorldFixture()
        {
            Host = new Host(_output.Add);
            Host.Start(new[] { "--config", ConfigDir });
        }

        /// <summary>Runs the command lines and returns what they printed, one string.</summary>
        public string Run(params string[] lines)
        {
            _output.Clear();
            foreach (string line in lines)
            {
                Host.Execute(line);
            }
            return string.Join("\n", _output);
        }

        /// <summary>Delivers a routed call with one package to the server, as the peer's client sends it.</summary>
        public static void SendAs(string peer, string method, ZPackage request)
        {
            var args = new ZPackage();
            ZRpc.Serialize(new object[] { request }, args);
            ZRoutedRpc.instance.HandleLocal(ZNet.instance.GetPeerByPlayerName(peer).m_uid, ZDOID.None, method.GetStableHashCode(), args.GetArray());
        }

        public void Dispose() => Host.Execute("quit");
    }

    [CollectionDefinition("world")]
    public class WorldCollection : ICollectionFixture<WorldFixture>
    {
    }
}
