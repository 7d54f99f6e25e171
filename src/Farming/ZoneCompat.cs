using System.Collections.Generic;
using UnityEngine;

namespace LetItGrow.Farming
{
    /// <summary>
    /// One entry point to ZDOMan's sector search, so every caller that lists the ZDOs around a
    /// zone goes through the same call.
    /// </summary>
    public static class ZoneCompat
    {
        /// <summary>
        /// Appends to <paramref name="into"/> the ZDOs of the zones within <paramref name="area"/>
        /// zones of <paramref name="sector"/> (1 = the 3x3 block around it, 2 = 5x5), skipping the
        /// rings closer than <paramref name="minDistance"/>. The list is not cleared first, and
        /// nothing is added when there is no ZDOMan.
        /// </summary>
        public static void FindSector(Vector2i sector, int area, int minDistance, List<ZDO> into)
        {
            if (ZDOMan.instance == null || into == null)
            {
                return;
            }
            ZDOMan.instance.FindSectorObjects(sector, area, minDistance, into);
        }
    }
}
