/*
 * Acts as the BepInEx entry point. Awake stores the static instance and logger, sets up config,
 * then applies every Harmony patch class in the assembly, so config entries exist before any
 * patched method can read them. OnGUI frees the cursor and draws each panel on every GUI event.
 * OnDestroy removes only the patches made by this GUID's Harmony instance.
 */
using BepInEx;
using HarmonyLib;
using LetItGrow.Farming;
using LetItGrow.Patches;
using LetItGrow.UI;

namespace LetItGrow
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGUID = "weldevex.letitgrow";
        public const string PluginName = "LetItGrow";
        public const string PluginVersion = "0.4.1";

        public static Plugin Instance { get; private set; }
        public static BepInEx.Logging.ManualLogSource Log { get; private set; }

        private readonly Harmony _harmony = new Harmony(PluginGUID);

        private void Awake()
        {
            Instance = this;
            Log = Logger;
            ConfigManager.Init();
            _harmony.PatchAll();
            Log.LogInfo(PluginName + " v" + PluginVersion + " loaded - crops and saplings answer to the config now.");
        }

        private void OnGUI()
        {
            GuiInputPatches.EnforceFreeCursor();
            ScarecrowUI.Draw();
            SiloLinkUI.Draw();
            InventoryPickerGUI.Draw();
        }

        private void OnDestroy()
        {
            _harmony.UnpatchSelf();
        }
    }
}
