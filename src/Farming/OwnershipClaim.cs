/*
 * Walks the ZDOs in the zones around a position and makes this session the owner of each
 * persistent one whose owner is unset, is this session, or matches no connected peer. ClaimPass
 * drives the pass, IsAbandoned checks an owner against ZNet's peer list, and IsCreature looks up
 * and caches whether a prefab carries a Character. Creatures and the terrain compiler object are
 * skipped, and the pass returns how many ZDOs it set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LetItGrow.Farming
{
    /// <summary>
    /// Takes ownership of persistent objects around a held Scarecrow site whose owner
    /// is missing or no longer connected, leaving creatures and terrain alone.
    /// </summary>
    public static class OwnershipClaim
    {
        /// <summary>
        /// Reused by every pass and cleared before each sector search, because FindSector appends
        /// to it.
        /// </summary>
        private static readonly List<ZDO> Scratch = new List<ZDO>();
        private static readonly int TerrainCompilerPrefab = "_TerrainCompiler".GetStableHashCode();
        /// <summary>
        /// Prefab hash to whether its prefab has a Character component; filled lazily and never
        /// cleared, so each hash is looked up in ZNetScene at most once.
        /// </summary>
        private static readonly Dictionary<int, bool> CreatureByPrefab = new Dictionary<int, bool>();

        private static bool IsAbandoned(long owner, long myId)
        {
            // No owner, or already this session's, counts as free to take, so a pass also counts
            // ZDOs this session owns.
            if (owner == 0L || owner == myId)
            {
                return true;
            }

            // Without ZNet the peer list can't be checked, so the owner is assumed still present.
            if (ZNet.instance == null)
            {
                return false;
            }

            List<ZNetPeer> peers = ZNet.instance.GetPeers();
            if (peers == null)
            {
                return false;
            }

            for (int i = 0; i < peers.Count; i++)
            {
                if (peers[i] != null && peers[i].m_uid == owner)
                {
                    return false;
                }
            }

            // No connected peer has this id.
            return true;
        }

        private static bool IsCreature(int prefabHash)
        {
            bool creature;
            if (CreatureByPrefab.TryGetValue(prefabHash, out creature))
            {
                return creature;
            }

            creature = false;
            if (ZNetScene.instance != null)
            {
                GameObject prefab = ZNetScene.instance.GetPrefab(prefabHash);
                creature = prefab != null && prefab.GetComponent<Character>() != null;
            }

            CreatureByPrefab[prefabHash] = creature;
            return creature;
        }

        public static int ClaimPass(Vector3 pos, int ring)
        {
            if (ZDOMan.instance == null || ZoneSystem.instance == null)
            {
                return 0;
            }

            try
            {
                Scratch.Clear();
                ZoneCompat.FindSector(ZoneSystem.GetZone(pos), ring, 0, Scratch);
                long myId = ZDOMan.GetSessionID();
                int claimed = 0;
                foreach (ZDO zdo in Scratch)
                {
                    if (zdo == null || !zdo.Persistent)
                    {
                        continue;
                    }

                    if (zdo.HasOwner() && !IsAbandoned(zdo.GetOwner(), myId))
                    {
                        continue;
                    }

                    if (IsCreature(zdo.GetPrefab()) || zdo.GetPrefab() == TerrainCompilerPrefab)
                    {
                        continue;
                    }

                    zdo.SetOwner(myId);
                    claimed++;
                }

                return claimed;
            }
            catch (System.Exception ex)
            {
                // Any failure is logged and reported as nothing claimed.
                Plugin.Log.LogError(string.Format("LetItGrow: claiming ownership at a held Scarecrow site failed (non-fatal). {0}", ex));
                return 0;
            }
        }
    }
}
