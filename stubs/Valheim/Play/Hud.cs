// Stand-in for Valheim's HUD and vanilla windows (game assembly): Hoverable/Interactable,
// MessageHud (with the host's Shown event), InventoryGui (open container, with the host's put and
// take), Menu, Chat, Hud (piece selection, stamina flash) and GameUi, which brings them
// up with the local player.
using System;
using UnityEngine;

public partial interface Hoverable
{
    string GetHoverText();
}

public partial interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
}

public static partial class GameUi
{
    public static GameObject s_root;

    // The HUD, the windows and the camera of a machine with a local player.
    public static void EnsureCreated()
    {
        if (s_root != null)
        {
            return;
        }
        s_root = new GameObject("_GameMain_UI");
        UnityEngine.Object.DontDestroyOnLoad(s_root);
        s_root.AddComponent<MessageHud>();
        s_root.AddComponent<Hud>();
        s_root.AddComponent<InventoryGui>();
        s_root.AddComponent<Menu>();
        s_root.AddComponent<Chat>();
        if (GameCamera.instance == null)
        {
            GameObject camera = new GameObject("_GameMain_Camera");
            UnityEngine.Object.DontDestroyOnLoad(camera);
            camera.AddComponent<GameCamera>();
        }
    }

    // Host hook (`close`): closes every open vanilla window - the inventory (and its chest),
    // the menu, the chat, the console and the build menu.
    public static void CloseAll()
    {
        if (InventoryGui.instance != null) InventoryGui.instance.Hide();
        if (Menu.instance != null) Menu.instance.Hide();
        if (Chat.instance != null) Chat.instance.SetFocus(false);
        if (Console.instance != null) Console.instance.m_visible = false;
        if (Hud.instance != null) Hud.instance.m_pieceSelectionVisible = false;
    }
}

public partial class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2,
    }

    public static MessageHud instance;

    // Raised with the localized text of every message shown (the host prints it).
    public static event Action<string> Shown;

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

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null, bool showNotification = false, bool localize = true)
    {
        if (string.IsNullOrEmpty(text))
        {
            return;
        }
        string shown = localize && Localization.instance != null ? Localization.instance.Localize(text) : text;
        if (amount > 1)
        {
            shown += " x" + amount;
        }
        Shown?.Invoke(shown);
    }
}

public partial class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public bool m_visible;
    public Container m_currentContainer;
    public int m_shownFrame = -1;
    public int m_hiddenFrame = -1;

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

    public static bool IsVisible() => instance != null && instance.m_visible;

    public void Update()
    {
        if (Player.m_localPlayer == null || Menu.IsVisible() || (Chat.instance != null && Chat.instance.HasFocus()))
        {
            return;
        }
        if (m_visible && Time.frameCount != m_shownFrame
            && (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Tab) || ZInput.GetButtonDown("Use")))
        {
            Hide();
        }
        else if (!m_visible && Input.GetKeyDown(KeyCode.Tab) && !Console.IsVisible())
        {
            Show(null);
        }
        // A container out of reach closes.
        if (m_visible && m_currentContainer != null
            && Vector3.Distance(m_currentContainer.transform.position, Player.m_localPlayer.transform.position) > 6f)
        {
            Hide();
        }
    }

    // Opens the player's inventory, with a container beside it when given.
    public void Show(Container container)
    {
        if (m_currentContainer != null && m_currentContainer != container)
        {
            m_currentContainer.SetInUse(false);
        }
        m_visible = true;
        m_shownFrame = Time.frameCount;
        m_currentContainer = container;
        if (container != null)
        {
            container.Load();
            container.SetInUse(true);
        }
    }

    public void Hide()
    {
        if (m_currentContainer != null)
        {
            m_currentContainer.SetInUse(false);
        }
        m_currentContainer = null;
        if (m_visible)
        {
            m_hiddenFrame = Time.frameCount;
        }
        m_visible = false;
    }

    private static ItemDrop.ItemData FindItem(Inventory inventory, string name)
    {
        foreach (ItemDrop.ItemData item in inventory.GetAllItems())
        {
            if ((item.m_dropPrefab != null && string.Equals(item.m_dropPrefab.name, name, StringComparison.OrdinalIgnoreCase))
                || string.Equals(item.m_shared.m_name, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(Localization.instance.Localize(item.m_shared.m_name), name, StringComparison.OrdinalIgnoreCase))
            {
                return item;
            }
        }
        return null;
    }

    // Moves up to amount of an item between two inventories; returns how many moved.
    public static int MoveItems(Inventory from, Inventory to, string name, int amount)
    {
        int moved = 0;
        while (moved < amount)
        {
            ItemDrop.ItemData item = FindItem(from, name);
            if (item == null)
            {
                break;
            }
            int take = Mathf.Min(item.m_stack, amount - moved);
            ItemDrop.ItemData part = item.Clone();
            part.m_stack = take;
            part.m_equipped = false;
            if (!to.AddItem(part))
            {
                break;
            }
            from.RemoveItem(item, take);
            moved += take;
        }
        return moved;
    }

    // Host hook `put ITEM N`: from the player's inventory into the open container.
    public int HostPut(string itemName, int amount)
    {
        if (m_currentContainer == null || Player.m_localPlayer == null)
        {
            return 0;
        }
        return MoveItems(Player.m_localPlayer.GetInventory(), m_currentContainer.GetInventory(), itemName, amount);
    }

    // Host hook `take ITEM N`: from the open container into the player's inventory.
    public int HostTake(string itemName, int amount)
    {
        if (m_currentContainer == null || Player.m_localPlayer == null)
        {
            return 0;
        }
        return MoveItems(m_currentContainer.GetInventory(), Player.m_localPlayer.GetInventory(), itemName, amount);
    }
}

public partial class Menu : MonoBehaviour
{
    public static Menu instance;
    public bool m_visible;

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

    public static bool IsVisible() => instance != null && instance.m_visible;

    public void Update()
    {
        // Escape closes an open inventory first (InventoryGui handles that), else toggles the
        // menu.
        if (!Input.GetKeyDown(KeyCode.Escape) || InventoryGui.IsVisible() || Console.IsVisible()
            || (InventoryGui.instance != null && InventoryGui.instance.m_hiddenFrame == Time.frameCount))
        {
            return;
        }
        if (Chat.instance != null && Chat.instance.HasFocus())
        {
            return;
        }
        if (m_visible)
        {
            Hide();
        }
        else
        {
            Show();
        }
    }

    public void Show() => m_visible = true;

    public void Hide() => m_visible = false;
}

public partial class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool m_focused;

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

    public bool HasFocus() => m_focused;

    public void SetFocus(bool focused)
    {
        m_focused = focused;
    }

    public void Update()
    {
        if (m_focused && Input.GetKeyDown(KeyCode.Escape))
        {
            SetFocus(false);
        }
        else if (Input.GetKeyDown(KeyCode.Return) && !Console.IsVisible() && !Menu.IsVisible())
        {
            SetFocus(!m_focused);
        }
    }
}

public partial class Hud : MonoBehaviour
{
    public static Hud instance;

    // Raised when the stamina bar flashes empty (an action refused for lack of stamina); the host
    // can show it, since the flash itself carries no text.
    public static event Action StaminaFlashed;

    public bool m_pieceSelectionVisible;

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

    // The build menu opens with the right mouse button while a building tool is out.
    public static bool IsPieceSelectionVisible() => instance != null && instance.m_pieceSelectionVisible;

    public void Update()
    {
        Player player = Player.m_localPlayer;
        if (player == null || !player.InPlaceMode())
        {
            m_pieceSelectionVisible = false;
            return;
        }
        if (ZInput.GetButtonDown("BuildMenu") && player.TakeInput())
        {
            m_pieceSelectionVisible = !m_pieceSelectionVisible;
        }
        else if (m_pieceSelectionVisible && Input.GetKeyDown(KeyCode.Escape))
        {
            m_pieceSelectionVisible = false;
        }
    }

    public void StaminaBarEmptyFlash()
    {
        StaminaFlashed?.Invoke();
    }
}
