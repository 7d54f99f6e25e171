/*
 * Runs a server-only coroutine that visits every known Scarecrow site in turn and keeps the zones
 * around each one loaded long enough for its farming to run while no player is there. For each
 * site, HoldSite first checks the idle-skip counter and the object cap. It then opens a visit,
 * anchors the zones, and polls until the site reads settled with a stable object total several
 * polls in a row. Next it claims ownership, dwells, and stays parked while a player is close. Once
 * the anchor is set, the finally block releases it and closes the visit, which may start an idle
 * skip. Start and Stop share _routine, _holding and _wantRunning with the loop.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using UnityEngine;

namespace LetItGrow.Farming
{
    public static class ScarecrowKeeper
    {
        /// <summary>
        /// A site counts as settled after this many ready polls in a row, PollInterval apart: 6 ×
        /// 0.25s is at least about 1.5s of unchanged readings.
        /// </summary>
        private const int SettledPolls = 6;
        private const float PollInterval = 0.25f;
        private static UnityEngine.Coroutine _routine;
        /// <summary>
        /// Enumerator of the site currently being held, kept so Stop can dispose it and run its
        /// finally block.
        /// </summary>
        private static System.Collections.IEnumerator _holding;
        /// <summary>
        /// Checked by Loop and by HoldSite's park loop, so clearing it ends both at their next
        /// step.
        /// </summary>
        static volatile bool _wantRunning;
        /// <summary>
        /// Laps each site has left to skip after an idle visit; set by CloseVisit and counted down
        /// by SkippedAsIdle.
        /// </summary>
        private static readonly Dictionary<ZDOID, int> IdleSkipLaps
            = new Dictionary<ZDOID, int>();
        /// <summary>
        /// Time of the last over-cap warning per site. It is removed once the site is back under
        /// the cap, so a later overflow warns at once.
        /// </summary>
        private static readonly Dictionary<ZDOID, float> CapWarnedAt
            = new Dictionary<ZDOID, float>();
        /// <summary>
        /// Seconds between repeated over-cap warnings for one site, the 10 minutes named in the
        /// warning text.
        /// </summary>
        private const float CapWarningInterval = 600f;
        /// <summary>
        /// Radius in metres within which a ready peer ends an idle skip early or keeps the keeper
        /// parked at a site.
        /// </summary>
        private const float AttendedHoldRange = 64f;
        public static void Start()
        {
            // While a routine handle exists, a second Start does nothing.
            if (_routine != null) return;
            _wantRunning = true;
            _routine = Plugin.Instance.StartCoroutine(Loop());
            Plugin.Log.LogInfo("LetItGrow: Scarecrow away-tending keeper started.");
        }
        public static void Stop()
        {
            _wantRunning = false;
            if (_routine != null && Plugin.Instance != null)
                Plugin.Instance.StopCoroutine(_routine);
            _routine = null;
            // StopCoroutine does not dispose the site being held, so its finally runs here.
            (_holding as IDisposable)?.Dispose();
            ZoneAnchor.Clear();
            IdleSkipLaps.Clear();
            CapWarnedAt.Clear();
            Plugin.Log.LogInfo("LetItGrow: Scarecrow away-tending keeper stopped.");
        }
        private static bool Enabled()
            => ConfigManager.EnableAutomation.Value && ConfigManager.AwayTendingEnabled.Value;
        private static System.Collections.IEnumerator Loop()
        {
            // When a full lap ends early, the loop pads it out to the configured minimum cycle.
            // For example, a 40s lap with a 120s minimum waits 80s more in 1s steps, ending early
            // on Stop or when disabled.
            while (_wantRunning)
            {
                if (!Enabled() || ZNet.instance == null)
                { yield return new WaitForSeconds(2f); continue; }
                if (!ZNet.instance.IsServer())
                {
                    // Off the server no site is held, so any anchor left from an earlier server
                    // session is released.
                    ZoneAnchor.Clear();
                    yield return new WaitForSeconds(5f);
                    continue;
                }
                IReadOnlyList<ScarecrowSite> sites = ScarecrowRegistry.GetAllKnownSites();
                if (sites.Count == 0)
                { yield return new WaitForSeconds(5f); continue; }
                float lapStarted = Time.realtimeSinceStartup;
                // Iterates a copy because ScarecrowRegistry clears and refills its list, or Track
                // appends to it, while this loop is suspended.
                foreach (ScarecrowSite site in new List<ScarecrowSite>(sites))
                {
                    if (!_wantRunning || !Enabled()) break;
                    // Unity runs the nested enumerator to its end before the next site; the
                    // assignment keeps a handle for Stop.
                    yield return _holding = HoldSite(site);
                }
                float lapSeconds = Time.realtimeSinceStartup - lapStarted;
                float remaining = ConfigManager.AwayTendingMinimumCycleSeconds.Value - lapSeconds;
                if (remaining > 0f)
                {
                    float wakeAt = Time.realtimeSinceStartup + remaining;
                    while (Time.realtimeSinceStartup < wakeAt && _wantRunning && Enabled())
                        yield return new WaitForSeconds(1f);
                }
            }
            _routine = null;
        }
        /// <summary>
        /// Ready only when SiteSettle reports ready, the total is positive, and it equals the
        /// previous poll's total. The first poll passes -1, so it never counts, and at least seven
        /// polls are needed to reach six in a row. An exception counts as not ready, with a default
        /// result whose total is 0.
        /// </summary>
        private static bool IsSiteReady(Vector3 pos, ZDOID id, int lastTotal,
            out SiteSettle.Result result)
        {
            try
            {
                result = SiteSettle.Take(pos, ZoneAnchor.Ring, id);
                return result.Ready && result.Total > 0 && result.Total == lastTotal;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError(
                    $"LetItGrow: checking Scarecrow site readiness failed (non-fatal, treated as not-ready). {ex}");
                result = default(SiteSettle.Result);
                return false;
            }
        }
        private static bool SkippedAsIdle(ScarecrowSite site)
        {
            // A site with no entry, or one whose count has reached 0, is tended; the zero entry is
            // left in place.
            if (!IdleSkipLaps.TryGetValue(site.Id, out int remaining) || remaining <= 0)
                return false;
            if (AnyPeerNear(site.Pos, AttendedHoldRange))
            {
                // A nearby player ends the skip, so the site is tended this lap.
                IdleSkipLaps.Remove(site.Id);
                Plugin.Log.LogInfo(
                    $"LetItGrow: a player is at the idle Scarecrow at {site.Pos} - ending its skip early and tending it this lap.");
                return false;
            }
            // With 3 skip laps set, the site is skipped on three laps reporting 2, 1 and 0 left,
            // then tended on the fourth.
            IdleSkipLaps[site.Id] = remaining - 1;
            if (ConfigManager.DebugLogging.Value)
                Plugin.Log.LogInfo(
                    $"LetItGrow: skipping the idle Scarecrow at {site.Pos} this lap ({remaining - 1} more lap(s) to go).");
            FarmStatsExport.ReportSite(site.Id, site.Pos,
                $"skipped this lap - idle, {remaining - 1} skip lap(s) left",
                SiteSettle.CountRingObjects(site.Pos, ZoneAnchor.Ring), remaining - 1);
            return true;
        }
        private static bool UnderObjectCap(ScarecrowSite site, out int objects)
        {
            objects = SiteSettle.CountRingObjects(site.Pos, ZoneAnchor.Ring);
            int cap = ConfigManager.AwayTendingMaxObjectsPerSite.Value;
            // A count equal to the cap is still tended.
            if (objects <= cap)
            {
                CapWarnedAt.Remove(site.Id);
                return true;
            }
            float now = Time.realtimeSinceStartup;
            if (!CapWarnedAt.TryGetValue(site.Id, out float last) || now - last >= CapWarningInterval)
            {
                CapWarnedAt[site.Id] = now;
                // The hourly estimate floors the lap at 60s, so it never exceeds 60x/hour. A 300s
                // minimum cycle gives 3600 / 300 = 12x/hour.
                float lapSeconds = Mathf.Max(ConfigManager.AwayTendingMinimumCycleSeconds.Value, 60f);
                Plugin.Log.LogWarning(
                    $"LetItGrow: NOT tending the Scarecrow at {site.Pos} headless - its zones hold {objects} objects (cap {cap}, 'Max Objects Per Site'). " +
                    $"Tending it would instantiate all of them ~{Mathf.RoundToInt(3600f / lapSeconds)}x/hour and the server cannot afford that. " +
                    "Harvest or clear the field ('letitgrow count' then 'letitgrow purge' as an admin standing at it) or raise the cap; it is re-checked every lap. Reported at most every 10 minutes.");
            }
            // The refusal is reported every lap, even when the log warning is rate-limited.
            FarmStatsExport.ReportSite(site.Id, site.Pos,
                $"REFUSED - {objects} objects in its zones, above the {cap} cap", objects, 0);
            return false;
        }
        private static void CloseVisit(ScarecrowSite site, string note, int objects)
        {
            // Idle-skip laps are set only when EndVisit succeeds, the visit ran ticks, and every
            // tick was stuck; otherwise the given note is reported unchanged.
            int lapsToSkip = ConfigManager.AwayTendingIdleSkipLaps.Value;
            int skipping = 0;
            // A visit counts as idle only when EndVisit returns true and ticks is positive
            // and equal to stuckTicks; setting 0 skip laps disables skipping.
            if (ScarecrowController.EndVisit(site.Id, out int ticks, out int stuckTicks,
                    out string outcome) && ticks > 0 && stuckTicks == ticks
                && lapsToSkip > 0)
            {
                IdleSkipLaps[site.Id] = lapsToSkip;
                skipping = lapsToSkip;
                note = $"idle - {outcome}; skipping the next {lapsToSkip} lap(s)";
                Plugin.Log.LogInfo(
                    $"LetItGrow: the Scarecrow at {site.Pos} had nothing to do this visit ({outcome}) - skipping it for the next {lapsToSkip} lap(s); a player at the farm ends the skip early.");
            }
            FarmStatsExport.ReportSite(site.Id, site.Pos, note, objects, skipping);
        }
        private static System.Collections.IEnumerator HoldSite(ScarecrowSite site)
        {
            if (SkippedAsIdle(site))
                yield break;
            if (!UnderObjectCap(site, out int objects))
                yield break;
            // The visit opens before the anchor is taken, so a failed anchor must end it again
            // below.
            ScarecrowController.BeginVisit(site.Id);
            if (!ZoneAnchor.Set(site.Pos))
            {
                // Ending the visit here bypasses CloseVisit, so yielding the anchor never starts
                // an idle skip.
                ScarecrowController.EndVisit(site.Id, out _, out _, out _);
                FarmStatsExport.ReportSite(site.Id, site.Pos,
                    "yielded to AwayFromHome's keeper this lap", objects, 0);
                yield break;
            }
            string visitNote = "visited";
            try
            {
                float deadline = Time.realtimeSinceStartup + ConfigManager.AwayTendingSettleTimeoutSeconds.Value;
                int settledStreak = 0;
                int lastTotal = -1;
                while (Time.realtimeSinceStartup < deadline)
                {
                    // While any engine singleton is missing, the loop waits a frame without
                    // polling or changing the streak, and the deadline keeps running.
                    if (ZNet.instance == null || ZoneSystem.instance == null || ZDOMan.instance == null ||
                        ZNetScene.instance == null)
                    { yield return null; continue; }
                    ZoneAnchor.PokeZones();
                    bool ready = IsSiteReady(site.Pos, site.Id, lastTotal, out SiteSettle.Result result);
                    lastTotal = result.Total;
                    // Any not-ready poll resets the streak to zero, so the readings must be
                    // consecutive.
                    settledStreak = ready ? settledStreak + 1 : 0;
                    if (settledStreak >= SettledPolls) break;
                    yield return new WaitForSeconds(PollInterval);
                }
                if (settledStreak < SettledPolls)
                {
                    Plugin.Log.LogWarning(
                        $"LetItGrow: a Scarecrow at {site.Pos} did not settle within {ConfigManager.AwayTendingSettleTimeoutSeconds.Value:0}s; skipping this pass, will retry next rotation.");
                    visitNote = "did not settle in time - skipped this lap";
                    yield break;
                }
                OwnershipClaim.ClaimPass(site.Pos, ZoneAnchor.Ring);
                // The dwell is at least one tick interval plus 2s. For example, a 5s dwell with a
                // 10s tick interval holds for 12s.
                float dwell = Mathf.Max(ConfigManager.AwayTendingDwellSeconds.Value,
                    ConfigManager.ScarecrowTickInterval.Value + 2f);
                float holdDeadline = Time.realtimeSinceStartup + dwell;
                while (Time.realtimeSinceStartup < holdDeadline)
                {
                    ZoneAnchor.PokeZones();
                    yield return null;
                }
                // Parking is capped at one minimum-cycle length and ends as soon as no ready peer
                // is within range.
                float parkDeadline = Time.realtimeSinceStartup + ConfigManager.AwayTendingMinimumCycleSeconds.Value;
                bool parked = false;
                while (_wantRunning && Enabled() && Time.realtimeSinceStartup < parkDeadline && AnyPeerNear(site.Pos, AttendedHoldRange))
                {
                    if (!parked)
                    {
                        parked = true;
                        if (ConfigManager.DebugLogging.Value)
                            Plugin.Log.LogInfo($"LetItGrow: keeper parking at Scarecrow {site.Pos} - a player is at the farm.");
                    }
                    ZoneAnchor.PokeZones();
                    yield return null;
                }
            }
            finally
            {
                // Runs on every exit from the try, including the settle-timeout yield break and
                // Stop, so the anchor is released and the visit closed with the right note.
                ZoneAnchor.Clear();
                CloseVisit(site, visitNote, objects);
            }
        }
        /// <summary>
        /// Returns true on the first ready peer whose reference position is within range,
        /// inclusive. Null or not-ready peers are ignored, and a failure counts as nobody near.
        /// </summary>
        private static bool AnyPeerNear(Vector3 pos, float range)
        {
            try
            {
                List<ZNetPeer> peers = ZNet.instance.GetPeers();
                for (int i = 0; i < peers.Count; i++)
                {
                    ZNetPeer peer = peers[i];
                    if (peer == null || !peer.IsReady()) continue;
                    if (Vector3.Distance(peer.GetRefPos(), pos) <= range) return true;
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"LetItGrow: peer-proximity check failed (non-fatal, treated as nobody near). {ex}");
            }
            return false;
        }
    }
}
