using UnityEngine;

namespace LetItGrow.Farming
{
    /// <summary>
    /// Identity of one Scarecrow-to-Silo link: the Silo's position plus its creator, which
    /// tells identical Silos that share a footprint apart.
    /// </summary>
    public readonly struct SiloLink
    {
        /// <summary>
        /// Links compare positions through SiloLinks.Matches, not by exact equality.
        /// </summary>
        public readonly Vector3 Pos;
        /// <summary>
        /// Two Silos at a matching position count as the same link only when their creators are
        /// equal too.
        /// </summary>
        public readonly long Creator;

        public SiloLink(Vector3 pos, long creator)
        {
            Pos = pos;
            Creator = creator;
        }

        /// <summary>True when this link points at the Silo at <paramref name="siloPos"/> made by
        /// <paramref name="siloCreator"/> - same place AND same creator.</summary>
        public bool Is(Vector3 siloPos, long siloCreator) =>
            SiloLinks.Matches(Pos, siloPos) && Creator == siloCreator;
    }
}
