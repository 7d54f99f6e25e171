/*
 * Draws an IMGUI panel for linking Scarecrows to Farm Silos in one of two modes. From a Scarecrow
 * it lists that Scarecrow's Silo candidates plus any of its links no candidate matched. From a
 * Silo it lists loaded Scarecrows within SiloLinks.MaxRange, nearest first. _scarecrow and _silo
 * choose the mode, and each opener sets one and clears the other. Draw runs every OnGUI and closes
 * on inventory, menu or a lost target. DrawWindow rebuilds Rows on Layout, draws the header, rows
 * and buttons, and pulses world beams on Repaint. Every link change goes through
 * ScarecrowSettingsRpc.RequestLink followed by SiloLinks.Invalidate.
 */
using System;
using System.Collections.Generic;
using LetItGrow.Farming;
using LetItGrow.SharedUI;
using UnityEngine;

namespace LetItGrow.UI
{
    public static class SiloLinkUI
    {
        private static readonly Color ThemeGold = new Color(0.8f, 0.62f, 0.26f, 1f);
        private const float Width = 470f;
        private const float RowHeight = 30f;
        private const int MaxVisibleRows = 7;

        private static bool _open;
        /// <summary>
        /// Place changes only x and y, so width 470 and height 480 stay fixed. GUI.Window writes
        /// any drag back into this rect.
        /// </summary>
        private static Rect _windowRect = new Rect(480f, 20f, Width, 480f);
        private static ScarecrowController _scarecrow;
        private static FarmSilo _silo;
        private static Vector2 _scroll;
        /// <summary>
        /// This buffer is reused by SiloLinks.LinkedScarecrows on every header draw instead of
        /// allocating a new list.
        /// </summary>
        private static readonly List<ZDOID> LinkedScratch = new List<ZDOID>();

        /// <summary>
        /// Filled on Layout events, then read by the same frame's Repaint pass and by PulseBeams.
        /// </summary>
        private static readonly List<Row> Rows = new List<Row>();

        public static bool IsOpen
        {
            get
            {
                return _open;
            }
        }

        public static void OpenForScarecrow(ScarecrowController scarecrow, Rect besides)
        {
            if (scarecrow == null)
            {
                return;
            }
            _scarecrow = scarecrow;
            _silo = null;
            Place(besides);
        }

        public static void OpenForSilo(FarmSilo silo)
        {
            if (silo == null)
            {
                return;
            }
            // Silo mode closes the Scarecrow panel, while Scarecrow mode leaves it open beside
            // this one.
            ScarecrowUI.Close();
            _silo = silo;
            _scarecrow = null;
            // This zero-size rect has xMax 20, so the window lands at x = 30 whenever the screen
            // is at least 500 wide.
            Place(new Rect(20f, 20f, 0f, 0f));
        }

        private static void Place(Rect besides)
        {
            float width = _windowRect.width;
            // The window goes right of besides with a 10px gap if it fits, else left of it, else
            // against the right screen edge. Example: besides x 600..1100 on a 1280 screen; right
            // needs 1580, so left gives 600 - 480 = 120.
            _windowRect.x = besides.xMax + 10f + width <= Screen.width
                ? besides.xMax + 10f
                : besides.x - 10f - width >= 0f
                    ? besides.x - 10f - width
                    : Mathf.Max(0f, Screen.width - width);
            // Only y is clamped, so the 480-high window stays on screen vertically.
            _windowRect.y = Mathf.Clamp(besides.y, 0f, Mathf.Max(0f, Screen.height - _windowRect.height));
            _scroll = Vector2.zero;
            _open = true;
        }

        public static void Close()
        {
            _open = false;
            _scarecrow = null;
            _silo = null;
        }

        // Polled every frame; the panel closes when the inventory or the game menu comes up.
        public static void Draw()
        {
            // Without a local player nothing runs here: the open flag keeps its value and nothing
            // is drawn.
            if (Player.m_localPlayer == null)
            {
                return;
            }
            if (_open && (InventoryGui.IsVisible() || Menu.IsVisible()))
            {
                Close();
            }
            if (!_open)
            {
                return;
            }
            // Unity's overloaded == makes a destroyed object compare equal to null, which is how a
            // destroyed target shows up here.
            if (_scarecrow == null && _silo == null)
            {
                // Target destroyed: the cached reference is dead, so close.
                Close();
                return;
            }

            GiltFrameTheme.EnsureBuilt(ThemeGold);
            int id = "LetItGrow_SiloLinkUI".GetHashCode();
            // Assigning the result back keeps any drag made through DragWindow.
            _windowRect = GUI.Window(id, _windowRect, DrawWindow, GUIContent.none, GUIStyle.none);
        }

        private static void DrawWindow(int id)
        {
            Rect rect = new Rect(0f, 0f, _windowRect.width, _windowRect.height);
            GiltFrameTheme.DrawWindow(rect, _scarecrow != null ? "LINKED SILOS" : "FARM SILO");
            // Build the list at Layout only, so Layout and Repaint see the same rows.
            if (Event.current.type == EventType.Layout)
            {
                BuildRows();
            }

            GUILayout.BeginArea(GiltFrameTheme.Body(rect));
            GUILayout.BeginVertical();
            DrawHeader();
            GUILayout.Space(4f);
            if (Rows.Count == 0)
            {
                // The message depends on the mode: Scarecrow mode names that Scarecrow's own Silo
                // Range, and Silo mode names SiloLinks.MaxRange.
                GUILayout.Label(_scarecrow != null
                    ? "No Farm Silo within this Scarecrow's " + _scarecrow.GetSiloRange().ToString("0") + "m Silo Range. Raise the range or build a Silo closer."
                    : "No Scarecrow within " + SiloLinks.MaxRange.ToString("0") + "m of this Silo is loaded.", GiltFrameTheme.Note);
            }
            else
            {
                // The height shows at most 7 rows: 3 rows give 3 * 30 + 8 = 98, and 10 rows are
                // capped at 7 * 30 + 8 = 218.
                _scroll = GUILayout.BeginScrollView(_scroll, GUILayout.Height(Mathf.Min(MaxVisibleRows, Rows.Count) * RowHeight + 8f));
                foreach (Row row in Rows)
                {
                    DrawRow(row);
                }
                GUILayout.EndScrollView();
            }
            GUILayout.FlexibleSpace();
            GUILayout.BeginHorizontal();
            if (GUILayout.Button(new GUIContent("Unlink all", _scarecrow != null
                ? "Drops every link on this Scarecrow; it goes back to using every unreserved Silo in range."
                : "Frees this Silo from every Scarecrow that linked it; it goes back to being shared."), GiltFrameTheme.Button))
            {
                if (_scarecrow != null)
                {
                    // The trailing true is what separates an unlink-all request from a per-row
                    // request, which passes false there. Scarecrow mode sends no Silo and a zero
                    // position.
                    ScarecrowSettingsRpc.RequestLink(_scarecrow, null, Vector3.zero, false, true);
                }
                else
                {
                    ScarecrowSettingsRpc.RequestLink(null, _silo, _silo.transform.position, false, true);
                }
                SiloLinks.Invalidate();
            }
            if (GUILayout.Button(new GUIContent("Close", "Closes this panel. Esc or Tab closes it too."), GiltFrameTheme.Button))
            {
                Close();
            }
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
            GUILayout.EndArea();
            // Only the top strip (18 plus the theme's title height) starts a drag, so the rows and
            // buttons below it are not caught.
            GUI.DragWindow(new Rect(0f, 0f, rect.width, 18f + GiltFrameTheme.TitleHeight));
            // World-space, not GUI - so done once per frame, at Repaint.
            if (Event.current.type == EventType.Repaint)
            {
                PulseBeams();
            }
        }

        private static void DrawHeader()
        {
            if (_scarecrow != null)
            {
                // The wording switches on whether this Scarecrow holds any links at all.
                GUILayout.Label(_scarecrow.GetSiloLinks().Count > 0
                    ? "Linked: this Scarecrow uses ONLY the Silos marked Linked."
                    : "Automatic: this Scarecrow uses every Silo in range that no Scarecrow has linked. Link one to choose exactly which.", GiltFrameTheme.Note);
            }
            else
            {
                // Called with the Silo's position and Creator. The count left in LinkedScratch
                // picks the Shared or Reserved wording.
                SiloLinks.LinkedScarecrows(_silo.transform.position, _silo.Creator, LinkedScratch);
                GUILayout.Label(LinkedScratch.Count == 0
                    ? "Shared: any nearby Scarecrow without links uses this Silo. Link it to reserve it."
                    : "Reserved: only the " + LinkedScratch.Count + " linked Scarecrow" + (LinkedScratch.Count == 1 ? "" : "s") + " use this Silo.", GiltFrameTheme.Note);
            }
        }

        private static void DrawRow(Row row)
        {
            GUILayout.BeginHorizontal(GUILayout.Height(26f));
            GUILayout.Label(new GUIContent(row.Label, row.Tooltip), GiltFrameTheme.Value, GUILayout.ExpandWidth(true));
            // A linked row can always be unlinked, and an unlinked row only when CanLink is set.
            // GUI.enabled is reset afterwards so later controls are not greyed out.
            GUI.enabled = row.Linked || row.CanLink;
            if (GUILayout.Button(new GUIContent(row.Linked ? "Unlink" : "Link", row.Tooltip), row.Linked ? GiltFrameTheme.Primary : GiltFrameTheme.Button, GUILayout.Width(90f)))
            {
                // !row.Linked makes the button a toggle: a linked row asks to unlink and an
                // unlinked row asks to link.
                ScarecrowSettingsRpc.RequestLink(row.Scarecrow, row.Silo, row.SiloPos, !row.Linked, false);
                SiloLinks.Invalidate();
            }
            GUI.enabled = true;
            GUILayout.EndHorizontal();
        }

        private struct Row
        {
            public string Label;
            public string Tooltip;
            public bool Linked;
            public bool CanLink;
            public ScarecrowController Scarecrow;
            public FarmSilo Silo;
            public Vector3 SiloPos;
        }

        private static void BuildRows()
        {
            Rows.Clear();
            if (_scarecrow != null)
            {
                Vector3 pos = _scarecrow.transform.position;
                List<SiloLink> links = _scarecrow.GetSiloLinks();
                // Links matched by a Silo in range; the rest are listed as missing below.
                HashSet<int> matched = new HashSet<int>();
                foreach (FarmSilo silo in _scarecrow.GetSiloCandidates())
                {
                    Vector3 siloPos = silo.transform.position;
                    // IndexOf gives the link's position in this Scarecrow's list, or a negative
                    // value when no link matches this Silo. That position is what matched records.
                    int linkIndex = SiloLinks.IndexOf(links, silo);
                    if (linkIndex >= 0)
                    {
                        matched.Add(linkIndex);
                    }
                    // Not linked here but linked by another Scarecrow: linking it here shares it.
                    bool reservedByOther = linkIndex < 0 && SiloLinks.IsReserved(silo);
                    // In Scarecrow mode every candidate row has CanLink true, so its button is
                    // always enabled.
                    Rows.Add(new Row
                    {
                        Label = "Silo " + SiloLinks.Where(pos, siloPos) + "  ·  " + Stock(silo) + (linkIndex >= 0 ? "  ·  <color=#8fe08f>linked</color>" : (reservedByOther ? "  ·  reserved by another" : "")),
                        Tooltip = linkIndex >= 0
                            ? "Linked to this Scarecrow. Unlink to stop using it."
                            : (reservedByOther
                                ? "Another Scarecrow has linked this Silo. Linking it here too shares it between them."
                                : "Not linked. Link it to reserve it for this Scarecrow."),
                        Linked = linkIndex >= 0,
                        CanLink = true,
                        Scarecrow = _scarecrow,
                        Silo = silo,
                        SiloPos = siloPos
                    });
                }
                // Links the range scan did not find: the Silo is gone, rebuilt or now beyond
                // the range. Still listed so the player can unlink them.
                for (int i = 0; i < links.Count; i++)
                {
                    // An unmatched link becomes a row with no Silo and CanLink false. Linked true
                    // keeps its Unlink button enabled, and the stored link position is what the
                    // unlink request carries.
                    if (matched.Contains(i))
                    {
                        continue;
                    }
                    Rows.Add(new Row
                    {
                        Label = "Silo " + SiloLinks.Where(pos, links[i].Pos) + "  ·  <color=orange>missing or out of range</color>",
                        Tooltip = "This link points at a Silo that is gone, was rebuilt by someone else, or is beyond the Silo Range. Unlink it, or raise the range.",
                        Linked = true,
                        Scarecrow = _scarecrow,
                        SiloPos = links[i].Pos
                    });
                }
                // Scarecrow mode ends here, and the code below builds Silo-mode rows.
                return;
            }

            Vector3 thisSiloPos = _silo.transform.position;
            float maxRange = SiloLinks.MaxRange;
            List<ScarecrowController> scarecrows = new List<ScarecrowController>();
            foreach (ScarecrowController scarecrow in ScarecrowController.Instances)
            {
                // Destroyed entries and Scarecrows without a ZDO are skipped. Squared distances
                // are compared, so no square root is taken.
                if (scarecrow != null && scarecrow.GetZdo() != null && (scarecrow.transform.position - thisSiloPos).sqrMagnitude <= maxRange * maxRange)
                {
                    scarecrows.Add(scarecrow);
                }
            }
            scarecrows.Sort((a, b) => (a.transform.position - thisSiloPos).sqrMagnitude.CompareTo((b.transform.position - thisSiloPos).sqrMagnitude));
            foreach (ScarecrowController scarecrow in scarecrows)
            {
                bool linked = SiloLinks.IndexOf(scarecrow.GetSiloLinks(), _silo) >= 0;
                float range = scarecrow.GetSiloRange();
                // Two ranges apply. MaxRange decides which Scarecrows are listed, and each
                // Scarecrow's own Silo Range decides CanLink. Example: a Scarecrow 30 away with
                // range 20 is listed but cannot link.
                bool inRange = Vector3.Distance(scarecrow.transform.position, thisSiloPos) <= range;
                string crop = CropRegistry.FindByPiecePrefabName(scarecrow.GetCropPrefabName())?.SeedDisplayName ?? "no crop";
                Rows.Add(new Row
                {
                    Label = "Scarecrow " + SiloLinks.Where(thisSiloPos, scarecrow.transform.position) + "  ·  " + crop + (linked ? "  ·  <color=#8fe08f>linked</color>" : (!inRange ? "  ·  beyond its " + range.ToString("0") + "m range" : "")),
                    Tooltip = linked
                        ? "This Scarecrow is linked to this Silo. Unlink to free the Silo from it (if it was that Scarecrow's last link, it goes back to using every unreserved Silo in range)."
                        : (inRange
                            ? "Link to reserve this Silo for that Scarecrow."
                            : "This Silo is outside that Scarecrow's " + range.ToString("0") + "m Silo Range. Raise its range in its own panel first."),
                    Linked = linked,
                    CanLink = inRange,
                    Scarecrow = scarecrow,
                    Silo = _silo,
                    SiloPos = thisSiloPos
                });
            }
        }

        // The row label: count of items inside, or "empty".
        private static string Stock(FarmSilo silo)
        {
            // A Silo with no container or inventory shows "?".
            Inventory inventory = silo.Container?.GetInventory();
            if (inventory == null)
            {
                return "?";
            }
            int total = 0;
            foreach (ItemDrop.ItemData item in inventory.GetAllItems())
            {
                // Stack sizes are summed, so three stacks of 50 read "150 items".
                total += item.m_stack;
            }
            return total == 0 ? "empty" : total + " item" + (total == 1 ? "" : "s");
        }

        // Shows the link beams while this panel is open.
        private static void PulseBeams()
        {
            // Scarecrow mode pulses that Scarecrow's own beams, and Silo mode pulses one beam per
            // linked row. The caller runs this only on Repaint.
            if (_scarecrow != null)
            {
                _scarecrow.PulseLinkBeams();
                return;
            }
            foreach (Row row in Rows)
            {
                if (row.Linked && row.Scarecrow != null)
                {
                    LinkBeams.Pulse(row.Scarecrow, _silo);
                }
            }
        }
    }
}
