using System.Collections.Generic;
using UnityEngine;

namespace LetItGrow.Farming
{
    /// <summary>
    /// Tells the away-tending keeper whether a force-loaded site has finished loading, and how big
    /// a site is before it is loaded at all.
    /// </summary>
    public static class SiteSettle
    {
        /// <summary>One look at a site while it loads.</summary>
        public readonly struct Result
        {
            /// <summary>Every zone of the ring has its ground and the Scarecrow itself is instantiated.</summary>
            public readonly bool Ready;

            /// <summary>How many of the ring's objects are instantiated right now. The keeper waits
            /// until this stops changing between polls.</summary>
            public readonly int Total;

            public Result(bool ready, int total)
            {
                Ready = ready;
                Total = total;
            }
        }

        /// <summary>Shared by both methods; they run on the main thread and never overlap.</summary>
        private static readonly List<ZDO> Scratch = new List<ZDO>();

        /// <summary>
        /// Looks at the site around <paramref name="pos"/> once. Not ready while a ring zone has no
        /// heightmap yet (its ground is built a frame after its objects) or while the Scarecrow
        /// <paramref name="scarecrowId"/> has no instance; Total counts the ring's ZDOs that have
        /// an instance.
        /// </summary>
        public static Result Take(Vector3 pos, int ring, ZDOID scarecrowId)
        {
            if (ZoneSystem.instance == null || ZDOMan.instance == null || ZNetScene.instance == null)
            {
                return default(Result);
            }
            Vector2i centre = ZoneSystem.GetZone(pos);
            bool groundReady = true;
            for (int dz = -ring; dz <= ring && groundReady; dz++)
            {
                for (int dx = -ring; dx <= ring; dx++)
                {
                    if (!ZoneSystem.instance.IsZoneLoaded(new Vector2i(centre.x + dx, centre.y + dz)))
                    {
                        groundReady = false;
                        break;
                    }
                }
            }

            ZDO scarecrow = scarecrowId.IsNone() ? null : ZDOMan.instance.GetZDO(scarecrowId);
            bool scarecrowUp = scarecrow != null && ZNetScene.instance.FindInstance(scarecrow) != null;

            Scratch.Clear();
            ZoneCompat.FindSector(centre, ring, 0, Scratch);
            int total = 0;
            foreach (ZDO zdo in Scratch)
            {
                if (zdo != null && ZNetScene.instance.FindInstance(zdo) != null)
                {
                    total++;
                }
            }
            Scratch.Clear();
            return new Result(groundReady && scarecrowUp, total);
        }

        /// <summary>
        /// Counts every ZDO in the ring around <paramref name="pos"/> from the server's own table.
        /// Nothing is instantiated to find out, so this is safe on a site that is not loaded.
        /// </summary>
        public static int CountRingObjects(Vector3 pos, int ring)
        {
            Scratch.Clear();
            ZoneCompat.FindSector(ZoneSystem.GetZone(pos), ring, 0, Scratch);
            int count = Scratch.Count;
            Scratch.Clear();
            return count;
        }
    }
}
