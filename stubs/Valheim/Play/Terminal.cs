// Stand-in for Valheim's Terminal and Console (game assembly): the console commands table
// (InitTerminal registers the game's own, e.g. help and `spawn PREFAB [X Z]`), parsing a typed
// line into ConsoleEventArgs and running it; printed lines raise Terminal.Printed for the host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Terminal : MonoBehaviour
{
    public delegate void ConsoleEvent(ConsoleEventArgs args);

    public delegate List<string> ConsoleOptionsFetcher();

    public static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();
    public static bool m_terminalInitialized;

    // Every printed console line (the host prints them).
    public static event Action<string> Printed;

    public readonly List<string> m_chatBuffer = new List<string>();

    public partial class ConsoleCommand
    {
        public string Command;
        public string Description;
        public ConsoleEvent action;

        /// <summary>
        /// Every argument after action is ignored here. Cheat, server-only, admin and secret
        /// commands all run for anyone, and no tab options are offered. The game refuses cheat
        /// commands until devcommands is turned on.
        /// </summary>
        public ConsoleCommand(string command, string description, ConsoleEvent action, bool isCheat = false, bool isNetwork = false,
            bool onlyServer = false, bool isSecret = false, bool allowInDevBuild = false, ConsoleOptionsFetcher optionsFetcher = null,
            bool alwaysRefreshTabOptions = false, bool remoteCommand = false, bool onlyAdmin = false)
        {
            Command = command.ToLowerInvariant();
            Description = description;
            this.action = action;
            commands[Command] = this;
        }

        public void RunAction(ConsoleEventArgs args) => action?.Invoke(args);
    }

    public partial class ConsoleEventArgs
    {
        public string[] Args;
        public Terminal Context;

        public ConsoleEventArgs(string line, Terminal context)
        {
            Context = context;
            Args = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public int Length => Args.Length;

        public string this[int i] => Args[i];

        public int TryParameterInt(int parameterIndex, int defaultValue = 1)
        {
            if (parameterIndex < Args.Length && int.TryParse(Args[parameterIndex], NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
            {
                return value;
            }
            return defaultValue;
        }

        public float TryParameterFloat(int parameterIndex, float defaultValue = 1f)
        {
            if (parameterIndex < Args.Length && float.TryParse(Args[parameterIndex].Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
            {
                return value;
            }
            return defaultValue;
        }
    }

    public virtual void Awake()
    {
        InitTerminal();
    }

    // Registers the game's own commands once per process.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void InitTerminal()
    {
        if (m_terminalInitialized)
        {
            return;
        }
        m_terminalInitialized = true;
        new ConsoleCommand("help", "Shows a list of console commands", (ConsoleEvent)(args =>
        {
            List<string> names = new List<string>(commands.Keys);
            names.Sort(StringComparer.Ordinal);
            foreach (string name in names)
            {
                args.Context?.AddString(name + " - " + commands[name].Description);
            }
        }));
        // The game's spawn takes an amount and a level after the prefab, and spawns in front of
        // the player. This one reads x and z coordinates and an optional height instead, and
        // always makes a single object.
        new ConsoleCommand("spawn", "[prefab] [x z [height]] - spawns a prefab at a spot (on the ground, or height metres above it), or in front of you", (ConsoleEvent)(args =>
        {
            if (args.Length < 2)
            {
                args.Context?.AddString("usage: spawn <prefab> [x z [height]]");
                return;
            }
            GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(args[1]) : null;
            if (prefab == null)
            {
                args.Context?.AddString("Missing object " + args[1]);
                return;
            }
            Vector3 pos;
            if (args.Length >= 4)
            {
                pos = new Vector3(args.TryParameterFloat(2, 0f), 0f, args.TryParameterFloat(3, 0f));
            }
            else if (Player.m_localPlayer != null)
            {
                Vector3 forward = Player.m_localPlayer.GetLookDir();
                forward.y = 0f;
                pos = Player.m_localPlayer.transform.position + (forward.sqrMagnitude > 0.0001f ? forward.normalized : Vector3.forward) * 2f;
            }
            else
            {
                args.Context?.AddString("spawn needs a position when there is no player: spawn <prefab> <x> <z>");
                return;
            }
            if (Heightmap.GetHeight(pos, out float ground))
            {
                pos.y = ground;
            }
            if (args.Length >= 5)
            {
                pos.y += args.TryParameterFloat(4, 0f);
            }
            GameObject go = UnityEngine.Object.Instantiate(prefab, pos, Quaternion.identity);
            args.Context?.AddString("Spawning object " + prefab.name + " at " + pos.x.ToString("0.0", CultureInfo.InvariantCulture)
                + " " + pos.z.ToString("0.0", CultureInfo.InvariantCulture));
        }));
        new ConsoleCommand("clear", "Clears the console", (ConsoleEvent)(args => args.Context?.m_chatBuffer.Clear()));
    }

    public void AddString(string text)
    {
        m_chatBuffer.Add(text);
        if (m_chatBuffer.Count > 300)
        {
            m_chatBuffer.RemoveAt(0);
        }
        Printed?.Invoke(text);
    }

    // Runs one typed line: the first word picks the command.
    public void TryRunCommand(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }
        ConsoleEventArgs args = new ConsoleEventArgs(text.Trim(), this);
        if (args.Length == 0)
        {
            return;
        }
        string name = args[0].ToLowerInvariant();
        if (!commands.TryGetValue(name, out ConsoleCommand command))
        {
            AddString("Unknown command: " + args[0]);
            return;
        }
        command.RunAction(args);
    }
}

public partial class Console : Terminal
{
    public static Console instance;
    public bool m_visible;

    public override void Awake()
    {
        instance = this;
        base.Awake();
    }

    public void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public static bool IsVisible() => instance != null && instance.m_visible;

    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.F5))
        {
            m_visible = !m_visible;
        }
    }

    public void Print(string text) => AddString(text);
}
