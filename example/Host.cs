// The host's part of the game: BepInEx's loader, the game's start and a player at the keyboard.
// It runs the stand-in world (stubs/) with the plugin in it and turns each command line into the
// input a player or server operator would give, printing what they would see.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Create one Host per run and call Start before Execute. Each Execute turns one command line
    /// into calls on the world and usually runs a frame afterwards. Running goes false only through
    /// the quit command.
    /// </summary>
    public sealed class Host
    {
        /// <summary>
        /// Receives every output line: the host's own replies and the tagged text forwarded from
        /// the world events hooked up in Start.
        /// </summary>
        private readonly Action<string> _print;
        /// <summary>
        /// Set in Start from Chainloader.LoadPlugin. SetConfig reads its Config and Quit destroys
        /// it, so both need Start to have run first.
        /// </summary>
        private BaseUnityPlugin _plugin;
        private bool _dedicated;

        /// <summary>
        /// True from the end of Start until Quit, so a driver can stop feeding lines once it turns
        /// false.
        /// </summary>
        public bool Running { get; private set; }

        public Host(Action<string> print)
        {
            _print = print;
        }

        /// <summary>Options: --dedicated, --config DIR, --modded-pickable NAME.</summary>
        public void Start(string[] args)
        {
            // An option that takes a value reads the next argument and skips it with ++i. If that
            // option is the last argument, args[++i] throws IndexOutOfRangeException. Any unknown
            // word throws ArgumentException before anything is hooked up or loaded.
            string moddedPickable = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--dedicated": _dedicated = true; break;
                    // Resolved against the current working directory at this moment, so later
                    // config file access does not depend on it changing.
                    case "--config": Paths.ConfigPath = Path.GetFullPath(args[++i]); break;
                    case "--modded-pickable": moddedPickable = args[++i]; break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            // BepInEx keeps each plugin's config file under Paths.ConfigPath, so the folder must
            // exist before the plugin is loaded.
            Directory.CreateDirectory(Paths.ConfigPath);
            // All subscriptions are made before the plugin loads and the world starts, so messages
            // raised during loading are printed too. Each source gets its own bracketed tag.
            ManualLogSource.Logged += _print;
            MessageHud.Shown += text => _print("[hud] " + text);
            Hud.StaminaFlashed += () => _print("[hud] (the stamina bar flashes empty)");
            Terminal.Printed += text => _print("[console] " + text);
            ZRoutedRpc.SentToRemote += text => _print("[net] " + text);
            UnityEngine.Debug.Logged += (type, text) =>
            {
                // Plain Log messages from Unity are dropped; only warnings, errors, asserts and
                // exceptions reach the output.
                if (type != LogType.Log) _print("[Unity " + type + "] " + text);
            };
            if (_dedicated)
            {
                // Both values are set before the plugin loads and the world starts, so any
                // start-up code reading them sees a headless server.
                SystemInfo.graphicsDeviceType = UnityEngine.Rendering.GraphicsDeviceType.Null;
                Application.isBatchMode = true;
            }

            // BepInEx loads the plugin before the game's scenes start.
            _plugin = Chainloader.LoadPlugin(typeof(LetItGrow.Plugin));
            if (moddedPickable != null)
            {
                ModdedPickable.Register(moddedPickable);
            }
            World.Start(_dedicated);
            // One frame runs before Running becomes true, so work queued during start-up is done
            // before the first command.
            EngineLoop.Frame();
            Running = true;
        }

        public void Execute(string line)
        {
            // After trimming, blank lines and lines starting with # do nothing, so a command
            // script can hold comments.
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return;
            }
            // Only spaces separate words; a tab stays inside a word.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // This works because the trimmed line begins with words[0]. Example: "console  spawn
            // Boar 3" gives rest "spawn Boar 3", with its inner spacing kept for multi-word
            // arguments.
            string rest = line.Substring(words[0].Length).Trim();
            try
            {
                Run(words, rest);
            }
            catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException || ex is ArgumentException)
            {
                _print("[host] cannot do '" + line + "': " + ex.Message);
            }
        }

        /// <summary>
        /// Invariant culture makes "1.5" mean one and a half under any machine locale. Text that is
        /// not a number throws FormatException, which Execute reports.
        /// </summary>
        private static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>
        /// Null on a dedicated server. PlayerCommand refuses in that case, while Objects and Ghosts
        /// measure from the world origin instead.
        /// </summary>
        private Player Me => Player.m_localPlayer;

        /// <summary>
        /// Commands that end with break get one frame after their effect so the result is
        /// processed. Those that return skip it: wait runs time itself, quit stops, and the screen,
        /// objects and ghosts reports leave the world where it was.
        /// </summary>
        private void Run(string[] w, string rest)
        {
            switch (w[0])
            {
                case "wait":
                    EngineLoop.Run(F(w[1]));
                    return;
                case "quit":
                    Quit();
                    return;
                case "console":
                    // Gets rest rather than single words, so console commands with several
                    // arguments pass through whole.
                    Console.instance.TryRunCommand(rest);
                    break;
                case "config":
                    SetConfig(rest);
                    break;
                case "peer":
                    Peer(w);
                    break;
                case "cultivate":
                    // The two numbers are world x and z, with y left at 0; the third is passed on
                    // unchanged.
                    TerrainComp.Cultivate(new Vector3(F(w[1]), 0f, F(w[2])), F(w[3]));
                    break;
                case "key":
                    // Key names match KeyCode members ignoring case, so "key e" presses KeyCode.E.
                    // An unknown name throws ArgumentException, which Execute reports.
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true));
                    break;
                case "scroll":
                    Input.Scroll(F(w[1]));
                    break;
                case "click":
                    GUI.PendingClick = rest;
                    // The click is queued and a frame runs so the GUI can consume it before the
                    // result is read. A result starting with "clicked" counts as success and
                    // prints nothing. Run still adds its usual frame after the break.
                    EngineLoop.Frame();
                    if (GUI.LastClickResult != null && !GUI.LastClickResult.StartsWith("clicked"))
                    {
                        _print("[host] " + GUI.LastClickResult);
                    }
                    break;
                case "point":
                    GUI.PointAt = rest;
                    // The tooltip is read after a frame, because the pointing only takes effect
                    // when the GUI is drawn.
                    EngineLoop.Frame();
                    _print("[tooltip] " + GUI.tooltip);
                    break;
                case "drag":
                    // Only stored here; the frame Run runs after the break is the first one that
                    // can use it.
                    GUI.PendingDrag = new Vector2(F(w[1]), F(w[2]));
                    break;
                case "screen":
                    Screen();
                    return;
                case "objects":
                    Objects(F(w[1]));
                    return;
                case "ghosts":
                    Ghosts(F(w[1]));
                    return;
                default:
                    PlayerCommand(w, rest);
                    break;
            }
            EngineLoop.Frame();
        }

        private void PlayerCommand(string[] w, string rest)
        {
            // Every word Run does not know ends up here. On a dedicated server, even a misspelt
            // command gets this reply rather than "unknown command".
            if (Me == null)
            {
                _print("[host] no local player (dedicated server)");
                return;
            }
            switch (w[0])
            {
                case "at": Me.HostMoveTo(F(w[1]), F(w[2])); break;
                case "look": Me.HostLookAt(F(w[1]), F(w[2])); break;
                case "give":
                    // give NAME [COUNT] defaults COUNT to 1. A non-numeric count throws
                    // FormatException, which Execute reports.
                    if (!Me.HostGive(w[1], w.Length > 2 ? int.Parse(w[2]) : 1)) _print("[host] could not give " + rest);
                    break;
                case "equip":
                    if (!Me.HostEquip(w[1])) _print("[host] could not equip " + w[1]);
                    break;
                case "select":
                    if (!Me.HostSelectPiece(w[1])) _print("[host] no piece " + w[1] + " in the held tool's table");
                    break;
                case "place": Me.HostPlace(); break;
                case "remove": Me.HostRemove(); break;
                // Only a second word of exactly "alt" selects the alternative use; anything else
                // is a normal use.
                case "use": Me.HostUse(w.Length > 1 && w[1] == "alt"); break;
                case "close":
                    GameUi.CloseAll();
                    break;
                case "put":
                case "take":
                    // The printed number is the count returned by HostPut or HostTake, not the
                    // requested n.
                    int n = w.Length > 2 ? int.Parse(w[2]) : 1;
                    int moved = w[0] == "put" ? InventoryGui.instance.HostPut(w[1], n) : InventoryGui.instance.HostTake(w[1], n);
                    _print("[host] " + (w[0] == "put" ? "put " : "took ") + moved + " " + w[1]);
                    break;
                case "hover":
                    // A frame runs before the hover text is read, so it reflects the last move or
                    // look. Control then returns to Run, which runs its usual frame as well.
                    EngineLoop.Frame();
                    // Rich-text tags style the text; the player sees only the text.
                    string hover = Localization.instance.Localize(Me.HostHoverText());
                    // Example: "<b>Pick</b>\nBlueberries" prints as "Pick | Blueberries", keeping
                    // the text on one output line.
                    _print("[hover] " + System.Text.RegularExpressions.Regex.Replace(hover, "<[^>]*>", "").Replace("\n", " | "));
                    return;
                case "inventory":
                    PrintItems("inventory", Me.GetInventory());
                    return;
                case "contents":
                    // An open container panel takes priority. Otherwise the hovered object and its
                    // parents are searched for a Container.
                    Container container = InventoryGui.instance?.m_currentContainer
                        ?? (Me.m_hovering != null ? Me.m_hovering.GetComponentInParent<Container>() : null);
                    if (container == null) _print("[host] no container looked at");
                    else PrintItems("contents", container.GetInventory());
                    return;
                default:
                    _print("[host] unknown command " + w[0]);
                    return;
            }
        }

        private void PrintItems(string what, Inventory inventory)
        {
            // Stacks are merged by their drop prefab's name, or the shared item name when there is
            // no drop prefab, and their counts are summed. Two stacks of 50 Wood print as "Wood
            // x100".
            var items = inventory.GetAllItems()
                .GroupBy(i => i.m_dropPrefab != null ? i.m_dropPrefab.name : i.m_shared.m_name)
                .Select(g => g.Key + " x" + g.Sum(i => i.m_stack));
            _print("[" + what + "] " + inventory.GetWidth() + "x" + inventory.GetHeight() + ": " + string.Join(", ", items));
        }

        /// <summary>
        /// Expects "config KEY = VALUE"; the value may contain spaces. The key is matched against a
        /// setting's Key alone, ignoring its section, and the first match wins when two sections
        /// share a key.
        /// </summary>
        private void SetConfig(string rest)
        {
            int eq = rest.IndexOf('=');
            string key = rest.Substring(0, eq).Trim();
            string value = rest.Substring(eq + 1).Trim();
            ConfigEntryBase entry = _plugin.Config.Keys.Where(d => d.Key == key).Select(d => _plugin.Config[d]).FirstOrDefault();
            if (entry == null)
            {
                _print("[host] no setting " + key);
                return;
            }
            // The text is parsed as the setting's own type, then echoed in stored form. For a bool
            // setting, "TRUE" goes through bool.Parse and prints as "true".
            entry.BoxedValue = TomlTypeConverter.ConvertToValue(value, entry.SettingType);
            _print("[host] " + key + " = " + entry.GetSerializedValue());
        }

        private void Peer(string[] w)
        {
            // The forms are "peer join NAME X Z [admin]", "peer move NAME X Z" and "peer leave
            // NAME". With no subcommand, w[1] throws IndexOutOfRangeException, which Execute
            // reports.
            switch (w[1])
            {
                case "join":
                    // A null result from AddPeer is reported as a refused join. Admin rights apply
                    // only when the sixth word is exactly "admin".
                    if (ZNet.AddPeer(w[2], new Vector3(F(w[3]), 0f, F(w[4])), w.Length > 5 && w[5] == "admin") == null)
                        _print("[host] peer " + w[2] + " could not join");
                    break;
                case "move": ZNet.MovePeer(w[2], new Vector3(F(w[3]), 0f, F(w[4]))); break;
                case "leave": ZNet.RemovePeer(w[2]); break;
                default: _print("[host] peer join|move|leave"); break;
            }
        }

        private void Screen()
        {
            // Reports what the last frame drew, without running a new one. Controls are printed
            // under the window they belong to.
            foreach (var window in GUI.LastFrameControls.GroupBy(c => c.Window))
            {
                _print("[screen] == " + window.Key + " ==");
                foreach (var control in window)
                {
                    _print("[screen] " + control);
                }
            }
            if (GUI.LastFrameControls.Count == 0)
            {
                _print("[screen] (no panel open)");
            }
            // Loops drawn on the ground (the Scarecrow's area ring): centre, reach and first point.
            foreach (LineRenderer line in UnityEngine.Object.FindObjectsOfType<LineRenderer>().Where(l => l.loop && l.isVisible && l.positionCount > 0))
            {
                // The centre is the mean of the ring's points, and reach is each point's
                // horizontal distance from it. A true circle of radius 5 prints "5.0 to 5.0 m
                // out".
                Vector3 c = line.m_positions.Aggregate(Vector3.zero, (a, p) => a + p) / line.positionCount;
                var reach = line.m_positions.Select(p => Vector2.Distance(new Vector2(p.x, p.z), new Vector2(c.x, c.z))).ToList();
                _print(string.Format(CultureInfo.InvariantCulture, "[ring] {0} points around ({1:0.0}, {2:0.0}), {3:0.0} to {4:0.0} m out, first at ({5:0.0}, {6:0.0})",
                    line.positionCount, c.x, c.z, reach.Min(), reach.Max(), line.m_positions[0].x, line.m_positions[0].z));
            }
            // The cursor counts as free only when it is both unlocked and visible; any other
            // combination prints "locked".
            _print("[screen] cursor " + (Cursor.lockState == CursorLockMode.None && Cursor.visible ? "free" : "locked"));
        }

        private void Objects(float radius)
        {
            Vector3 centre = Me != null ? Me.transform.position : Vector3.zero;
            // Walks every stored ZDO within the radius of the local player (or the origin),
            // nearest first.
            foreach (ZDO zdo in ZDOMan.instance.GetAllZDOs()
                         .Where(z => Vector3.Distance(z.GetPosition(), centre) <= radius)
                         .OrderBy(z => Vector3.Distance(z.GetPosition(), centre)))
            {
                GameObject prefab = ZNetScene.instance.GetPrefab(zdo.GetPrefab());
                // Skips ZDOs whose prefab the scene does not know, and skips players.
                if (prefab == null || prefab.GetComponent<Player>() != null)
                {
                    continue;
                }
                Vector3 p = zdo.GetPosition();
                string state = "";
                GameObject instance = ZNetScene.instance.FindInstance(zdo);
                Plant plant = instance != null ? instance.GetComponent<Plant>() : null;
                if (plant != null)
                {
                    // A plant reports its status only while it has a live instance. Otherwise it
                    // falls through to the pickable check or prints no state.
                    state = " " + plant.GetStatus();
                }
                else if (prefab.GetComponent<Pickable>() != null)
                {
                    // Read from the stored ZDO flag, so a pickable shows picked or ready even
                    // without a live instance.
                    state = zdo.GetBool(ZDOVars.s_picked) ? " picked" : " ready";
                }
                _print(string.Format(CultureInfo.InvariantCulture, "[object] {0} ({1:0.0}, {2:0.0}){3}", prefab.name, p.x, p.z, state));
            }
        }

        // `ghosts R`: the look-alikes drawn in the world without a ZDO (placement ghosts and previews)
        // within R m, with the tint set on their renderers.
        private void Ghosts(float radius)
        {
            Vector3 centre = Me != null ? Me.transform.position : Vector3.zero;
            var block = new MaterialPropertyBlock();
            // Renderers are grouped under their root object. Roots carrying a ZNetView are
            // networked objects and are skipped.
            foreach (var root in UnityEngine.Object.FindObjectsOfType<Renderer>().GroupBy(r => r.transform.root.gameObject)
                         .Where(g => g.Key.GetComponent<ZNetView>() == null && Vector3.Distance(g.Key.transform.position, centre) <= radius))
            {
                // Only the first renderer's property block decides the tint of the whole group.
                root.First().GetPropertyBlock(block);
                Color c = block.GetColor("_Color");
                // The colour is named by its strongest channel: (0.2, 0.8, 0.2) is green and (0.9,
                // 0.1, 0.1) is red. Ties or a blue lead print "other", and a block without _Color
                // prints nothing.
                string tint = !block.HasProperty("_Color") ? "" : c.g > c.r && c.g > c.b ? " green" : c.r > c.g && c.r > c.b ? " red" : " other";
                Vector3 p = root.Key.transform.position;
                _print(string.Format(CultureInfo.InvariantCulture, "[ghost] {0} ({1:0.0}, {2:0.0}){3}", root.Key.name, p.x, p.z, tint));
            }
        }

        private void Quit()
        {
            // Each step is followed by a frame because Unity's Destroy takes effect only after the
            // current frame. The patch count therefore sees what remains after the plugin's
            // teardown has run.
            World.Quit();
            EngineLoop.Frame();
            UnityEngine.Object.Destroy(_plugin);
            EngineLoop.Frame();
            // Counts methods whose Harmony patch owners include the plugin's GUID.
            int left = Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains(LetItGrow.Plugin.PluginGUID));
            _print("[host] quit; methods still patched by the plugin: " + left);
            Running = false;
        }
    }
}
