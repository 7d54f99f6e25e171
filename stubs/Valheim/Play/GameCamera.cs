// Stand-in for Valheim's GameCamera, PlayerController, ZInput and Localization (game assembly):
// the camera that follows the local player's eye and captures the mouse, the movement input,
// the named buttons over Unity's Input, and the $token translation table.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public partial class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    public void Awake()
    {
        instance = this;
    }

    public void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public void LateUpdate()
    {
        UpdateMouseCapture();
        if (Player.m_localPlayer != null)
        {
            FollowPlayer(Player.m_localPlayer);
        }
    }

    // Puts the camera at the player's eye, looking where the player looks.
    public void FollowPlayer(Player player)
    {
        if (player == null || player.m_eye == null)
        {
            return;
        }
        // This stub sets the camera at the eye, which gives a first-person view. The game's camera
        // by default orbits behind the player at a distance the mouse wheel can change.
        transform.position = player.m_eye.position;
        Vector3 dir = player.GetLookDir();
        if (dir.sqrMagnitude > 0.0001f)
        {
            transform.rotation = Quaternion.LookRotation(dir.normalized);
        }
    }

    // The cursor is free while a vanilla window is open, captured otherwise.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateMouseCapture()
    {
        bool free = InventoryGui.IsVisible() || Menu.IsVisible() || Console.IsVisible()
            || (Chat.instance != null && Chat.instance.HasFocus()) || Hud.IsPieceSelectionVisible();
        CursorLockMode mode = free ? CursorLockMode.None : CursorLockMode.Locked;
        if (Cursor.lockState != mode)
        {
            Cursor.lockState = mode;
        }
        if (Cursor.visible != free)
        {
            Cursor.visible = free;
        }
    }
}

public partial class PlayerController : MonoBehaviour
{
    public Player m_character;
    public float m_speed = 4f;

    public void Awake()
    {
        m_character = GetComponent<Player>();
    }

    // Walking keys move the local player over the ground.
    public void Update()
    {
        if (m_character == null || m_character != Player.m_localPlayer || !TakeInput())
        {
            return;
        }
        // The game's PlayerController passes input to the player and leaves motion to the
        // character's physics. This stub instead moves the transform itself at a fixed m_speed on
        // W, A, S and D, relative to the flattened look direction. It then snaps the height to the
        // ground when Heightmap.GetHeight finds one.
        Vector3 forward = m_character.GetLookDir();
        forward.y = 0f;
        if (forward.sqrMagnitude < 0.0001f)
        {
            return;
        }
        forward = forward.normalized;
        Vector3 right = new Vector3(forward.z, 0f, -forward.x);
        Vector3 move = Vector3.zero;
        if (Input.GetKey(KeyCode.W)) move += forward;
        if (Input.GetKey(KeyCode.S)) move -= forward;
        if (Input.GetKey(KeyCode.D)) move += right;
        if (Input.GetKey(KeyCode.A)) move -= right;
        if (move.sqrMagnitude < 0.0001f)
        {
            return;
        }
        Vector3 pos = transform.position + move.normalized * m_speed * Time.deltaTime;
        if (Heightmap.GetHeight(pos, out float ground))
        {
            pos.y = ground;
        }
        transform.position = pos;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput()
    {
        bool chat = Chat.instance != null && Chat.instance.HasFocus();
        return !chat && !Menu.IsVisible() && !Console.IsVisible() && !InventoryGui.IsVisible();
    }
}

public partial class ZInput
{
    public static ZInput instance = new ZInput();

    // The game's named buttons on keyboard and mouse.
    public static bool GetButtonDown(string name)
    {
        // Bindings are fixed here and any other name gives false, while the game's ZInput reads
        // whatever keys the player has bound to each named button.
        switch (name)
        {
            case "Attack": return Input.GetMouseButtonDown(0);
            case "BuildMenu": return Input.GetMouseButtonDown(1);
            case "Remove": return Input.GetMouseButtonDown(2);
            case "Use": return Input.GetKeyDown(KeyCode.E);
            default: return false;
        }
    }

    public static bool GetButton(string name)
    {
        // Only AltPlace is read by this stub, and every other name gives false.
        switch (name)
        {
            case "AltPlace": return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
            default: return false;
        }
    }

    public static float GetMouseScrollWheel() => Internal_GetMouseScrollWheel();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static float Internal_GetMouseScrollWheel()
    {
        return Input.mouseScrollDelta.y;
    }
}

public partial class Localization
{
    private static Localization s_instance;

    public static Localization instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new Localization();
            }
            return s_instance;
        }
    }

    public readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();

    public Localization()
    {
        foreach (KeyValuePair<string, string> word in EnglishWords)
        {
            m_translations[word.Key] = word.Value;
        }
    }

    public string Translate(string word)
    {
        return m_translations.TryGetValue(word, out string value) ? value : "[" + word + "]";
    }

    // Replaces each $token (letters, digits, underscores) with its translation; an unknown one
    // shows as [token].
    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text) || text.IndexOf('$') < 0)
        {
            return text ?? "";
        }
        StringBuilder sb = new StringBuilder();
        int i = 0;
        while (i < text.Length)
        {
            char c = text[i];
            if (c == '$' && i + 1 < text.Length && (char.IsLetterOrDigit(text[i + 1]) || text[i + 1] == '_'))
            {
                int start = i + 1;
                int end = start;
                while (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_'))
                {
                    end++;
                }
                sb.Append(Translate(text.Substring(start, end - start)));
                i = end;
                continue;
            }
            sb.Append(c);
            i++;
        }
        return sb.ToString();
    }

    /// <summary>
    /// Only these English words translate in this stub, and any other token shows as [token]. The
    /// game loads complete translation tables for each language.
    /// </summary>
    public static readonly Dictionary<string, string> EnglishWords = new Dictionary<string, string>
    {
        { "KEY_Use", "E" },
        { "KEY_AltPlace", "Left Alt" },
        { "KEY_Remove", "MMB" },
        { "hud_remove", "Remove" },
        { "inventory_pickup", "Pick up" },
        { "msg_added", "Added" },
        { "msg_noroom", "No room" },
        { "msg_nobuildzone", "A mystical force prevents building here" },
        { "msg_privatezone", "This area is protected" },
        { "msg_cantremovenow", "Can't remove this right now" },
        { "msg_missingrequirement", "Missing requirement" },
        { "msg_missingstation", "Requires a crafting station nearby" },
        { "msg_extensionmissingstation", "Needs to be placed near its crafting station" },
        { "msg_needcultivated", "Needs cultivated ground" },
        { "msg_needspace", "Needs more space" },
        { "msg_invalidplacement", "Invalid placement" },
        { "msg_inuse", "Someone else is using this" },
        { "msg_level", "Level" },
        { "piece_container_empty", "Empty" },
        { "piece_container_open", "Open" },
        { "piece_guardstone_active", "Active" },
        { "piece_guardstone_inactive", "Inactive" },
        { "piece_plant_healthy", "Healthy" },
        { "piece_plant_nosun", "No sun" },
        { "piece_plant_nospace", "Not enough space" },
        { "piece_plant_wrongbiome", "Wrong biome" },
        { "piece_plant_notcultivated", "Not cultivated" },
        { "piece_plant_nowall", "Nothing to attach to" },
        { "piece_plant_toohot", "Too hot" },
        { "piece_plant_toocold", "Too cold" },
        { "piece_workbench", "Workbench" },
        { "piece_workbench_ext1", "Chopping block" },
        { "piece_chest_wood", "Chest" },
        { "piece_woodpole2", "Wood pole 2m" },
        { "piece_guardstone", "Ward" },
        { "piece_sapling_carrot", "Carrot" },
        { "piece_sapling_seedcarrot", "Seed carrot" },
        { "piece_sapling_turnip", "Turnip" },
        { "piece_sapling_seedturnip", "Seed turnip" },
        { "piece_sapling_barley", "Barley" },
        { "piece_sapling_magecap", "Magecap" },
        { "prop_beech_sapling", "Beech sapling" },
        { "item_wood", "Wood" },
        { "item_bronzenails", "Bronze nails" },
        { "item_leatherscraps", "Leather scraps" },
        { "item_carrotseeds", "Carrot seeds" },
        { "item_carrot", "Carrot" },
        { "item_turnipseeds", "Turnip seeds" },
        { "item_turnip", "Turnip" },
        { "item_barley", "Barley" },
        { "item_magecap", "Magecap" },
        { "item_beechseeds", "Beech seeds" },
        { "item_raspberries", "Raspberries" },
        { "item_blueberries", "Blueberries" },
        { "item_cloudberries", "Cloudberries" },
        { "item_lingonberries", "Lingonberries" },
        { "item_mushroomcommon", "Mushroom" },
        { "item_mushroomyellow", "Yellow mushroom" },
        { "item_mushroomblue", "Blue mushroom" },
        { "item_smokepuff", "Smoke puff" },
        { "item_thistle", "Thistle" },
        { "item_dandelion", "Dandelion" },
        { "item_fiddleheadfern", "Fiddlehead" },
        { "item_stone", "Stone" },
        { "item_hammer", "Hammer" },
        { "item_cultivator", "Cultivator" },
        { "player", "Player" },
    };
}
