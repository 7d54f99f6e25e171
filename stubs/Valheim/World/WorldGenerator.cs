// Stand-in for Valheim's WorldGenerator (game assembly): the generated ground and biome layout.
// Ground is flat at y = 0. Biomes by area (x east, z north; checked in this order):
//   z >  3000                 DeepNorth
//   z >  1000                 Mountain
//   z < -1000                 AshLands
//   1000 < x <= 2000          Plains      (east of the meadows)
//   x > 2000                  BlackForest (further east)
//   x < -1000                 Mistlands   (west of the meadows)
//   |x| <= 1000, |z| <= 1000  Meadows     (the square around the origin)
public partial class WorldGenerator
{
    private static WorldGenerator s_instance;
    public static WorldGenerator instance => s_instance ??= new WorldGenerator();

    public float m_groundHeight = 0f;
    public float m_meadowsHalfSize = 1000f;
    public float m_plainsEastEnd = 2000f;
    public float m_deepNorthSouthEdge = 3000f;

    public Heightmap.Biome GetBiome(UnityEngine.Vector3 point)
    {
        float wx = point.x, wy = point.z;
        if (wy > m_deepNorthSouthEdge) return Heightmap.Biome.DeepNorth;
        if (wy > m_meadowsHalfSize) return Heightmap.Biome.Mountain;
        if (wy < -m_meadowsHalfSize) return Heightmap.Biome.AshLands;
        if (wx > m_plainsEastEnd) return Heightmap.Biome.BlackForest;
        if (wx > m_meadowsHalfSize) return Heightmap.Biome.Plains;
        if (wx < -m_meadowsHalfSize) return Heightmap.Biome.Mistlands;
        return Heightmap.Biome.Meadows;
    }

    public float GetHeight(float wx, float wy) => m_groundHeight;
}
