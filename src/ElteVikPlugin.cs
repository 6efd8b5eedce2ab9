/*
 * Boots the mod from the BepInEx plugin lifecycle and ties its services to Unity's Awake, Update
 * and OnDestroy callbacks. Awake builds a dedicated config file and validates it, then sets up the
 * level API. If that API fails, Awake stops, and the registry, services, items and Harmony patches
 * are never set up. Otherwise it binds the rest of the config in one batched save, starts the
 * services and UI, registers the altar and items, and applies every Harmony patch in this
 * assembly. Each frame Update ticks four services in a fixed order. OnDestroy tears them down and
 * removes the patches.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using ElteVik.Altar;
using ElteVik.Assets;
using ElteVik.Compatibility;
using ElteVik.Config;
using ElteVik.Core;
using ElteVik.Items;
using ElteVik.UI;
using System.IO;

namespace ElteVik
{
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    [BepInDependency(BetterUiCompatibility.PluginGuid, BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency(WackyEpicMmoGuid, BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.jotunn.jotunn", BepInDependency.DependencyFlags.HardDependency)]
    public sealed class ElteVikPlugin : BaseUnityPlugin
    {
        public const string ModGuid = "com.obvinia.valheim.epicclasssystem";
        public const string ModName = "ElteVik";
        public const string ModVersion = "0.0.26";
        public const string WackyEpicMmoGuid = "WackyMole.EpicMMOSystem";
        public const string ConfigFileName = "ElteVik.cfg";

        /// <summary>
        /// Static so the mod's static services can log through ElteVikPlugin.Log; it is assigned at
        /// the start of Awake, before any of them is initialized.
        /// </summary>
        internal static ManualLogSource Log;
        internal static ElteVikPlugin Instance;
        /// <summary>
        /// Falls back to the BepInEx plugins folder when Info.Location has no directory part;
        /// VisualAssetService receives this path to find its asset files.
        /// </summary>
        internal static string PluginDirectory { get; private set; } = string.Empty;

        private Harmony _harmony;
        private ConfigFile _classConfigFile;

        private void Awake()
        {
            Instance = this;
            Log = Logger;
            PluginDirectory = Path.GetDirectoryName(Info.Location) ?? Paths.PluginPath;
            Log.LogInfo(ModName + " " + ModVersion + " loading...");

            string configPath = Path.Combine(Paths.ConfigPath, ConfigFileName);
            // A separate ConfigFile under the BepInEx config folder, used instead of the plugin's
            // default Config; with SaveOnConfigSet on, every later setting change is written to
            // disk at once.
            _classConfigFile = new ConfigFile(configPath, true, Info.Metadata) { SaveOnConfigSet = true };
            ClassConfig.Initialize(_classConfigFile);
            _classConfigFile.Save();
            Log.LogInfo("Config ready: " + configPath);
            // A failed validation is only logged; loading continues, so the rest of the mod still
            // starts with the invalid values.
            if (!ClassConfig.Validate())
                Log.LogError("Promotion config is invalid. Awakening will remain unavailable until config is corrected.");

            // Returning here skips everything below, including the Harmony patches, so the mod
            // runs without class features if the level API cannot be reached.
            if (!WackyEpicMmoApi.Initialize())
            {
                Log.LogError("Could not initialize the WackyEpicMMOSystem compatibility API.");
                return;
            }
            ClassRegistry.Initialize();
            // Autosave is switched off while three sections bind their entries, so their writes
            // collapse into the single Save below; the finally block restores the old flag even if
            // one Initialize throws.
            bool saveValue = _classConfigFile.SaveOnConfigSet;
            _classConfigFile.SaveOnConfigSet = false;
            try
            {
                ClassBalanceConfig.Initialize(_classConfigFile);
                ClassAwakeningMaterials.Initialize(_classConfigFile);
                ProgressionOptions.Initialize(_classConfigFile);
            }
            finally
            {
                _classConfigFile.SaveOnConfigSet = saveValue;
            }
            _classConfigFile.Save();
            ClassRuntimeService.Initialize();
            ClassProgressionService.Initialize();
            VisualAssetService.Initialize(PluginDirectory);
            ClassAltarUI.Initialize();
            AltarRegistrar.Register();
            DivineLightItem.Initialize();
            AwakeningStoneItems.Initialize();
            // The Harmony id is ModGuid, so UnpatchSelf in OnDestroy removes only the patches made
            // under this id.
            _harmony = new Harmony(ModGuid);
            _harmony.PatchAll();
            Log.LogInfo(ModName + " loaded. Awakening levels: " +
                "First=" + ClassConfig.FirstPromotionLevelValue + ", " +
                "Second=" + ClassConfig.SecondPromotionLevelValue + ", " +
                "Mythic=" + ClassConfig.MythicPromotionLevelValue);
        }

        /// <summary>
        /// Called every frame; the runtime service ticks first, then the progression tasks and
        /// service, and the altar UI polls last.
        /// </summary>
        private void Update()
        {
            ClassRuntimeService.Update();
            ClassProgressionTasks.Update();
            ClassProgressionService.Update();
            ClassAltarUI.Update();
        }

        private void OnDestroy()
        {
            AltarRegistrar.Shutdown();
            DivineLightItem.Shutdown();
            AwakeningStoneItems.Shutdown();
            ClassAltarUI.Shutdown();
            VisualAssetService.Shutdown();
            ClassRuntimeService.Shutdown();
            // _harmony is still null when Awake returned early, so the null-conditional keeps
            // shutdown from throwing in that case.
            _harmony?.UnpatchSelf();
        }
    }
}
