/*
 * Keeps the server's list of Scarecrow sites and handles the routed RPCs through which players
 * change a Scarecrow's settings and its Silo links. ScarecrowRegistry rebuilds its list by
 * scanning the world's ZDOs for the Scarecrow prefab in slices, one slice per frame. It then adds
 * sites registered through Track that the scan missed but whose ZDO still exists.
 * ScarecrowSettingsRpc handlers run only on the server: they check that the sender is an admin or
 * the creator, clamp the values, take ownership of the ZDO and write the values to it. Each
 * answers through Reply, which the receiving client shows only when it comes from the server.
 * OnZNetStart registers the three RPC names and must run before any request is handled.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using UnityEngine;
namespace LetItGrow.Farming
{
    /// <summary>
    /// A Scarecrow's ZDO id paired with the position recorded when the site was found or tracked.
    /// </summary>
    public readonly struct ScarecrowSite
    {
        public readonly ZDOID Id;
        public readonly Vector3 Pos;
        public ScarecrowSite(ZDOID id, Vector3 pos) { Id = id; Pos = pos; }
    }
    public static class ScarecrowRegistry
    {
        /// <summary>
        /// Returned directly by GetAllKnownSites; Rescan clears and refills it only after a
        /// complete pass.
        /// </summary>
        private static readonly List<ScarecrowSite> Sites = new List<ScarecrowSite>();
        /// <summary>
        /// Reused buffer that the iterative prefab search fills across several frames.
        /// </summary>
        private static readonly List<ZDO> Scratch = new List<ZDO>();
        /// <summary>
        /// Sites registered through Track, kept until a scan finds them itself or their ZDO no
        /// longer exists.
        /// </summary>
        private static readonly Dictionary<ZDOID, Vector3> Tracked = new Dictionary<ZDOID, Vector3>();
        /// <summary>
        /// Stops a second Rescan from starting while one is still spread across frames.
        /// </summary>
        private static bool _scanning;
        public static IReadOnlyList<ScarecrowSite> GetAllKnownSites() => Sites;
        public static void Track(ZDOID id, Vector3 pos)
        {
            // The position in Tracked is always updated, but an id already in Sites keeps its
            // existing entry and position there.
            Tracked[id] = pos;
            for (int i = 0; i < Sites.Count; i++)
                if (Sites[i].Id == id) return;
            Sites.Add(new ScarecrowSite(id, pos));
        }
        public static System.Collections.IEnumerator ScanLoop()
        {
            while (true)
            {
                if (ZNet.instance == null || !ZNet.instance.IsServer() || ZDOMan.instance == null)
                { yield return new WaitForSeconds(5f); continue; }
                yield return Rescan();
                // Scans are spaced by the configured interval, never less than 10s; off the server
                // the loop checks again every 5s.
                yield return new WaitForSeconds(Mathf.Max(10f, ConfigManager.AwayTendingScanIntervalSeconds.Value));
            }
        }
        private static System.Collections.IEnumerator Rescan()
        {
            if (_scanning) yield break;
            _scanning = true;
            Scratch.Clear();
            int index = 0;
            bool done = false;
            int guard = 0;
            // The search resumes from index each call, one slice per frame, until it reports done.
            // After 10000 slices, or on an exception, the pass is abandoned and Sites keeps its
            // previous contents.
            while (!done)
            {
                try
                {
                    done = ZDOMan.instance.GetAllZDOsWithPrefabIterative(
                        FarmPrefabManager.ScarecrowPrefabName, Scratch, ref index);
                }
                catch (System.Exception ex)
                {
                    Plugin.Log.LogError(
                        $"LetItGrow: scanning for Scarecrows failed (non-fatal, keeping the previous list). {ex}");
                    _scanning = false;
                    yield break;
                }
                if (++guard > 10000)
                {
                    Plugin.Log.LogError("LetItGrow: Scarecrow scan did not terminate - abandoning this pass.");
                    _scanning = false;
                    yield break;
                }
                if (!done) yield return null;
            }
            Sites.Clear();
            // Duplicates in the scan result are dropped by id, so each Scarecrow appears once.
            var seen = new HashSet<ZDOID>();
            foreach (var z in Scratch)
            {
                if (z == null) continue;
                if (!seen.Add(z.m_uid)) continue;
                Sites.Add(new ScarecrowSite(z.m_uid, z.GetPosition()));
            }
            // A tracked id that the scan found is dropped from Tracked, since the scan now covers
            // it, and one whose ZDO is gone is dropped too. Each other tracked id is appended with
            // its tracked position.
            var forget = new List<ZDOID>();
            foreach (KeyValuePair<ZDOID, Vector3> kv in Tracked)
            {
                if (seen.Contains(kv.Key)) { forget.Add(kv.Key); continue; }
                if (ZDOMan.instance.GetZDO(kv.Key) == null) { forget.Add(kv.Key); continue; }
                Sites.Add(new ScarecrowSite(kv.Key, kv.Value));
            }
            for (int i = 0; i < forget.Count; i++) Tracked.Remove(forget[i]);
            _scanning = false;
        }
    }
    public static class ScarecrowSettingsRpc
    {
        /// <summary>
        /// Routed RPC names; sender and receiver must register the same strings.
        /// </summary>
        private const string ConfigureRpc = "LIG_ScarecrowConfigure";
        private const string ReplyRpc = "LIG_ScarecrowReply";
        private const string LinkRpc = "LIG_SiloLink";
        public static void OnZNetStart()
        {
            if (ZRoutedRpc.instance == null) return;
            ZRoutedRpc.instance.Register<ZPackage>(ConfigureRpc, RPC_Configure);
            ZRoutedRpc.instance.Register<bool, string>(ReplyRpc, RPC_Reply);
            ZRoutedRpc.instance.Register<ZPackage>(LinkRpc, RPC_Link);
        }
        /// <summary>
        /// The package is written field by field in the order RPC_Configure reads it back, so both
        /// lists must change together. A null crop is sent as an empty string, and nothing is sent
        /// without a valid view.
        /// </summary>
        public static void Request(ScarecrowController target, string crop, bool enabled,
            FarmShape shape, float halfX, float halfZ, float yaw, float siloRange,
            int seedsPerPlant, int minReserve, int seedRatio)
        {
            ZNetView view = target != null ? target.GetComponent<ZNetView>() : null;
            if (view == null || !view.IsValid() || ZRoutedRpc.instance == null) return;
            ZPackage package = new ZPackage();
            package.Write(view.GetZDO().m_uid);
            package.Write(crop ?? "");
            package.Write(enabled);
            package.Write((int)shape);
            package.Write(halfX);
            package.Write(halfZ);
            package.Write(yaw);
            package.Write(siloRange);
            package.Write(seedsPerPlant);
            package.Write(minReserve);
            package.Write(seedRatio);
            try
            {
                ZRoutedRpc.instance.InvokeRoutedRPC(ConfigureRpc, package);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"LetItGrow: sending a Scarecrow settings change failed (non-fatal). {ex}");
            }
        }
        /// <summary>
        /// Runs on the server only. It rejects a missing ZDO, a sender who is neither admin nor
        /// creator, and a crop whose prefab has no Plant and is not a nature piece. An empty crop
        /// skips that check and is stored as empty.
        /// </summary>
        private static void RPC_Configure(long sender, ZPackage package)
        {
            if (ZNet.instance == null || !ZNet.instance.IsServer()) return;
            try
            {
                ZDOID id = package.ReadZDOID();
                string crop = package.ReadString();
                bool enabled = package.ReadBool();
                FarmShape shape = (FarmShape)package.ReadInt();
                float halfX = package.ReadSingle();
                float halfZ = package.ReadSingle();
                float yaw = package.ReadSingle();
                float siloRange = package.ReadSingle();
                int seedsPerPlant = package.ReadInt();
                int minReserve = package.ReadInt();
                int seedRatio = package.ReadInt();
                ZDO zdo = ZDOMan.instance?.GetZDO(id);
                if (zdo == null) { Reply(sender, false, "That Scarecrow no longer exists."); return; }
                if (!IsAuthorizedAdmin(sender) && !IsSenderTheCreator(sender, zdo))
                { Reply(sender, false, "That Scarecrow is not yours to configure."); return; }
                if (!string.IsNullOrEmpty(crop))
                {
                    GameObject prefab = CropRegistry.FindPiecePrefab(crop);
                    if (prefab == null || !(prefab.GetComponent<Plant>() != null || NaturePickables.IsNaturePiece(prefab)))
                    { Reply(sender, false, "That crop is not plantable on this server."); return; }
                }
                FarmArea.Clamp(ref shape, ref halfX, ref halfZ, ref yaw, ConfigManager.MaxScanRadius.Value);
                // A negative silo range means leave the stored range untouched.
                bool setSiloRange = siloRange >= 0f;
                if (setSiloRange) siloRange = SiloLinks.ClampRange(siloRange);
                // Out-of-range counts are pulled to their bounds. For example, 0 seeds per plant
                // becomes 1, a reserve of 500 becomes 200, and a ratio of -3 becomes 0.
                seedsPerPlant = Mathf.Clamp(seedsPerPlant, 1, 20);
                minReserve = Mathf.Clamp(minReserve, 0, 200);
                seedRatio = Mathf.Clamp(seedRatio, 0, 20);
                // The server takes ownership of the ZDO before writing its values.
                zdo.SetOwner(ZDOMan.GetSessionID());
                zdo.Set("lig_crop", crop);
                zdo.Set("lig_enabled", enabled);
                zdo.Set("lig_shape", (int)shape);
                zdo.Set("lig_radius", halfX);
                zdo.Set("lig_halfZ", halfZ);
                zdo.Set("lig_yaw", yaw);
                if (setSiloRange) zdo.Set("lig_siloRange", siloRange);
                zdo.Set("lig_seedsPerPlant", seedsPerPlant);
                zdo.Set("lig_minReserve", minReserve);
                zdo.Set("lig_seedRatio", seedRatio);
                // The reply describes the area built from the clamped values, not from the ones
                // the client sent.
                FarmArea applied = new FarmArea(shape, zdo.GetPosition(), halfX, halfZ, yaw);
                Reply(sender, true, "Scarecrow settings saved - farming a " + applied.Describe() + ".");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"LetItGrow: {nameof(RPC_Configure)} failed (non-fatal). {ex}");
                Reply(sender, false, "Server error saving Scarecrow settings.");
            }
        }
        public static void RequestLink(ScarecrowController scarecrow, FarmSilo silo,
            Vector3 siloPos, bool link, bool clearAll = false)
        {
            if (ZRoutedRpc.instance == null) return;
            ZDO zdo = scarecrow != null ? scarecrow.GetZdo() : null;
            ZNetView siloView = silo != null ? silo.GetComponent<ZNetView>() : null;
            ZPackage package = new ZPackage();
            package.Write(zdo != null ? zdo.m_uid : ZDOID.None);
            package.Write(siloView != null && siloView.IsValid() ? siloView.GetZDO().m_uid : ZDOID.None);
            package.Write(siloPos);
            package.Write(link);
            package.Write(clearAll);
            try
            {
                ZRoutedRpc.instance.InvokeRoutedRPC(LinkRpc, package);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"LetItGrow: sending a Silo link change failed (non-fatal). {ex}");
            }
        }
        /// <summary>
        /// Handles four cases in order: clearAll with no Scarecrow unlinks a Silo from every
        /// Scarecrow; clearAll with a Scarecrow clears all of that Scarecrow's links; otherwise
        /// link is false to unlink, or true to link. A ZDO of the wrong prefab is treated as
        /// missing, and a found Silo's real position replaces the position that was sent.
        /// </summary>
        private static void RPC_Link(long sender, ZPackage package)
        {
            if (ZNet.instance == null || !ZNet.instance.IsServer()) return;
            try
            {
                ZDOID scarecrowId = package.ReadZDOID();
                ZDOID siloId = package.ReadZDOID();
                Vector3 siloPos = package.ReadVector3();
                bool link = package.ReadBool();
                bool clearAll = package.ReadBool();
                ZDO zdo = scarecrowId.IsNone() ? null : ZDOMan.instance?.GetZDO(scarecrowId);
                ZDO siloZdo = siloId.IsNone() ? null : ZDOMan.instance?.GetZDO(siloId);
                if (zdo != null && zdo.GetPrefab() != FarmPrefabManager.ScarecrowPrefabName.GetStableHashCode())
                    zdo = null;
                if (siloZdo != null)
                {
                    if (siloZdo.GetPrefab() != FarmPrefabManager.FarmSiloPrefabName.GetStableHashCode())
                        siloZdo = null;
                    else
                        siloPos = siloZdo.GetPosition();
                }
                bool admin = IsAuthorizedAdmin(sender);
                if (clearAll && zdo == null)
                {
                    if (siloZdo == null)
                    { Reply(sender, false, "That Silo no longer exists."); return; }
                    // The Silo's creator or an admin removes every link. Anyone else removes links
                    // only from Scarecrows they created and counts the rest as skipped. The reply
                    // succeeds if anything was removed or nothing was skipped: 2 removed and 1
                    // skipped still reports success.
                    var linkedIds = new List<ZDOID>();
                    SiloLinks.Invalidate();
                    SiloLinks.LinkedScarecrows(siloPos, SiloLinks.CreatorOf(siloZdo), linkedIds);
                    bool clearOwnSilo = admin || IsSenderTheCreator(sender, siloZdo);
                    int removed = 0, skipped = 0;
                    foreach (ZDOID linkedId in linkedIds)
                    {
                        ZDO linked = ZDOMan.instance.GetZDO(linkedId);
                        if (linked == null) continue;
                        if (!clearOwnSilo && !IsSenderTheCreator(sender, linked))
                        { skipped++; continue; }
                        if (RemoveLink(linked, siloPos)) removed++;
                    }
                    SiloLinks.Invalidate();
                    Reply(sender, removed > 0 || skipped == 0,
                        skipped > 0
                            ? $"Unlinked {removed} Scarecrow(s); {skipped} belong to someone else and were left linked."
                            : removed == 0
                                ? "That Silo was not linked to any Scarecrow."
                                : $"Silo unlinked from {removed} Scarecrow(s) - it is shared again.");
                    return;
                }
                if (zdo == null) { Reply(sender, false, "That Scarecrow no longer exists."); return; }
                bool owns = admin || IsSenderTheCreator(sender, zdo);
                if (clearAll)
                {
                    if (!owns) { Reply(sender, false, "That Scarecrow is not yours to configure."); return; }
                    zdo.SetOwner(ZDOMan.GetSessionID());
                    zdo.Set("lig_silos", "");
                    SiloLinks.Invalidate();
                    Reply(sender, true, "All Silo links cleared - the Scarecrow uses unreserved Silos in range again.");
                    return;
                }
                if (!link)
                {
                    // Either the Scarecrow's owner or the Silo's creator may unlink. Without a
                    // Silo ZDO, only the Scarecrow side can qualify.
                    bool ownsSilo = siloZdo != null && IsSenderTheCreator(sender, siloZdo);
                    if (!owns && !ownsSilo)
                    { Reply(sender, false, "Neither that Scarecrow nor that Silo is yours to unlink."); return; }
                    bool changed = RemoveLink(zdo, siloPos);
                    SiloLinks.Invalidate();
                    Reply(sender, true,
                        !changed ? "Those two were not linked."
                            : SiloLinks.For(zdo).Count == 0
                                ? "Silo unlinked. That was its last link, so the Scarecrow is back to using every unreserved Silo in range."
                                : "Silo unlinked.");
                    return;
                }
                if (siloZdo == null) { Reply(sender, false, "That Silo no longer exists."); return; }
                // Linking needs the sender to have created both pieces, unless the sender is an
                // admin.
                if (!admin && !(IsSenderTheCreator(sender, zdo) && IsSenderTheCreator(sender, siloZdo)))
                { Reply(sender, false, "Linking needs both the Scarecrow and the Silo to be yours (or an admin)."); return; }
                float range = SiloLinks.RangeFor(zdo);
                float distance = Vector3.Distance(zdo.GetPosition(), siloPos);
                if (distance > range)
                {
                    Reply(sender, false, $"That Silo is {distance:0}m away - beyond this Scarecrow's {range:0}m Silo Range. Raise the range first.");
                    return;
                }
                // A link is stored as the Silo's position plus its creator. An existing link
                // matching both counts as already linked; an entry at the same position with
                // another creator is replaced.
                long siloCreator = SiloLinks.CreatorOf(siloZdo);
                var current = new List<SiloLink>(SiloLinks.For(zdo));
                if (SiloLinks.IndexOf(current, siloPos, siloCreator) >= 0)
                { Reply(sender, true, "Already linked."); return; }
                if (current.Count >= 16)
                { Reply(sender, false, "A Scarecrow can link at most 16 Silos."); return; }
                current.RemoveAll(l => SiloLinks.Matches(l.Pos, siloPos));
                current.Add(new SiloLink(siloPos, siloCreator));
                zdo.SetOwner(ZDOMan.GetSessionID());
                zdo.Set("lig_silos", SiloLinks.Format(current));
                // Registers the Scarecrow with the keeper now, so it is visited before the next
                // scan.
                ScarecrowRegistry.Track(zdo.m_uid, zdo.GetPosition());
                SiloLinks.Invalidate();
                Reply(sender, true, current.Count == 1
                    ? "Silo linked. This Scarecrow now uses only its linked Silos, and the Silo is reserved for it."
                    : $"Silo linked ({current.Count} linked).");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"LetItGrow: {nameof(RPC_Link)} failed (non-fatal). {ex}");
                Reply(sender, false, "Server error changing a Silo link.");
            }
        }
        /// <summary>
        /// Removes every link at the given position, whatever its creator. It writes the ZDO only
        /// when something was removed and reports whether it was.
        /// </summary>
        private static bool RemoveLink(ZDO scarecrow, Vector3 siloPos)
        {
            var current = new List<SiloLink>(SiloLinks.For(scarecrow));
            if (current.RemoveAll(l => SiloLinks.Matches(l.Pos, siloPos)) == 0) return false;
            scarecrow.SetOwner(ZDOMan.GetSessionID());
            scarecrow.Set("lig_silos", SiloLinks.Format(current));
            return true;
        }
        /// <summary>
        /// A ZDO with no creator belongs to nobody. The host is compared by its local player ID,
        /// and a remote sender by the player ID on its character's ZDO.
        /// </summary>
        private static bool IsSenderTheCreator(long sender, ZDO zdo)
        {
            long creator = zdo.GetLong(ZDOVars.s_creator, 0L);
            if (creator == 0L) return false;
            if (IsSelf(sender))
                return Player.m_localPlayer != null && Player.m_localPlayer.GetPlayerID() == creator;
            ZNetPeer peer = ZNet.instance.GetPeer(sender);
            if (peer == null || peer.m_characterID.IsNone()) return false;
            ZDO character = ZDOMan.instance?.GetZDO(peer.m_characterID);
            return character != null && character.IsValid()
                && character.GetLong(ZDOVars.s_playerID, 0L) == creator;
        }
        private static bool IsSelf(long sender) => sender == ZDOMan.GetSessionID();
        /// <summary>
        /// The host itself is always admin. A remote sender is admin only when its socket has a
        /// non-empty host name on the server's admin list.
        /// </summary>
        internal static bool IsAuthorizedAdmin(long sender)
        {
            if (IsSelf(sender)) return true;
            string host = ZNet.instance.GetPeer(sender)?.m_socket?.GetHostName() ?? "";
            return !string.IsNullOrEmpty(host) && ZNet.instance.IsAdmin(host);
        }
        /// <summary>
        /// Sends the result to the requesting peer alone; a send failure is logged and not thrown.
        /// </summary>
        internal static void Reply(long sender, bool ok, string message)
        {
            try
            {
                ZRoutedRpc.instance?.InvokeRoutedRPC(sender, ReplyRpc, ok, message);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"LetItGrow: sending a Scarecrow settings reply failed (non-fatal). {ex}");
            }
        }
        private static void RPC_Reply(long sender, bool ok, string message)
        {
            if (!IsFromServer(sender)) return;
            MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center, message ?? "");
        }
        /// <summary>
        /// On the server only a reply from itself is accepted; on a client, only one from the
        /// server peer's id.
        /// </summary>
        private static bool IsFromServer(long sender)
        {
            if (ZNet.instance == null) return false;
            if (ZNet.instance.IsServer()) return IsSelf(sender);
            ZNetPeer serverPeer = ZNet.instance.GetServerPeer();
            return serverPeer != null && sender == serverPeer.m_uid;
        }
    }
}
