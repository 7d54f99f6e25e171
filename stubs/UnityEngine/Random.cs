// Stand-in for UnityEngine.Random (Unity engine): seeded pseudo-random numbers (System.Random).
namespace UnityEngine
{
    public static partial class Random
    {
        private static readonly System.Random s_rng = new System.Random(12345);

        /// <summary>Float in [min, max] (inclusive, as Unity).</summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)s_rng.NextDouble() * (maxInclusive - minInclusive);
        /// <summary>Int in [min, max) (max exclusive, as Unity); returns min when max &lt;= min.</summary>
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : s_rng.Next(minInclusive, maxExclusive);
        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    var v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }
    }
}
