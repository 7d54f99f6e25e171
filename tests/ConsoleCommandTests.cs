/*
 * Runs the letitgrow console command in the shared world and sends crop-purge RPCs as simulated
 * peers, asserting on the console, HUD and reply lines. The purge test captures every reply the
 * server routes to remote peers through the SentToRemote event. Purge builds the request package
 * that a peer's client would send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace LetItGrow.Tests
{
    // The letitgrow console command - usage, count and purge of stacked crop pickables.
    [Collection("world")]
    public class ConsoleCommandTests
    {
        private readonly WorldFixture _world;

        public ConsoleCommandTests(WorldFixture world) => _world = world;

        [Fact]
        public void CountAndPurgeRemoveCropsStackedBeyondKeep()
        {
            // Four carrots on one spot and one 5 m away give 5 pickables on 2 spots. With 1 kept
            // per spot, 3 are beyond it, so the purge removes those 3 and 2 remain in the objects
            // listing.
            string output = _world.Run(new[] { "at 400 120", "console letitgrow" }
                .Concat(Enumerable.Repeat("console spawn Pickable_Carrot 402 122", 4))
                .Concat(new[] { "console spawn Pickable_Carrot 405 118", "console letitgrow count 10", "console letitgrow purge 10", "wait 0.1", "objects 10" })
                .ToArray());

            Assert.Contains("[console] LetItGrow: usage: letitgrow pickables  |  letitgrow count <radius> [keep]", output);
            Assert.Contains("[hud] Crop count: 5 crop pickable(s) within 10 m of (400, 120) on 2 spot(s); 3 of them stacked beyond 1 per spot", output);
            Assert.Contains("[hud] Crop purge: removed 3 stacked crop pickable(s) on 1 spot(s)", output);
            Assert.Equal(2, output.Split('\n').Count(l => l.StartsWith("[object] Pickable_Carrot")));
        }

        [Fact]
        public void PurgeRefusesNoWorldNonAdminsShortPackagesAndASecondRun()
        {
            // A dedicated host with no joined world must refuse the count command.
            string dedicated = HostProcess.Run(HostProcess.NewConfigDir(), "console letitgrow count 10\nquit\n", "--dedicated");
            // 502 carrots on one spot, so keeping one leaves 501 to remove.
            _world.Run(new[] { "at 420 140", "peer join purgecid 420 140", "peer join purgedee 420 140 admin" }
                .Concat(Enumerable.Repeat("console spawn Pickable_Carrot 421 141", 502)).ToArray());
            var replies = new List<string>();
            Action<string> heard = replies.Add;
            // Subscribed before any request so every reply is captured. It is removed in finally
            // so later tests don't append to this list.
            ZRoutedRpc.SentToRemote += heard;
            try
            {
                // The order sets the expected replies: the non-admin is refused, the admin's short
                // package fails, and then two whole requests follow back to back. The second of
                // those is turned away as already running. Its reply comes before the first one's
                // success, which arrives only once the purge finishes during the wait.
                Purge("purgecid", true);
                Purge("purgedee");
                Purge("purgedee", true);
                Purge("purgedee", true);
                _world.Run("wait 0.1");

                Assert.Contains("[console] LetItGrow: join a world and stand at the farm first.", dedicated);
                Assert.Equal(new[]
                {
                    "purgecid <- LIG_ScarecrowReply (false, \"letitgrow purge: admins only.\")",
                    "purgedee <- LIG_ScarecrowReply (false, \"Server error running the crop purge.\")",
                    "purgedee <- LIG_ScarecrowReply (false, \"A crop purge is already running - wait for it to finish.\")",
                    "purgedee <- LIG_ScarecrowReply (true, \"Crop purge: removed 501 stacked crop pickable(s) on 1 spot(s) within 5 m of (420, 140), kept 1 per spot (Pickable_Carrot x501).\")",
                }, replies.Where(r => r.Contains("LIG_ScarecrowReply")));
            }
            finally
            {
                ZRoutedRpc.SentToRemote -= heard;
                _world.Run("peer leave purgecid", "peer leave purgedee");
            }
        }

        // The peer's client sends a purge request for 5 m around (420, 140); a short one stops after the position.
        private static void Purge(string peer, bool whole = false)
        {
            // The position comes first, then the radius of 5, the keep of 1 and a bool; with whole
            // false, only the position is written.
            var request = new ZPackage();
            request.Write(new Vector3(420f, 0f, 140f));
            if (whole)
            {
                request.Write(5f);
                request.Write(1);
                request.Write(false);
            }
            WorldFixture.SendAs(peer, "LIG_CropPurge", request);
        }
    }
}
