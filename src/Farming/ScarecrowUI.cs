/*
 * Shows and drives a Scarecrow's settings panel in immediate-mode GUI. Open picks the target,
 * restores the saved position from two config settings and shows the radius ring. Draw runs every
 * GUI pass: it closes the panel when vanilla UI appears or the target is gone, draws the window
 * through DrawWindow, and saves a dragged position once the mouse is released. Every control
 * change goes through Send, which builds a complete settings request and fills untouched fields
 * from the Scarecrow's live values. Close saves the position and closes the crop picker, the Silo
 * link panel and the ring, all of which share the static state below.
 */
using System.Collections.Generic;
using System.Linq;
using LetItGrow.SharedUI;
using UnityEngine;

namespace LetItGrow.Farming
{
    /// <summary>
    /// The Scarecrow crop-assignment panel.
    /// </summary>
    public static class ScarecrowUI
    {
        /// <summary>
        /// Draw only renders while this is set; Open sets it and Close clears it.
        /// </summary>
        private static bool _open;
        /// <summary>
        /// Draw calls Close as soon as this compares equal to null, so nothing else in the panel
        /// has to guard against a missing target.
        /// </summary>
        private static ScarecrowController _target;
        // Height is FIXED (and clamped to the screen), never recomputed.
        private const float DesignHeight = 720f;
        /// <summary>
        /// Handed to GiltFrameTheme.EnsureBuilt on every Draw before any themed style is used.
        /// </summary>
        private static readonly Color ThemeGold = new Color(0.800f, 0.620f, 0.260f, 1f);
        /// <summary>
        /// Set when GUI.Window returns a moved rect and cleared only in SavePositionIfMoved, so
        /// each completed drag writes the config at most once.
        /// </summary>
        private static bool _positionDirty;

        /// <summary>
        /// The width stays 440; Open overwrites x and y from the saved settings, and FitToScreen
        /// resets the height.
        /// </summary>
        private static Rect _windowRect = new Rect(20f, 20f, 440f, DesignHeight);

        /// <summary>
        /// Open resets this, so a newly opened Scarecrow starts scrolled to the top.
        /// </summary>
        private static Vector2 _bodyScroll;
        /// <summary>
        /// Built lazily on the first tooltip and reused afterwards, so its texture is created only
        /// once.
        /// </summary>
        private static GUIStyle _tooltipStyle;

        private const string SiloRangeTooltip =
            "How far away a Silo can be for this Scarecrow to use or link it, in meters. Capped by the server's Max Silo Range.";
        /// <summary>
        /// Also serves as the snapping grid in DrawWrappingStepper, so a rotation always lands on a
        /// multiple of 5.
        /// </summary>
        private const float RotationStep = 5f;
        private const string ShapeTooltip =
            "The outline the Scarecrow farms inside, centred on itself. The green line on the ground shows it while this panel is open. Switching shape keeps the size as close as the server's cap allows.";

        /// <summary>True while the panel is showing.</summary>
        public static bool IsOpen => _open;

        /// <summary>Open the panel for a Scarecrow.</summary>
        public static void Open(ScarecrowController target)
        {
            // Another Scarecrow closes the panel first, so the last one's pickers go with it.
            if (_open && _target != target) Close();
            // Reopening for the same Scarecrow skips Close but still resets the scroll position
            // and reloads the saved position.
            _target = target;
            _open = true;
            _bodyScroll = Vector2.zero;
            // Restore the last position this panel was saved at.
            float savedX = ConfigManager.ScarecrowWindowX?.Value ?? -1f;
            float savedY = ConfigManager.ScarecrowWindowY?.Value ?? -1f;
            _windowRect.x = savedX >= 0f ? savedX : 20f;
            _windowRect.y = savedY >= 0f ? savedY : 20f;
            // A position saved on a larger screen is pulled back inside the current one.
            FitToScreen();
            RadiusRing.Show(target);
        }

        /// <summary>Close the panel.</summary>
        public static void Close()
        {
            // The position is saved before the state is cleared, so a drag that ends in a close is
            // still stored.
            SavePositionIfMoved();
            _open = false;
            _target = null;
            // The crop picker and the Silo link panel are sub-panels of this one, so they close
            // with it.
            LetItGrow.UI.InventoryPickerGUI.Close();
            LetItGrow.UI.SiloLinkUI.Close();
            RadiusRing.Hide();
        }

        /// <summary>Draw the panel.</summary>
        public static void Draw()
        {
            // With no local player nothing is drawn, but the open state is kept.
            if (Player.m_localPlayer == null) return;
            // Vanilla's inventory or menu can open on top of the panel - close the panel instead of fighting it.
            CollapseWhenVanillaUiOpens();
            // Checked after CollapseWhenVanillaUiOpens, which may have just closed the panel.
            if (!_open) return;
            if (_target == null) { Close(); return; }

            // The gold theme has to exist before DrawWindow uses any GiltFrameTheme style.
            GiltFrameTheme.EnsureBuilt(ThemeGold);

            // Clamped before drawing so a screen resize since the last frame is applied.
            FitToScreen();
            float leftBefore = _windowRect.x;
            float topBefore = _windowRect.y;
            // GUI.Window returns the rect moved by the GUI.DragWindow call in DrawWindow. The ID
            // is a hash of a fixed string, so it stays stable across frames. The empty style
            // leaves all framing to GiltFrameTheme.
            _windowRect = GUI.Window("LetItGrow_ScarecrowUI".GetHashCode(), _windowRect, DrawWindow, GUIContent.none, GUIStyle.none);
            // A changed corner means a drag happened. Clamping again stops the panel at the screen
            // edge, and the position is marked for saving.
            if (_windowRect.x != leftBefore || _windowRect.y != topBefore)
            {
                FitToScreen();
                _positionDirty = true;
            }
            // Held off while the mouse is down so the position is only saved on release.
            if (_positionDirty && !Input.GetMouseButton(0))
                SavePositionIfMoved();
            // The crop picker is repositioned every frame so it moves with the panel while it is
            // dragged.
            LetItGrow.UI.InventoryPickerGUI.FollowAnchor(_windowRect);
        }

        // Never taller than the design height, and never taller than the screen;
        // the position is confined with the real height.
        private static void FitToScreen()
        {
            // The height is 720 capped by the screen, but never under 200. For example, a 600 px
            // screen gives 600, and a 150 px screen gives 200.
            _windowRect.height = Mathf.Min(DesignHeight, Mathf.Max(200f, Screen.height));
            // Max(0, …) keeps the clamp range valid on a screen narrower than the panel; at a
            // width of 400 the range is [0, 0], so x becomes 0.
            _windowRect.x = Mathf.Clamp(_windowRect.x, 0f, Mathf.Max(0f, Screen.width - _windowRect.width));
            _windowRect.y = Mathf.Clamp(_windowRect.y, 0f, Mathf.Max(0f, Screen.height - _windowRect.height));
        }

        // Saves the panel position once it has been moved.
        private static void SavePositionIfMoved()
        {
            // Without a drag nothing is written.
            if (!_positionDirty)
                return;
            // Cleared before the null check, so missing settings do not cause a retry on every
            // frame.
            _positionDirty = false;
            // Two bound settings rather than one packed string.
            if (ConfigManager.ScarecrowWindowX == null || ConfigManager.ScarecrowWindowY == null)
                return;
            // Rounded to whole pixels, and a setting is written only when the value differs, so an
            // unchanged position does not assign the config entry.
            float x = Mathf.Round(_windowRect.x);
            float y = Mathf.Round(_windowRect.y);
            if (ConfigManager.ScarecrowWindowX.Value != x)
                ConfigManager.ScarecrowWindowX.Value = x;
            if (ConfigManager.ScarecrowWindowY.Value != y)
                ConfigManager.ScarecrowWindowY.Value = y;
        }

        /// <summary>Closes the panel when vanilla's inventory or menu becomes visible.</summary>
        private static void CollapseWhenVanillaUiOpens()
        {
            if (!_open)
                return;
            // Runs at the start of every Draw, so the panel closes on the first frame either
            // vanilla screen is visible.
            if (InventoryGui.IsVisible() || Menu.IsVisible())
                Close();
        }

        /// <summary>Draw the panel's content (called inside GUI.Window).</summary>
        private static void DrawWindow(int id)
        {
            // The rect uses window-local coordinates because GUI.Window draws its content relative
            // to the window's corner.
            Rect rect = new Rect(0f, 0f, _windowRect.width, _windowRect.height);
            GiltFrameTheme.DrawWindow(rect, "SCARECROW");
            Rect body = GiltFrameTheme.Body(rect);
            GUILayout.BeginArea(body);
            GUILayout.BeginVertical();

            // Close is pinned under the body, always visible. Everything scrolls above it.
            float closeHeight = GiltFrameTheme.Button.CalcHeight(new GUIContent("Close"), body.width) + 8f;
            // Height-limited so over-tall content scrolls INSIDE the panel instead of being clipped.
            _bodyScroll = GUILayout.BeginScrollView(_bodyScroll, false, false,
                GUIStyle.none, GUI.skin.verticalScrollbar, GUIStyle.none,
                GUILayout.Height(Mathf.Max(40f, body.height - closeHeight)));
            // Fetched once per call and reused for the status label, the beams and the seed count,
            // so the three always agree.
            List<FarmSilo> silos = _target.GetSilosInRange();
            // IMGUI also calls DrawWindow for layout and input events, so the beams are pulsed
            // only once per visible frame.
            if (Event.current.type == EventType.Repaint)
                _target.PulseLinkBeams(silos);
            // Having any link switches the status text and tooltip from the automatic range
            // wording to the linked-only wording.
            bool linked = _target.GetSiloLinks().Count > 0;
            float siloRange = _target.GetSiloRange();
            // There are three cases. With no Silos the reason comes from DescribeNoSilo, and
            // otherwise the count is labelled "linked" or "in range".
            Label(silos.Count == 0
                      ? "Farm Silos: none (" + _target.DescribeNoSilo() + ")"
                      : linked
                          ? $"Farm Silos: {silos.Count} linked"
                          : $"Farm Silos: {silos.Count} in range",
                  linked
                      ? "This Scarecrow uses ONLY its linked Silos (the beams show which). "
                      + "Seeds are drawn from and harvests stored in the nearest one with room. "
                      + "Use 'Link Silos' to change them."
                      : $"Automatic: every Farm Silo within {siloRange:0}m is used, except Silos "
                      + "another Scarecrow has linked (those are reserved for it). Seeds are drawn "
                      + "from and harvests stored in the nearest one with room. Link specific Silos "
                      + "to choose exactly which ones.");
            // Both on ONE row: "Silo Range [-][+]", then "Link Silos".
            GUILayout.BeginHorizontal();
            // The fixed width keeps the – and + buttons in the same place as the number of digits
            // changes.
            GUILayout.Label(new GUIContent($"Silo Range: {siloRange:0}m", SiloRangeTooltip),
                            GiltFrameTheme.Value, GUILayout.Width(140f));
            // The range is rounded before stepping, then clamped to [2, SiloLinks.MaxRange]. For
            // example, 7.6 becomes 8 and then 7.
            if (GUILayout.Button(new GUIContent("-", SiloRangeTooltip), GiltFrameTheme.Button, GUILayout.Width(30f)))
                Send(siloRange: Mathf.Clamp(Mathf.Round(siloRange) - 1f, 2f, SiloLinks.MaxRange));
            if (GUILayout.Button(new GUIContent("+", SiloRangeTooltip), GiltFrameTheme.Button, GUILayout.Width(30f)))
                Send(siloRange: Mathf.Clamp(Mathf.Round(siloRange) + 1f, 2f, SiloLinks.MaxRange));
            // The window rect is passed along with the target when the Silo link panel opens.
            if (GUILayout.Button(new GUIContent("Link Silos",
                    "Choose exactly which Silos this Scarecrow uses. A linked Silo is reserved: " +
                    "only the Scarecrows linked to it use it."),
                    GiltFrameTheme.Button))
                LetItGrow.UI.SiloLinkUI.OpenForScarecrow(_target, _windowRect);
            GUILayout.EndHorizontal();
            // Only shown while the target reports its Silos as full.
            if (_target.IsSiloFull())
                Label("<color=orange>Silos full - harvest paused.</color> Mature crops stay in the ground until there is room.",
                      "The farm never drops produce on the floor: when no Silo in range can take "
                      + "a crop's yield, that crop is left standing and picked the moment a Silo "
                      + "has space. Empty a Silo or place another one nearby to resume.");

            // What this Scarecrow is set to plant, with how its harvest feeds the next planting.
            GUILayout.Space(6f);
            // An empty prefab name means no crop is assigned and skips the registry lookup.
            string cropPrefab = _target.GetCropPrefabName();
            CropInfo assignedCrop = string.IsNullOrEmpty(cropPrefab) ? null : CropRegistry.FindByPiecePrefabName(cropPrefab);
            // The stock count is added only when the crop is known and at least one Silo is in
            // range; otherwise the suffix is empty.
            string counted = assignedCrop != null && silos.Count > 0
                ? $"  ({ScarecrowController.CountInSilos(silos, assignedCrop.SeedItemName)} in Silos)"
                : "";
            // A prefab the registry does not know still gets a readable name through
            // LocalizedCropName.
            Label(assignedCrop != null
                      ? "Crop: " + assignedCrop.SeedDisplayName + counted
                      : string.IsNullOrEmpty(cropPrefab)
                          ? "Crop: none"
                          : "Crop: " + LocalizedCropName(cropPrefab),
                  "What this Scarecrow replants. Stock the matching seed in the linked "
                  + "Silo - the picker names the exact item to stock.");
            // Ratio and regrowth details exist only for crops found in the registry.
            if (assignedCrop != null)
            {
                Label("   " + assignedCrop.RatioText,
                      assignedCrop.RegrowsInPlace
                          ? "Once grown it stays in the ground and regrows after each harvest. "
                          + "Seeds are only spent on empty spots."
                          : assignedCrop.SelfSustaining
                              ? "This crop harvests back into the same item it costs to plant, so the "
                                + "Silo refills itself - stock it once and leave it."
                              : "This crop does NOT harvest back into its own seed, so the Silo will "
                                + "run down and need restocking by hand.");
            }
            // Button returns true only on the click event, so the picker opens once per click.
            if (Button("Assign Crop",
                       "Pick which crop to replant. Lists every plantable crop with its "
                       + "seed-to-harvest ratio; self-sustaining ones are listed first."))
                OpenCropPicker();

            // The checkbox turns THIS Scarecrow's own farming on or off. The server owns the
            // setting, so the panel reads it back rather than assuming the toggle took.
            GUILayout.Space(6f);
            // The checkbox shows the live value, so an unapplied change reverts to it on the next
            // frame.
            bool enabled = _target.IsEnabled();
            bool toggled = GUILayout.Toggle(enabled, new GUIContent("Enabled",
                "Turns this one Scarecrow's automation on or off, without affecting any other. " +
                "Applied by the server - only the Scarecrow's builder or an admin may change settings."));
            // A request is sent only when the user actually flips the box.
            if (toggled != enabled)
                Send(enabled: toggled);

            GUILayout.Space(6f);
            // Shape, size and rotation controls are drawn here.
            DrawAreaControls();

            // Planting: how many seeds a plant spends, and how many the Silos keep held back.
            DrawStepper("Seeds/Plant", _target.GetSeedsPerPlant(), 1f, 20f, 1f,
                "How many seeds to take from the Silos per plant. Leave at 1 unless you want planting to " +
                "cost extra.",
                v => Send(seedsPerPlant: (int)v));
            // The stepper works in floats, so the value is cast back to int for the request.
            DrawStepper("Min Reserve", _target.GetMinReserve(), 0f, 200f, 1f,
                "Seeds the Scarecrow will never spend, so a stock you're saving isn't planted away. " +
                "0 means it may use everything.",
                v => Send(minReserve: (int)v));

            // Seed loop: only shown when the assigned crop has a partner crop.
            CropInfo partner = CropRegistry.FindPartner(assignedCrop);
            // The seed-loop rows are drawn only when the registry returns a partner for the
            // assigned crop.
            if (partner != null)
            {
                // The break-even value only feeds the text and tooltips here; it does not limit
                // the stepper.
                int breakEven = CropRegistry.BreakEvenRatio(assignedCrop, partner);
                // A ratio of 0 is shown with an "(off)" suffix on the stepper label.
                int ratio = _target.GetSeedRatio();
                Label($"   Seed loop: 1 {partner.SeedDisplayName} -> {partner.HarvestAmount} {assignedCrop.SeedDisplayName}",
                      $"Some of the harvest can be replanted to grow new seeds, closing the loop. " +
                      $"At a ratio of {breakEven} or less the farm fully sustains itself.");
                DrawStepper("Seed Ratio" + (ratio == 0 ? " (off)" : ""), ratio, 0f, 20f, 1f,
                    $"Plants 1 seed-making '{partner.SeedDisplayName}' for every N " +
                    $"'{assignedCrop.SeedDisplayName}'. " +
                    $"{breakEven} or less keeps the Silos' seeds from ever running out; 0 disables " +
                    "the loop. When seeds DO run out and the loop is on, harvest stock is replanted " +
                    "for seeds automatically.",
                    v => Send(seedRatio: (int)v));
            }

            // Closes the height-limited scroll view, so the Close button below sits outside it and
            // stays visible.
            GUILayout.EndScrollView();
            // Pushes the Close button to the bottom of the body area.
            GUILayout.FlexibleSpace();
            // The rest of this method does not read _target, so closing mid-draw is harmless.
            if (Button("Close", "Closes this panel. Esc or Tab closes it too. Drag the panel by any empty part to move it; it opens there next time."))
                Close();

            // Each End call matches a Begin above; a mismatch makes IMGUI throw layout errors.
            GUILayout.EndVertical();
            GUILayout.EndArea();

            // Drawn after the layout area ends, so the tooltip paints over the content and uses
            // full window coordinates.
            DrawFloatingTooltip(rect);
            // Drag the panel by any empty part of its surface.
            GUI.DragWindow(new Rect(0f, 0f, rect.width, rect.height));
        }

        /// <summary>
        /// GUI.tooltip drawn by hand, clamped inside the window.
        /// </summary>
        private static void DrawFloatingTooltip(Rect win)
        {
            // GUI.tooltip holds the tooltip of the control under the mouse and is empty otherwise.
            if (string.IsNullOrEmpty(GUI.tooltip))
                return;

            // A 1×1 dark texture is used as the tooltip background and kept for later frames.
            if (_tooltipStyle == null)
            {
                Texture2D ink = new Texture2D(1, 1);
                ink.SetPixel(0, 0, new Color(0.10f, 0.08f, 0.05f, 0.97f));
                ink.Apply();
                _tooltipStyle = new GUIStyle(GiltFrameTheme.Note)
                {
                    wordWrap = true,
                    padding = new RectOffset(9, 9, 7, 7),
                    normal = { background = ink, textColor = new Color(0.92f, 0.87f, 0.74f, 1f) },
                };
            }

            GUIContent content = new GUIContent(GUI.tooltip);
            // The width is 280 at most, with a 24 px margin on narrow windows; a 440 px window
            // gives 280.
            float width = Mathf.Min(280f, win.width - 24f);
            float height = _tooltipStyle.CalcHeight(content, width);

            Vector2 mouse = Event.current.mousePosition;
            // The tooltip starts below and to the right of the cursor. If it overflows right, it
            // shifts left to fit within an 8 px margin. For example, mouse x 300 gives xMax 596 >
            // 432, so x becomes max(8, 152) = 152. If it overflows the bottom, it flips above the
            // cursor.
            Rect rect = new Rect(mouse.x + 16f, mouse.y + 24f, width, height);
            if (rect.xMax > win.width - 8f)
                rect.x = Mathf.Max(8f, (win.width - 8f) - width);
            if (rect.yMax > win.height - 8f)
                rect.y = mouse.y - height - 10f;

            // Drawn with the cached style so the tooltip text wraps within the computed width.
            GUI.Label(rect, content, _tooltipStyle);
        }

        /// <summary>
        /// Raise a settings request. Null fields keep the Scarecrow's live value.
        /// </summary>
        private static void Send(string crop = null, bool? enabled = null, FarmShape? shape = null,
                                 float? halfX = null, float? halfZ = null, float? yaw = null,
                                 float? siloRange = null, int? seedsPerPlant = null, int? minReserve = null,
                                 int? seedRatio = null)
        {
            // The area is read once so the shape, size and yaw fallbacks come from the same
            // snapshot.
            FarmArea current = _target.GetArea();
            // Every field is always sent, so one change leaves the others at their current values.
            // The Silo range is the exception: it sends -1 instead of the live range when not
            // given.
            ScarecrowSettingsRpc.Request(_target, crop ?? _target.GetCropPrefabName(),
                enabled ?? _target.IsEnabled(),
                shape ?? current.Shape,
                halfX ?? current.HalfX, halfZ ?? current.HalfZ, yaw ?? current.Yaw,
                siloRange ?? -1f,
                seedsPerPlant ?? _target.GetSeedsPerPlant(), minReserve ?? _target.GetMinReserve(),
                seedRatio ?? _target.GetSeedRatio());
        }

        // ---- helpers ----
        private static void Label(string text, string tooltip) =>
            GUILayout.Label(new GUIContent(text, tooltip), GiltFrameTheme.Value);
        /// <summary>
        /// Returns true only on the frame the button is clicked.
        /// </summary>
        private static bool Button(string text, string tooltip) =>
            GUILayout.Button(new GUIContent(text, tooltip), GiltFrameTheme.Button);

        /// <summary>
        /// The value is shown with at most one decimal. Each click steps the value and clamps it to
        /// [min, max], and set is called even when clamping returns the same value. For example,
        /// Seeds/Plant at 1 with – clamps to 1 and still sends a request.
        /// </summary>
        private static void DrawStepper(string label, float value, float min, float max, float step, string tooltip, System.Action<float> set)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(new GUIContent($"{label}: {value:0.#}", tooltip), GiltFrameTheme.Value, GUILayout.Width(180f));
            if (GUILayout.Button(new GUIContent("-", tooltip), GiltFrameTheme.Button, GUILayout.Width(30f)))
                set(Mathf.Clamp(value - step, min, max));
            if (GUILayout.Button(new GUIContent("+", tooltip), GiltFrameTheme.Button, GUILayout.Width(30f)))
                set(Mathf.Clamp(value + step, min, max));
            GUILayout.EndHorizontal();
        }

        private static void DrawAreaControls()
        {
            // Read once so every control in this section uses the same area values.
            FarmArea area = _target.GetArea();
            // The panel caps the size at the server's Max Scan Radius.
            float cap = ConfigManager.MaxScanRadius.Value;

            // The shapes (Circle / Square / Rectangle), one per button.
            GUILayout.BeginHorizontal();
            // Each shape button highlights itself when it matches the area's current shape.
            DrawShapeButton(area, FarmShape.Circle, "Circle");
            DrawShapeButton(area, FarmShape.Square, "Square");
            DrawShapeButton(area, FarmShape.Rectangle, "Rectangle");
            GUILayout.EndHorizontal();

            // One size control per shape.
            switch (area.Shape)
            {
                // For a circle, HalfX is the radius, stepped from 1 up to the scan-radius cap.
                case FarmShape.Circle:
                    DrawStepper("Radius", area.HalfX, 1f, cap, 1f,
                        "How far out from the Scarecrow to harvest and replant, in meters. Only cultivated ground inside this circle is used.",
                        v => Send(halfX: v));
                    break;
                // The side is twice HalfX. Its cap keeps the corner at the scan radius: with a cap
                // of 30, 30 / √2 × 2 ≈ 42.43, which Top floors to 42. The chosen side is halved
                // back to HalfX.
                case FarmShape.Square:
                    DrawStepper("Side", area.HalfX * 2f, 1f,
                        Top(cap / Mathf.Sqrt(2f) * 2f, area.HalfX * 2f), 1f,
                        "Width of the square field in meters, centred on the Scarecrow. Only cultivated ground inside the square is used.",
                        v => Send(halfX: v / 2f));
                    break;
                // Each side's limit is FarmArea.MaxHalfFor applied to the other half and the cap,
                // doubled to a full length.
                default: // Rectangle: width and length, capped together by the corner radius.
                    DrawStepper("Width", area.HalfX * 2f, 1f,
                        Top(FarmArea.MaxHalfFor(area.HalfZ, cap) * 2f, area.HalfX * 2f), 1f,
                        "Width of the field in meters, side to side, centred on the Scarecrow. Width and length share one cap: the farther corner may be at most the server's Max Scan Radius from the Scarecrow.",
                        v => Send(halfX: v / 2f));
                    DrawStepper("Length", area.HalfZ * 2f, 1f,
                        Top(FarmArea.MaxHalfFor(area.HalfX, cap) * 2f, area.HalfZ * 2f), 1f,
                        "Length of the field in meters, front to back, centred on the Scarecrow. Width and length share one cap: the farther corner may be at most the server's Max Scan Radius from the Scarecrow.",
                        v => Send(halfZ: v / 2f));
                    break;
            }
            // Rotation is hidden for circles, which look the same at any yaw.
            if (area.Shape != FarmShape.Circle)
            {
                // The field turns around the Scarecrow in 5° steps; a square repeats every
                // 90°, so the rotation wraps at the shape's period.
                float period = area.Shape == FarmShape.Square ? 90f : 180f;
                // The wrap period is 90° for a square and 180° for a rectangle.
                DrawWrappingStepper("Rotation", area.Yaw, RotationStep, period,
                    "Turns the field around the Scarecrow, in 5 degree steps, so it can line up with " +
                    "your fences. The planting rows turn with it.",
                    v => Send(yaw: v));
            }
            // Shows the area's OuterRadius next to the cap it is measured against.
            Label($"   Reaches {area.OuterRadius:0.#}m at its farthest (server cap {cap:0}m)",
                  "Distance from the Scarecrow to the farthest point of the field - a circle's edge or " +
                  "a box's corner. The server's Max Scan Radius caps this, not the side length, so a square " +
                  "tops out at about 1.41x the cap across.");
        }

        private static void DrawShapeButton(FarmArea area, FarmShape shape, string label)
        {
            // Clicking the current shape does nothing; only a different shape sends a request.
            bool current = area.Shape == shape;
            if (GUILayout.Button(new GUIContent(label, ShapeTooltip), current ? GiltFrameTheme.Primary : GiltFrameTheme.Button)
                && !current)
            {
                // Circle: keep the outer radius as the new radius.
                if (shape == FarmShape.Circle)
                    Send(shape: shape, halfX: area.OuterRadius);
                else
                    Send(shape: shape);
            }
        }
        /// <summary>
        /// The stepper maximum is the exact cap floored, with a 0.001 tolerance so 41.9999 counts
        /// as 42, and never below 1. It is also never below the current value: a field already
        /// larger than a new cap keeps its size as the maximum, so + does nothing but – still
        /// works.
        /// </summary>
        private static float Top(float exact, float current) =>
            Mathf.Max(current, Mathf.Max(1f, Mathf.Floor(exact + 0.001f)));

        /// <summary>
        /// The value is snapped to the step grid and then wrapped into [0, period). For a square,
        /// 87 plus 5 gives round(18.4) × 5 = 90, which wraps to 0. For a rectangle, 0 minus 5 wraps
        /// to 175.
        /// </summary>
        private static void DrawWrappingStepper(string label, float value, float step, float period,
                                                string tooltip, System.Action<float> set)
        {
            GUILayout.BeginHorizontal();
            // The label shows whole degrees.
            GUILayout.Label(new GUIContent($"{label}: {value:0}°", tooltip), GiltFrameTheme.Value, GUILayout.Width(180f));
            if (GUILayout.Button(new GUIContent("-", tooltip), GiltFrameTheme.Button, GUILayout.Width(30f)))
                set(Mathf.Repeat(Mathf.Round((value - step) / step) * step, period));
            if (GUILayout.Button(new GUIContent("+", tooltip), GiltFrameTheme.Button, GUILayout.Width(30f)))
                set(Mathf.Repeat(Mathf.Round((value + step) / step) * step, period));
            GUILayout.EndHorizontal();
        }

        private static void Message(string text)
        {
            // The null-conditional skips the message when no MessageHud instance exists.
            MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center, text, 0, null, false, true);
        }

        // Lists only crops whose seed is stocked in a Silo in range, best-ranked first.
        private static void OpenCropPicker()
        {
            // Called before CropRegistry.Crops is read for the list.
            CropRegistry.Invalidate();
            // The Silos are queried again at click time instead of reusing DrawWindow's list.
            List<FarmSilo> silos = _target.GetSilosInRange();
            // Each crop is paired with its stock count and dropped if none is stocked. The rest
            // are ordered by Rank, then name. Each entry carries the piece prefab name as its
            // payload.
            List<(string, object)> options = CropRegistry.Crops.Values
                .Select(c => (crop: c, stocked: ScarecrowController.CountInSilos(silos, c.SeedItemName)))
                .Where(r => r.stocked > 0)
                .OrderBy(r => r.crop.Rank)
                .ThenBy(r => r.crop.SeedDisplayName)
                .Select(r => ($"{r.crop.SeedDisplayName}  [{r.stocked} in Silos]  ({r.crop.RatioText})",
                              (object)r.crop.PiecePrefab.name))
                .ToList();
            // The title has three cases: options exist, no Silo is in range (with its reason), or
            // Silos exist but hold no plantable seed.
            string title = options.Count > 0
                ? "Pick a crop  -  only seeds stocked in a Silo are shown"
                : silos.Count == 0
                    ? "No Silo to draw from - " + _target.DescribeNoSilo()
                    : "Nothing plantable stocked - put seeds in a Silo in range first";
            // The picker hands back the payload chosen in the option list, which is the prefab
            // name string.
            LetItGrow.UI.InventoryPickerGUI.Open(title, options, _windowRect, picked =>
            {
                string prefabName = (string)picked;
                // The request is sent before the lookup, so it goes out even if the registry no
                // longer knows the crop.
                Send(crop: prefabName);
                CropInfo crop = CropRegistry.FindByPiecePrefabName(prefabName);
                // An unknown crop still gets assigned, but no confirmation message is shown.
                if (crop == null)
                    return;
                Message(crop.RegrowsInPlace
                    ? "Crop set: " + crop.SeedDisplayName + ". Each one stays and regrows - stock the Silo to fill the field."
                    : crop.SelfSustaining
                        ? "Crop set: " + crop.SeedDisplayName + ". Self-sustaining - stock the Silo once to start it off."
                        : "Crop set: " + crop.SeedDisplayName + ". Stock '" + crop.SeedDisplayName + "' in the Silo; it harvests into "
                          + (crop.IsHarvestable ? crop.HarvestDisplayName : "nothing pickable") + ", so it will need restocking.");
            });
        }

        /// <summary>
        /// Falls back to the raw prefab name when there is no prefab, no Piece component or an
        /// empty m_name; otherwise the localized piece name is returned.
        /// </summary>
        private static string LocalizedCropName(string prefabName)
        {
            GameObject prefab = CropRegistry.FindPiecePrefab(prefabName);
            Piece piece = prefab != null ? prefab.GetComponent<Piece>() : null;
            if (piece == null || string.IsNullOrEmpty(piece.m_name))
                return prefabName;
            return Localization.instance.Localize(piece.m_name);
        }
    }
}
