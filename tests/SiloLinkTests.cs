/*
 * Checks links between Scarecrows and Farm Silos in the shared world around (400–440, 0 to -50),
 * from the Scarecrow's Link Silos list, from the silo's Left Alt + E panel, and through
 * LIG_SiloLink requests sent as remote peers. Build turns pieces and spots into Hammer command
 * lines. Find picks a piece's ZDO by position, and LinkFrom sends the same request a peer's client
 * would send. The server's replies to peers are caught through ZRoutedRpc.SentToRemote and
 * compared in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace LetItGrow.Tests
{
    // Scarecrow-to-Silo links from both panels, and the server's refusals in RPC_Link.
    [Collection("world")]
    public class SiloLinkTests
    {
        private readonly WorldFixture _world;

        public SiloLinkTests(WorldFixture world) => _world = world;

        // Lines that build a piece with the Hammer where the player (standing near) looks.
        private static IEnumerable<string> Build(string piece, params (float x, float z)[] spots) =>
            new[] { "give Wood 100", "give BronzeNails 50", "give LeatherScraps 50", "equip Hammer", "select " + piece }
                .Concat(spots.SelectMany(s => new[] { $"look {s.x} {s.z}", "place", "wait 0.5" }))
                .Append("equip none");

        [Fact]
        public void LinkSilosListsStockReservesTheSiloAndListsAGoneOne()
        {
            // Two Scarecrows at (400, 3) and (403, 3). The silo at (402, -1) gets 5 wood and the
            // one at (398, -1) stays empty. From the first Scarecrow both are √(4 + 16) ≈ 4.5 m
            // away, which the list shows as "4m".
            _world.Run(new[] { "at 400 0" }.Concat(Build("LetItGrow_Scarecrow", (400, 3), (403, 3)))
                .Concat(Build("LetItGrow_FarmSilo", (402, -1), (398, -1)))
                .Concat(new[] { "look 402 -1", "use", "put Wood 5", "close" }).ToArray());

            string listed = _world.Run("look 400 3", "use", "click Link Silos", "screen");
            // The first Link takes the first row and switches the Scarecrow to linked-only. The
            // second link reports the count of 2.
            string linked = _world.Run("click Link", "click Silo 4m SW > Link", "click Close", "click Close");
            // Both silos are within the second Scarecrow's 10 m (4.1 m and 6.4 m), but both are
            // now linked to the first one, so it has none.
            string other = _world.Run("look 403 3", "use", "screen", "click Close");
            string hover = _world.Run("look 402 -1", "hover");
            // The SW silo is removed with the Hammer, yet the link stays listed as missing until
            // it is unlinked.
            string gone = _world.Run("equip Hammer", "look 398 -1", "remove", "wait 0.5", "equip none",
                "look 400 3", "use", "click Link Silos", "screen", "click Silo 4m SW > Unlink", "click Close", "click Close");

            Assert.Contains("Silo 4m SE  ·  5 items", listed);
            Assert.Contains("Silo 4m SW  ·  empty", listed);
            Assert.Contains("[hud] Silo linked. This Scarecrow now uses only its linked Silos", linked);
            Assert.Contains("[hud] Silo linked (2 linked).", linked);
            Assert.Contains("Farm Silos: none (every Farm Silo within 10m is linked to another Scarecrow)", other);
            Assert.Contains("Reserved for 1 linked Scarecrow |", hover);
            Assert.Contains("Silo 4m SW  ·  missing or out of range", gone);
            Assert.Contains("[hud] Silo unlinked.", gone);
        }

        [Fact]
        public void AltEOnASiloListsNearbyScarecrowsToLinkAndUnlink()
        {
            // Scarecrows at (400, -47) and (403, -47), with one silo at (402, -51), about 4.5 m
            // and 4.1 m from it.
            _world.Run(new[] { "at 400 -50" }.Concat(Build("LetItGrow_Scarecrow", (400, -47), (403, -47)))
                .Concat(Build("LetItGrow_FarmSilo", (402, -51))).ToArray());

            string panel = _world.Run("look 402 -51", "use alt", "click Scarecrow 4m N > Link", "click Scarecrow 4m NW > Link", "screen");
            // One Scarecrow is unlinked by name. Unlink all then removes the one that is left,
            // which is why the message counts 1, and the silo becomes shared again.
            string unlink = _world.Run("click Scarecrow 4m N > Unlink", "click Unlink all", "screen", "click Close");

            Assert.Contains("[hud] Silo linked.", panel);
            Assert.Contains("Reserved: only the 2 linked Scarecrows use this Silo.", panel);
            Assert.Contains("Scarecrow 4m N  ·  no crop  ·  linked", panel);
            Assert.Contains("[hud] Silo unlinked.", unlink);
            Assert.Contains("[hud] Silo unlinked from 1 Scarecrow(s) - it is shared again.", unlink);
            Assert.Contains("Shared: any nearby Scarecrow without links uses this Silo.", unlink);
        }

        [Fact]
        public void TheServerRefusesLinksBeyondRangeAboveSixteenNotYoursAndToGoneSilos()
        {
            // Seventeen silos at steps of 0.37 rad on a 5 m circle around (440, -20). That is one
            // more than the 16-link cap, and every silo is well inside the Scarecrow's 10 m range.
            // Spot 0 is (445, -20).
            var spots = Enumerable.Range(0, 17).Select(i => (x: 440 + 5 * Mathf.Cos(i * 0.37f), z: -20 + 5 * Mathf.Sin(i * 0.37f)));
            // linkann is an admin and linkbob is not. The lone silo at (440, -40) is 23 m from the
            // Scarecrow at (440, -17).
            _world.Run(new[] { "at 440 -20", "peer join linkann 440 -20 admin", "peer join linkbob 440 -20" }
                .Concat(Build("LetItGrow_Scarecrow", (440, -17)))
                .Concat(spots.Select(s => $"console spawn LetItGrow_FarmSilo {s.x} {s.z}"))
                .Append("console spawn LetItGrow_FarmSilo 440 -40").ToArray());
            var replies = new List<string>();
            Action<string> heard = replies.Add;
            ZRoutedRpc.SentToRemote += heard;
            try
            {
                // Seventeen Link clicks: sixteen links go through, then the cap is hit. Unlink all
                // clears them again.
                string capped = _world.Run(new[] { "look 440 -17", "use", "click Link Silos" }
                    .Concat(Enumerable.Repeat("click Link", 17)).Concat(new[] { "click Unlink all", "click Close", "click Close" }).ToArray());
                // The ZDO is found before the silo is removed, so the later request still carries
                // its id and position.
                ZDO far = Find("LetItGrow_FarmSilo", 440, -40);
                // linkann is an admin, so this refusal can only be about distance: 23 m against 10
                // m.
                LinkFrom("linkann", far);
                // linkbob is not an admin, so the ownership rule refuses the silo at spot 0.
                LinkFrom("linkbob", Find("LetItGrow_FarmSilo", 445, -20));
                // The player walks to within reach of the far silo and removes it.
                _world.Run("at 440 -37", "equip Hammer", "look 440 -40", "remove", "wait 0.5", "equip none");
                // The same request as before is now refused because the silo is gone.
                LinkFrom("linkann", far);

                Assert.Contains("[hud] Silo linked (16 linked).", capped);
                Assert.Contains("[hud] A Scarecrow can link at most 16 Silos.", capped);
                // Equal compares the whole filtered sequence, so each of the three requests must
                // get exactly one reply, in the order sent.
                Assert.Equal(new[]
                {
                    "linkann <- LIG_ScarecrowReply (false, \"That Silo is 23m away - beyond this Scarecrow's 10m Silo Range. Raise the range first.\")",
                    "linkbob <- LIG_ScarecrowReply (false, \"Linking needs both the Scarecrow and the Silo to be yours (or an admin).\")",
                    "linkann <- LIG_ScarecrowReply (false, \"That Silo no longer exists.\")",
                }, replies.Where(r => r.Contains("LIG_ScarecrowReply")));
            }
            finally
            {
                // Unsubscribed before the peers leave, even when an assert fails.
                ZRoutedRpc.SentToRemote -= heard;
                _world.Run("peer leave linkann", "peer leave linkbob");
            }
        }

        /// <summary>
        /// Matches the prefab by its stable hash, then takes the nearest instance of it. First
        /// throws if none exists.
        /// </summary>
        private static ZDO Find(string prefab, float x, float z) => ZDOMan.instance.GetAllZDOs()
            .Where(d => d.GetPrefab() == prefab.GetStableHashCode())
            .OrderBy(d => Vector3.Distance(d.GetPosition(), new Vector3(x, 0f, z))).First();

        // The peer's client asks the server to link the Scarecrow at (440, -17) to that Silo.
        private static void LinkFrom(string peer, ZDO silo)
        {
            // The field order must match what the server reads for LIG_SiloLink.
            var request = new ZPackage();
            request.Write(Find("LetItGrow_Scarecrow", 440, -17).m_uid);
            request.Write(silo.m_uid);
            request.Write(silo.GetPosition());
            request.Write(true);
            request.Write(false);
            WorldFixture.SendAs(peer, "LIG_SiloLink", request);
        }
    }
}
