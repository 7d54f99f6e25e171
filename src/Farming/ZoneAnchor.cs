using UnityEngine;

namespace LetItGrow.Farming
{
    /// <summary>
    /// Keeps one away-tended site's zones loaded on the server. The keeper sets the anchor on a
    /// Scarecrow, pokes the zones every frame while it holds the site, and clears it when the
    /// visit ends. A poked zone stays loaded for a few seconds, so a cleared anchor lets the zones
    /// unload on their own.
    /// </summary>
    public static class ZoneAnchor
    {
        private static bool _anchored;
        private static Vector3 _pos;

        /// <summary>
        /// How many zones out from the Scarecrow's zone are held: the Away Tending Ring setting,
        /// hard-capped to 1..2 (3x3 or 5x5 zones).
        /// </summary>
        public static int Ring => Mathf.Clamp(ConfigManager.AwayTendingRing.Value, 1, 2);

        /// <summary>
        /// Anchors the zones around <paramref name="pos"/> and pokes them at once. Returns false,
        /// anchoring nothing, when this machine cannot hold zones: no zone system, or not the
        /// server.
        /// </summary>
        public static bool Set(Vector3 pos)
        {
            if (ZoneSystem.instance == null || ZNet.instance == null || !ZNet.instance.IsServer())
            {
                _anchored = false;
                return false;
            }
            _pos = pos;
            _anchored = true;
            PokeZones();
            return true;
        }

        /// <summary>
        /// Pokes every zone of the ring around the anchor so the zone system keeps (or starts)
        /// loading them. Does nothing without an anchor.
        /// </summary>
        public static void PokeZones()
        {
            if (!_anchored || ZoneSystem.instance == null)
            {
                return;
            }
            int ring = Ring;
            Vector2i centre = ZoneSystem.GetZone(_pos);
            for (int dz = -ring; dz <= ring; dz++)
            {
                for (int dx = -ring; dx <= ring; dx++)
                {
                    ZoneSystem.instance.PokeLocalZone(new Vector2i(centre.x + dx, centre.y + dz));
                }
            }
        }

        /// <summary>Drops the anchor; the zones unload once their last poke runs out.</summary>
        public static void Clear()
        {
            _anchored = false;
            _pos = Vector3.zero;
        }
    }
}
