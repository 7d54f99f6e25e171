using System;
using System.Collections.Generic;
using UnityEngine;

namespace LetItGrow.Farming
{
    /// <summary>
    /// A field's footprint: a shape, a centre, a size, and how much it is turned.
    /// A struct, because it is read very often.
    /// </summary>
    public readonly struct FarmArea
    {
        public const float MinRadius = 1f;
        public const float MinHalfExtent = 0.5f;

        public readonly FarmShape Shape;
        public readonly Vector3 Centre;

        /// <summary>Half the extent along the rotated X axis (the width, at yaw 0) - or the radius of a circle, or half the side of a square.</summary>
        public readonly float HalfX;

        /// <summary>Half the extent along the rotated Z axis (the depth, at yaw 0).</summary>
        public readonly float HalfZ;

        public readonly float Yaw;

        public FarmArea(FarmShape shape, Vector3 centre, float halfX, float halfZ, float yaw)
        {
            Shape = shape;
            Centre = centre;
            // Negative sizes become 0 here. Only Clamp enforces the minimum sizes.
            HalfX = Mathf.Max(0f, halfX);
            // A circle or square ignores halfZ; HalfZ mirrors HalfX so both axes read the same.
            HalfZ = shape == FarmShape.Rectangle ? Mathf.Max(0f, halfZ) : HalfX;
            // Rotation changes nothing for a circle, so it is stored as 0.
            Yaw = shape == FarmShape.Circle ? 0f : yaw;
        }

        /// <summary>
        /// Clamp a footprint so that no part of it is beyond the reach.
        ///
        /// A circle and a square shrink to fit; a rectangle is first held inside along each axis,
        /// then - only if its corner still pokes out of the radius - every half-extent is scaled down
        /// by the SAME factor, which keeps a long, thin field's proportions instead of cutting one
        /// axis alone.
        ///
        /// The yaw is wrapped to the shape's half-open symmetry range: [0, 90) for a square,
        /// [0, 180) for a rectangle, and 0 for a circle.
        /// </summary>
        public static void Clamp(ref FarmShape shape, ref float halfX, ref float halfZ, ref float yaw, float maxReach)
        {
            // Any shape value other than Square or Rectangle is treated as a circle.
            if (shape != FarmShape.Square && shape != FarmShape.Rectangle) shape = FarmShape.Circle;

            // Flooring the reach keeps every clamp below with its minimum no larger than its
            // maximum.
            maxReach = Mathf.Max(MinRadius, maxReach);

            if (float.IsNaN(halfX) || float.IsInfinity(halfX)) halfX = MinRadius;
            // halfX is sanitised first, so a bad halfZ copies an already valid halfX.
            if (float.IsNaN(halfZ) || float.IsInfinity(halfZ)) halfZ = halfX;
            if (float.IsNaN(yaw) || float.IsInfinity(yaw)) yaw = 0f;

            switch (shape)
            {
                case FarmShape.Circle:
                    halfX = Mathf.Clamp(halfX, MinRadius, maxReach);
                    halfZ = halfX;
                    yaw = 0f;
                    break;

                case FarmShape.Square:
                    // A square's corner lies at halfX·√2, so the half side is capped at reach/√2.
                    // A reach of 10 gives about 7.07.
                    halfX = Mathf.Clamp(halfX, MinHalfExtent, maxReach / Mathf.Sqrt(2f));
                    halfZ = halfX;
                    // Repeat wraps negatives as well: -30 becomes 60.
                    yaw = Mathf.Repeat(yaw, 90f);
                    break;

                default:
                    halfX = Mathf.Clamp(halfX, MinHalfExtent, maxReach);
                    halfZ = Mathf.Clamp(halfZ, MinHalfExtent, maxReach);

                    var diagonal = Mathf.Sqrt(halfX * halfX + halfZ * halfZ);

                    // Scale the WHOLE footprint so the far corner comes inside the reach, rather than
                    // clamping the longest axis alone. Both axes are floored at MinHalfExtent so the
                    // result is never degenerate.
                    if (diagonal > maxReach)
                    {
                        // With half-extents 8 and 6 at reach 5, the diagonal is 10 and the scale
                        // 0.5, giving 4 and 3 with the corner exactly at 5.
                        var scale = maxReach / diagonal;
                        halfX = Mathf.Max(MinHalfExtent, halfX * scale);
                        halfZ = Mathf.Max(MinHalfExtent, halfZ * scale);

                        // The floor or float rounding can leave the corner just outside - trim X
                        // to what the reach leaves beside Z.
                        halfX = Mathf.Max(MinHalfExtent, Mathf.Min(halfX, Mathf.Sqrt(Mathf.Max(0f, maxReach * maxReach - halfZ * halfZ))));
                    }

                    // A rectangle turned 180° covers the same ground, so only [0, 180) is kept.
                    yaw = Mathf.Repeat(yaw, 180f);
                    break;
            }
        }

        /// <summary>
        /// The extent of an axis that exactly fills the reach alongside the other one - the most a
        /// single slider may offer. Never negative, so a degenerate reach gives 0 rather than NaN.
        /// </summary>
        public static float MaxHalfFor(float otherHalf, float maxReach)
        {
            // At reach 10 with the other half-extent 6, this gives 8; any other half-extent at or
            // beyond the reach gives 0.
            return Mathf.Sqrt(Mathf.Max(0f, maxReach * maxReach - otherHalf * otherHalf));
        }

        public Quaternion Rotation => Quaternion.Euler(0f, Yaw, 0f);

        /// <summary>
        /// For a square or rectangle this is the corner distance: half-extents 3 and 4 give 5.
        /// </summary>
        public float OuterRadius => Shape == FarmShape.Circle ? HalfX : Mathf.Sqrt(HalfX * HalfX + HalfZ * HalfZ);

        public bool Contains(Vector3 point, float margin = 0f)
        {
            var xz = point - Centre;
            // The test works in the horizontal plane only; height never matters.
            xz.y = 0f;

            if (Shape == FarmShape.Circle)
            {
                var radius = HalfX + margin;
                return xz.sqrMagnitude <= radius * radius;
            }

            // Turning by -Yaw undoes Rotation, bringing the point into the unturned local frame.
            return ContainsLocal(Quaternion.Euler(0f, -Yaw, 0f) * xz, margin);
        }

        /// <summary>
        /// Expects an offset from the centre that is already unturned; y is ignored.
        /// </summary>
        public bool ContainsLocal(Vector3 local, float margin = 0f)
        {
            if (Shape == FarmShape.Circle)
            {
                var radius = HalfX + margin;
                return local.x * local.x + local.z * local.z <= radius * radius;
            }

            // The small tolerance keeps points that rotation rounding leaves exactly on an edge
            // inside. A negative margin shrinks the box.
            return Mathf.Abs(local.x) <= HalfX + margin + 0.0001f && Mathf.Abs(local.z) <= HalfZ + margin + 0.0001f;
        }

        /// <summary>Trace the footprint's ring into <paramref name="into"/>, with points spread evenly along it.</summary>
        public void Outline(List<Vector3> into, int segments)
        {
            // The caller's list is reused and overwritten.
            into.Clear();
            segments = Mathf.Max(8, segments);

            if (Shape == FarmShape.Circle)
            {
                for (int i = 0; i < segments; i++)
                {
                    // The first point lies on the +X side. The ring is not closed: the start point
                    // is not repeated at the end.
                    var angle = 2f * Mathf.PI / segments * i;
                    into.Add(Centre + new Vector3(Mathf.Cos(angle) * HalfX, 0f, Mathf.Sin(angle) * HalfX));
                }

                return;
            }

            var rotation = Rotation;
            var corners = new[]
            {
                new Vector3(-HalfX, 0f, HalfZ), new Vector3(HalfX, 0f, HalfZ),
                new Vector3(HalfX, 0f, -HalfZ), new Vector3(-HalfX, 0f, -HalfZ)
            };

            // Each side gets points in proportion to its length, so short and long sides share
            // the same spacing.
            var total = 4f * (HalfX + HalfZ);

            for (int edge = 0; edge < 4; edge++)
            {
                var from = corners[edge];
                var to = corners[(edge + 1) % 4];
                var length = Vector3.Distance(from, to);
                var count = Mathf.Max(1, Mathf.RoundToInt(segments * length / Mathf.Max(0.01f, total)));

                for (int i = 0; i < count; i++)
                {
                    // Since i/count stays below 1, each side omits its end corner, which becomes
                    // the start of the next side.
                    into.Add(Centre + rotation * Vector3.Lerp(from, to, (float)i / count));
                }
            }
        }

        /// <summary>"12m circle" / "8 x 14m rectangle, turned 30°" - a short description of the footprint.</summary>
        public string Describe()
        {
            // A yaw below 0.05° reads as unturned. A circle never shows a turn, and its figure is
            // HalfX itself rather than doubled.
            var turned = Yaw > 0.05f ? $", turned {Yaw:0}°" : "";

            switch (Shape)
            {
                case FarmShape.Square:
                    return $"{HalfX * 2f:0.#}m square{turned}";

                case FarmShape.Rectangle:
                    return $"{HalfX * 2f:0.#} x {HalfZ * 2f:0.#}m rectangle{turned}";

                default:
                    return $"{HalfX:0.#}m circle";
            }
        }

        /// <summary>The shape's name in lower case.</summary>
        public string ShapeName => Shape == FarmShape.Square ? "square" : Shape == FarmShape.Rectangle ? "rectangle" : "circle";
    }
}
