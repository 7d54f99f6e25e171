/*
 * Runs the letitgrow console command. Run checks the caller and the arguments. On the host it
 * calls Start directly; a client instead packs position, radius, keep and the dry-run flag into a
 * routed RPC, and RPC_Purge unpacks them in the same order. Start uses the shared _running flag to
 * refuse overlapping runs, then launches the RunPurge coroutine on the plugin. RunPurge collects
 * matching ZDOs, groups them by BucketKey, and then either reports counts or destroys the extras.
 * Each result goes back to the requester through ScarecrowSettingsRpc.Reply, with per-prefab
 * totals formatted by Breakdown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace LetItGrow.Farming
{
    // ---- "letitgrow" console command: list pickables, count / purge stacked crops ----
    //
    // Count and purge are admin only and always run on the server; a client sends its request
    // over a routed RPC. Crops are bucketed into half-metre spots around the caller, and every
    // crop beyond <keep> on a spot is destroyed without drops, a batch per frame.
    [HarmonyPatch]
    public static class CropPurge
    {
        private const string PurgeRpc = "LIG_CropPurge";
        private const float DefaultRadius = 20f;
        /// <summary>
        /// Run applies this cap and RPC_Purge applies it again, so no request scans past 64 m.
        /// </summary>
        private const float MaxRadius = 64f;
        private const int DefaultKeep = 1;
        /// <summary>
        /// Keep is clamped to 0..10 on both sides; a keep of 0 marks every crop on every spot for
        /// removal.
        /// </summary>
        private const int MaxKeep = 10;
        /// <summary>
        /// Destruction yields one frame after every 500 ZDOs destroyed, so 1200 doomed crops take
        /// three frames: it yields after 500 and after 1000, and the last 200 finish in the third.
        /// </summary>
        private const int BatchPerFrame = 500;
        private const float BucketSize = 0.5f;

        /// <summary>
        /// RunPurge sets this and clears it in its finally block, so Start turns away a second
        /// request while one is still scanning or destroying.
        /// </summary>
        private static bool _running;

        public static void OnZNetStart()
        {
            ZRoutedRpc.instance?.Register<ZPackage>(PurgeRpc, RPC_Purge);
        }

        [HarmonyPatch(typeof(Terminal), "InitTerminal")]
        [HarmonyPostfix]
        public static void Terminal_InitTerminal_Postfix()
        {
            try
            {
                // The lambda supplies the three subcommand words as the command's option list. A
                // failure here is logged and swallowed rather than escaping the postfix.
                new Terminal.ConsoleCommand(
                    "letitgrow",
                    "letitgrow pickables - lists the plantable wild pickables, the ones other mods add, and why any is skipped. letitgrow count <radius> [keep] | letitgrow purge <radius> [keep] - admin only. Counts / removes STACKED crop pickables around you (mature crops planted on top of each other), keeping <keep> per spot (default 1). Purge destroys without drops and never runs on its own.",
                    Run,
                    false, false, false, false, false,
                    () => new List<string> { "pickables", "count", "purge" },
                    false, false, false);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"LetItGrow: registering the 'letitgrow' console command failed (non-fatal). {ex}");
            }
        }

        /// <summary>
        /// pickables needs no world or admin rights. count and purge need a joined world, a local
        /// player and admin or host rights, and then hand off to the server.
        /// </summary>
        private static void Run(Terminal.ConsoleEventArgs args)
        {
            Terminal terminal = args.Context;
            void Say(string text) => terminal?.AddString("LetItGrow: " + text);

            // Subcommands are matched case-insensitively; a bare letitgrow gives an empty string
            // and falls through to the usage text.
            string sub = args.Length > 1 ? args[1].ToLowerInvariant() : "";
            if (sub == "pickables")
            {
                foreach (string line in NaturePickables.DescribePickables())
                {
                    Say(line);
                }
                return;
            }
            if (sub != "count" && sub != "purge")
            {
                Say("usage: letitgrow pickables  |  letitgrow count <radius> [keep]  |  letitgrow purge <radius> [keep]  (stand at the farm; radius in metres, keep = crops left per spot, default 1)");
                return;
            }

            bool dryRun = sub == "count";
            if (ZNet.instance == null || ZRoutedRpc.instance == null || Player.m_localPlayer == null)
            {
                Say("join a world and stand at the farm first.");
                return;
            }
            // This local check only gives a quick answer; the server checks the sender again in
            // RPC_Purge.
            if (!ZNet.instance.LocalPlayerIsAdminOrHost())
            {
                Say("admins only.");
                return;
            }

            // Clamped after parsing, so for example letitgrow purge 100 0 becomes radius 64, keep
            // 0.
            float radius = Mathf.Clamp(args.TryParameterFloat(2, DefaultRadius), 1f, MaxRadius);
            int keep = Mathf.Clamp(args.TryParameterInt(3, DefaultKeep), 0, MaxKeep);
            Vector3 pos = Player.m_localPlayer.transform.position;
            try
            {
                // On the host the work starts in-process with its own session id as requester. A
                // client writes the four values in the exact order RPC_Purge reads them back.
                if (ZNet.instance.IsServer())
                {
                    Start(ZDOMan.GetSessionID(), pos, radius, keep, dryRun);
                }
                else
                {
                    ZPackage package = new ZPackage();
                    package.Write(pos);
                    package.Write(radius);
                    package.Write(keep);
                    package.Write(dryRun);
                    ZRoutedRpc.instance.InvokeRoutedRPC(PurgeRpc, package);
                }
                Say(dryRun
                    ? $"counting crop pickables within {radius:0} m (spots holding more than {keep})..."
                    : $"purging stacked crop pickables within {radius:0} m, keeping {keep} per spot...");
            }
            catch (Exception ex)
            {
                Say("could not send the request (" + ex.Message + ").");
                Plugin.Log.LogError($"LetItGrow: 'letitgrow {sub}' failed (non-fatal). {ex}");
            }
        }

        /// <summary>
        /// Server side of a client's request. The values are clamped again because they come off
        /// the network, and the admin check uses the sender id, not anything in the package.
        /// </summary>
        private static void RPC_Purge(long sender, ZPackage package)
        {
            if (ZNet.instance == null || !ZNet.instance.IsServer())
            {
                return;
            }
            try
            {
                Vector3 pos = package.ReadVector3();
                float radius = Mathf.Clamp(package.ReadSingle(), 1f, MaxRadius);
                int keep = Mathf.Clamp(package.ReadInt(), 0, MaxKeep);
                bool dryRun = package.ReadBool();
                // The fields are read before this check, so a short package throws into the catch
                // and gets the server-error reply, not the admins-only one.
                if (!ScarecrowSettingsRpc.IsAuthorizedAdmin(sender))
                {
                    Plugin.Log.LogWarning($"LetItGrow: refused a crop purge request from a non-admin (peer {sender}).");
                    ScarecrowSettingsRpc.Reply(sender, false, "letitgrow purge: admins only.");
                    return;
                }
                Start(sender, pos, radius, keep, dryRun);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"LetItGrow: {nameof(RPC_Purge)} failed (non-fatal). {ex}");
                ScarecrowSettingsRpc.Reply(sender, false, "Server error running the crop purge.");
            }
        }

        private static void Start(long requester, Vector3 pos, float radius, int keep, bool dryRun)
        {
            if (_running)
            {
                ScarecrowSettingsRpc.Reply(requester, false, "A crop purge is already running - wait for it to finish.");
                return;
            }
            // The coroutine runs on the plugin behaviour and needs the ZDO manager and zone
            // system. If any of them is missing, the caller gets a reply and no run starts.
            if (Plugin.Instance == null || ZDOMan.instance == null || ZoneSystem.instance == null)
            {
                ScarecrowSettingsRpc.Reply(requester, false, "The world is not ready for a crop purge.");
                return;
            }
            Plugin.Instance.StartCoroutine(RunPurge(requester, pos, radius, keep, dryRun));
        }

        /// <summary>
        /// The high 32 bits hold the floored x cell and the low 32 bits the floored z cell. The
        /// cast to uint keeps a negative z out of the high half, so the XOR acts as plain
        /// concatenation. For example, x 10.3 and z -0.2 give cells 20 and -1, so the key is (20
        /// &lt;&lt; 32) | 0xFFFFFFFF.
        /// </summary>
        private static long BucketKey(Vector3 p)
        {
            return ((long)Mathf.FloorToInt(p.x / BucketSize) << 32) ^ (uint)Mathf.FloorToInt(p.z / BucketSize);
        }

        /// <summary>
        /// Works in two phases: a scan that destroys nothing and whose failure ends the run, then
        /// either a count report or a batched destroy. Height is never used, so crops stacked
        /// vertically on one x,z cell share a spot.
        /// </summary>
        private static IEnumerator RunPurge(long requester, Vector3 pos, float radius, int keep, bool dryRun)
        {
            _running = true;
            try
            {
                List<ZDO> zdos = new List<ZDO>();
                Dictionary<long, List<ZDOID>> spots = new Dictionary<long, List<ZDOID>>();
                Dictionary<int, int> byPrefab = new Dictionary<int, int>();
                int total = 0;

                try
                {
                    // radius is clamped to 1..64, so this is always 2; for example ceil(20 / 64) +
                    // 1 = 2.
                    int area = Mathf.CeilToInt(radius / MaxRadius) + 1;
                    ZoneCompat.FindSector(ZoneSystem.GetZone(pos), area, 0, zdos);
                    float radiusSqr = radius * radius;
                    foreach (ZDO zdo in zdos)
                    {
                        if (zdo == null || !zdo.IsValid())
                        {
                            continue;
                        }
                        int prefab = zdo.GetPrefab();
                        if (!NaturePickables.IsPlanted(zdo) && !CropRegistry.IsGrownCropPickable(prefab))
                        {
                            continue;
                        }
                        Vector3 at = zdo.GetPosition();
                        float dx = at.x - pos.x;
                        float dz = at.z - pos.z;
                        // A flat circle test on squared x and z distances; with radius 20, dx 12
                        // and dz 16 are accepted (400 <= 400).
                        if (dx * dx + dz * dz > radiusSqr)
                        {
                            continue;
                        }
                        total++;
                        long key = BucketKey(at);
                        if (!spots.TryGetValue(key, out List<ZDOID> spot))
                        {
                            spot = new List<ZDOID>();
                            spots[key] = spot;
                        }
                        spot.Add(zdo.m_uid);
                    }
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogError($"LetItGrow: scanning for stacked crops failed (nothing destroyed). {ex}");
                    ScarecrowSettingsRpc.Reply(requester, false, "Crop purge: the scan failed, nothing was destroyed (see the server log).");
                    yield break;
                }

                // On each spot the first keep entries, in scan order, stay and the rest are
                // doomed. For example, keep 1 on a spot of 4 dooms 3 and counts one stacked spot.
                List<ZDOID> doomed = new List<ZDOID>();
                int stackedSpots = 0;
                foreach (List<ZDOID> spot in spots.Values)
                {
                    if (spot.Count <= keep)
                    {
                        continue;
                    }
                    stackedSpots++;
                    for (int i = keep; i < spot.Count; i++)
                    {
                        doomed.Add(spot[i]);
                    }
                }

                string where = $"within {radius:0} m of ({pos.x:0}, {pos.z:0})";
                // The count report tallies doomed ZDOs per prefab without touching them, skipping
                // any the manager no longer returns.
                if (dryRun)
                {
                    foreach (ZDOID id in doomed)
                    {
                        ZDO zdo = ZDOMan.instance.GetZDO(id);
                        if (zdo == null)
                        {
                            continue;
                        }
                        byPrefab.TryGetValue(zdo.GetPrefab(), out int count);
                        byPrefab[zdo.GetPrefab()] = count + 1;
                    }
                    string summary = $"{total} crop pickable(s) {where} on {spots.Count} spot(s); {doomed.Count} of them stacked beyond {keep} per spot on {stackedSpots} spot(s){Breakdown(byPrefab)}. 'letitgrow purge {radius:0} {keep}' would remove those {doomed.Count}.";
                    Plugin.Log.LogInfo("LetItGrow: crop count - " + summary);
                    ScarecrowSettingsRpc.Reply(requester, true, "Crop count: " + summary);
                    yield break;
                }

                if (doomed.Count == 0)
                {
                    Plugin.Log.LogInfo($"LetItGrow: crop purge - nothing stacked beyond {keep} per spot {where} ({total} crop pickable(s) on {spots.Count} spot(s)); nothing destroyed.");
                    ScarecrowSettingsRpc.Reply(requester, true, $"Crop purge: nothing stacked beyond {keep} per spot {where} - nothing destroyed.");
                    yield break;
                }

                Plugin.Log.LogWarning($"LetItGrow: crop purge STARTED by peer {requester} - removing {doomed.Count} stacked crop pickable(s) on {stackedSpots} spot(s) {where}, keeping {keep} per spot, {BatchPerFrame} per frame.");
                // me is this server's session id; each ZDO is assigned to it just before
                // DestroyZDO.
                long me = ZDOMan.GetSessionID();
                int destroyed = 0;
                int gone = 0;
                for (int i = 0; i < doomed.Count; i++)
                {
                    // A ZDO collected in the scan may be missing or invalid by now; such entries
                    // count as gone, not destroyed, and never advance the batch counter.
                    ZDO zdo = ZDOMan.instance.GetZDO(doomed[i]);
                    if (zdo == null || !zdo.IsValid())
                    {
                        gone++;
                        continue;
                    }
                    byPrefab.TryGetValue(zdo.GetPrefab(), out int count);
                    byPrefab[zdo.GetPrefab()] = count + 1;
                    zdo.SetOwner(me);
                    ZDOMan.instance.DestroyZDO(zdo);
                    destroyed++;
                    if (destroyed % BatchPerFrame == 0)
                    {
                        Plugin.Log.LogInfo($"LetItGrow: crop purge - {destroyed}/{doomed.Count} destroyed...");
                        yield return null;
                    }
                }

                string goneNote = gone > 0 ? $"; {gone} were already gone" : "";
                string result = $"removed {destroyed} stacked crop pickable(s) on {stackedSpots} spot(s) {where}, kept {keep} per spot{Breakdown(byPrefab)}{goneNote}.";
                Plugin.Log.LogWarning("LetItGrow: crop purge FINISHED - " + result);
                ScarecrowSettingsRpc.Reply(requester, true, "Crop purge: " + result);
            }
            finally
            {
                _running = false;
            }
        }

        /// <summary>
        /// Lists per-prefab counts largest first, naming each prefab from ZNetScene or falling back
        /// to its hash number. For example, {A: 3, B: 5} gives " (B x5, A x3)", and an empty tally
        /// gives "".
        /// </summary>
        private static string Breakdown(Dictionary<int, int> byPrefab)
        {
            if (byPrefab.Count == 0)
            {
                return "";
            }
            return " (" + string.Join(", ", byPrefab
                .OrderByDescending(kv => kv.Value)
                .Select(kv => $"{ZNetScene.instance?.GetPrefab(kv.Key)?.name ?? kv.Key.ToString()} x{kv.Value}")) + ")";
        }
    }
}
