using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace LetItGrow.Farming
{
    /// <summary>
    /// A Scarecrow's Silo links and Silo Range, both stored on the Scarecrow's ZDO: the links as
    /// text under "lig_silos" ("x,y,z,creator" entries separated by ';'), the range as a float under
    /// "lig_siloRange". A Scarecrow with links uses only its linked Silos; a linked Silo is
    /// reserved, so Scarecrows without links leave it alone.
    /// </summary>
    public static class SiloLinks
    {
        public const string LinksKey = "lig_silos";
        public const string RangeKey = "lig_siloRange";

        /// <summary>
        /// Two positions within this many meters are the same Silo spot. Stored positions are
        /// rounded to centimeters, so an exact comparison would miss.
        /// </summary>
        private const float MatchDistance = 0.5f;

        /// <summary>
        /// How long a Silo's list of linking Scarecrows is reused. Hover text and panels ask every
        /// frame; Invalidate drops the lists at once after a link change.
        /// </summary>
        private const float LinkedCacheSeconds = 1f;

        private static readonly int ScarecrowHash = FarmPrefabManager.ScarecrowPrefabName.GetStableHashCode();

        /// <summary>
        /// Parsed links by Scarecrow, with the text they were parsed from; reparsed when the
        /// stored text changes.
        /// </summary>
        private static readonly Dictionary<ZDOID, KeyValuePair<string, List<SiloLink>>> Parsed =
            new Dictionary<ZDOID, KeyValuePair<string, List<SiloLink>>>();

        private static readonly Dictionary<string, KeyValuePair<float, List<ZDOID>>> LinkedCache =
            new Dictionary<string, KeyValuePair<float, List<ZDOID>>>();

        private static readonly List<ZDO> SectorScratch = new List<ZDO>();
        private static readonly List<ZDOID> ReservedScratch = new List<ZDOID>();

        /// <summary>The server's cap on any Scarecrow's Silo Range (Max Silo Range).</summary>
        public static float MaxRange => ConfigManager.MaxSiloRange.Value;

        /// <summary>Holds a Silo Range within 2 m and Max Silo Range.</summary>
        public static float ClampRange(float range) => Mathf.Clamp(range, 2f, Mathf.Max(2f, MaxRange));

        /// <summary>
        /// A Scarecrow's own Silo Range, clamped. One that never had it set (or a missing ZDO)
        /// uses Silo Link Range.
        /// </summary>
        public static float RangeFor(ZDO scarecrow)
        {
            float fallback = ConfigManager.SiloLinkRange.Value;
            return ClampRange(scarecrow != null ? scarecrow.GetFloat(RangeKey, fallback) : fallback);
        }

        /// <summary>Who built the Silo, from its ZDO; 0 when unknown.</summary>
        public static long CreatorOf(ZDO silo) => silo != null ? silo.GetLong(ZDOVars.s_creator, 0L) : 0L;

        /// <summary>True when two positions are the same Silo spot.</summary>
        public static bool Matches(Vector3 a, Vector3 b) => (a - b).sqrMagnitude <= MatchDistance * MatchDistance;

        /// <summary>
        /// The Scarecrow's links. The list is shared with a cache, so a caller that changes it must
        /// copy it first. A missing ZDO has no links.
        /// </summary>
        public static List<SiloLink> For(ZDO scarecrow)
        {
            if (scarecrow == null)
            {
                return new List<SiloLink>();
            }
            string raw = scarecrow.GetString(LinksKey, "") ?? "";
            if (Parsed.TryGetValue(scarecrow.m_uid, out KeyValuePair<string, List<SiloLink>> cached) && cached.Key == raw)
            {
                return cached.Value;
            }
            List<SiloLink> links = Parse(raw);
            Parsed[scarecrow.m_uid] = new KeyValuePair<string, List<SiloLink>>(raw, links);
            return links;
        }

        /// <summary>
        /// Reads the stored text; an entry that does not parse is skipped. An entry with no creator
        /// reads as creator 0.
        /// </summary>
        private static List<SiloLink> Parse(string raw)
        {
            var links = new List<SiloLink>();
            foreach (string entry in raw.Split(';'))
            {
                string[] parts = entry.Split(',');
                if (parts.Length < 3)
                {
                    continue;
                }
                if (!float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                    || !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y)
                    || !float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float z))
                {
                    continue;
                }
                long creator = 0L;
                if (parts.Length > 3 && !long.TryParse(parts[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out creator))
                {
                    continue;
                }
                links.Add(new SiloLink(new Vector3(x, y, z), creator));
            }
            return links;
        }

        /// <summary>The text stored under "lig_silos" for these links; "" for none.</summary>
        public static string Format(IEnumerable<SiloLink> links)
        {
            var sb = new StringBuilder();
            foreach (SiloLink link in links)
            {
                if (sb.Length > 0)
                {
                    sb.Append(';');
                }
                sb.Append(link.Pos.x.ToString("0.##", CultureInfo.InvariantCulture)).Append(',')
                  .Append(link.Pos.y.ToString("0.##", CultureInfo.InvariantCulture)).Append(',')
                  .Append(link.Pos.z.ToString("0.##", CultureInfo.InvariantCulture)).Append(',')
                  .Append(link.Creator.ToString(CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        /// <summary>The index of the link to the Silo at that spot by that creator, or -1.</summary>
        public static int IndexOf(List<SiloLink> links, Vector3 siloPos, long siloCreator)
        {
            if (links == null)
            {
                return -1;
            }
            for (int i = 0; i < links.Count; i++)
            {
                if (links[i].Is(siloPos, siloCreator))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>The index of the link to this Silo, or -1 (also for a destroyed Silo).</summary>
        public static int IndexOf(List<SiloLink> links, FarmSilo silo)
        {
            return silo != null ? IndexOf(links, silo.transform.position, silo.Creator) : -1;
        }

        /// <summary>True when any Scarecrow has linked this Silo.</summary>
        public static bool IsReserved(FarmSilo silo)
        {
            if (silo == null)
            {
                return false;
            }
            LinkedScarecrows(silo.transform.position, silo.Creator, ReservedScratch);
            return ReservedScratch.Count > 0;
        }

        /// <summary>
        /// Fills <paramref name="into"/> (cleared first) with the Scarecrows whose links include the
        /// Silo at <paramref name="siloPos"/> built by <paramref name="siloCreator"/>. Scarecrows are
        /// found by their ZDOs in the zones around the Silo, so unloaded ones count too wherever
        /// this machine knows their ZDO.
        /// </summary>
        public static void LinkedScarecrows(Vector3 siloPos, long siloCreator, List<ZDOID> into)
        {
            into.Clear();
            if (ZDOMan.instance == null)
            {
                return;
            }
            string key = siloPos.x.ToString("0.0", CultureInfo.InvariantCulture) + ","
                         + siloPos.y.ToString("0.0", CultureInfo.InvariantCulture) + ","
                         + siloPos.z.ToString("0.0", CultureInfo.InvariantCulture) + "|" + siloCreator;
            if (LinkedCache.TryGetValue(key, out KeyValuePair<float, List<ZDOID>> cached)
                && Time.time - cached.Key < LinkedCacheSeconds)
            {
                into.AddRange(cached.Value);
                return;
            }

            // A link never reaches past Max Silo Range (at most 50 m), so the zones next to the
            // Silo's hold every Scarecrow that can have linked it.
            SectorScratch.Clear();
            ZoneCompat.FindSector(ZoneSystem.GetZone(siloPos), 1, 0, SectorScratch);
            foreach (ZDO zdo in SectorScratch)
            {
                if (zdo == null || zdo.GetPrefab() != ScarecrowHash)
                {
                    continue;
                }
                if (IndexOf(For(zdo), siloPos, siloCreator) >= 0 && !into.Contains(zdo.m_uid))
                {
                    into.Add(zdo.m_uid);
                }
            }
            SectorScratch.Clear();
            LinkedCache[key] = new KeyValuePair<float, List<ZDOID>>(Time.time, new List<ZDOID>(into));
        }

        /// <summary>
        /// Where <paramref name="to"/> lies seen from <paramref name="from"/>, for the panels: the
        /// flat distance and one of eight compass points, e.g. "12m NE" (north is +z).
        /// </summary>
        public static string Where(Vector3 from, Vector3 to)
        {
            float dx = to.x - from.x;
            float dz = to.z - from.z;
            float distance = Mathf.Sqrt(dx * dx + dz * dz);
            if (distance < 0.5f)
            {
                return "here";
            }
            // 0 degrees is north, 90 east; each point covers 45 degrees centred on it.
            float bearing = Mathf.Repeat(Mathf.Atan2(dx, dz) * Mathf.Rad2Deg, 360f);
            string[] points = { "N", "NE", "E", "SE", "S", "SW", "W", "NW" };
            string point = points[Mathf.RoundToInt(bearing / 45f) % 8];
            return distance.ToString("0", CultureInfo.InvariantCulture) + "m " + point;
        }

        /// <summary>Forgets every cached lookup, so the next one reads the ZDOs again.</summary>
        public static void Invalidate()
        {
            Parsed.Clear();
            LinkedCache.Clear();
        }
    }
}
