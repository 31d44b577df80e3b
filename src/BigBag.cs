/*
 * Entry point of a BepInEx IL2CPP plugin. On load it stores the singleton and logger, initializes
 * configuration from the BepInEx config file, and registers the BagHudFix component type with the
 * IL2CPP runtime. It then registers plugin info with an optional config-manager API found by
 * reflection, and applies every Harmony patch in the assembly. All of these steps share one try
 * block, so an exception in an earlier step skips the later ones and is only logged.
 */
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using BepInEx.Logging;
using BigBag.Configuration;
using BigBag.Localization;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using HarmonyLib;
using Il2CppInterop.Runtime.Injection;

namespace BigBag
{
    [BepInPlugin(PluginInfo.PLUGIN_GUID, PluginInfo.PLUGIN_NAME, PluginInfo.PLUGIN_VERSION)]
    [BepInDependency("IxtaVex.IslandMarketSimulator.ModConfigManager", BepInDependency.DependencyFlags.SoftDependency)]
    public class BigBag : BasePlugin
    {
        /// <summary>
        /// Assigned at the start of Load and exposed through Instance, so it is null until BepInEx
        /// calls Load.
        /// </summary>
        public static BigBag _Instance;
        
        public static BigBag Instance => _Instance;
        
        /// <summary>
        /// Static so the static patch classes can log without holding a reference to the plugin
        /// instance.
        /// </summary>
        internal static ManualLogSource Logger { get; private set; }
        private Harmony _harmony;
        
        // ModConfigManager API常量
        private const string ModConfigManagerApiTypeName = "ModConfigManager.Api.ModConfigManagerAPI";
        /// <summary>
        /// Looked up by reflection as a public static method. If the name does not match,
        /// registration quietly does nothing.
        /// </summary>
        private const string ModConfigManagerRegisterMethodName = "RegisterPluginInfo";
        
        // 用于控制补丁只应用一次
        private bool patchesApplied = false;

        public override void Load()
        {
            // Both assignments sit before the try block because the catch handler logs through
            // Logger.
            _Instance = this;
            Logger = base.Log;

            try
            {
                Logger.LogInfo("=============================================");
                Logger.LogInfo($"BigBag {LocalizationManager.Instance.GetLocalizedText("plugin.initializing")}");
                Logger.LogInfo($"{LocalizationManager.Instance.GetLocalizedText("plugin.author_prefix")}IxtaVex(https://author.example/)");

                ConfigManager.Initialize(Config);

                // Il2CppInterop requires an injected managed type to be registered before
                // instances of it can exist on the IL2CPP side.
                ClassInjector.RegisterTypeInIl2Cpp<Patches.BagHudFix>();
                
                // Runs before ApplyPatches. An exception thrown inside the reflective call lands
                // in the catch below, and patching is then skipped.
                RegisterToModConfigManager();
                
                ApplyPatches();
                
                Logger.LogInfo($"BigBag {LocalizationManager.Instance.GetLocalizedText("plugin.initialized")}");
                Logger.LogInfo("=============================================");
            }
            catch (Exception ex)
            {
                Logger.LogError($"BigBag 初始化错误: {ex.Message}\n{ex.StackTrace}");
            }
        }
        
        /// <summary>
        /// Applies patches at most once. The flag is set only after PatchAll returns, so a failed
        /// attempt leaves it false and a later call would try again.
        /// </summary>
        private void ApplyPatches()
        {
            if (!patchesApplied)
            {
                try
                {
                    // 创建并应用Harmony补丁
                    _harmony = new Harmony(PluginInfo.PLUGIN_GUID);
                    
                    // 应用所有补丁
                    _harmony.PatchAll();
                    
                    // 标记补丁已应用
                    patchesApplied = true;
                    
                }
                catch (Exception ex)
                {
                    Logger.LogError($"BigBag 应用补丁错误: {ex.Message}\n{ex.StackTrace}");
                }
            }
            else
            {
                Logger.LogInfo(LocalizationManager.Instance.GetLocalizedText("plugin.patches_skipped"));
            }
        }

        private void RegisterToModConfigManager()
        {
            // Scans every loaded assembly and takes the first one that defines the API type. When
            // none does, the soft dependency is absent and the method returns without error.
            var modConfigManagerAssembly = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(assembly => assembly.GetType(ModConfigManagerApiTypeName) != null);
            
            if (modConfigManagerAssembly == null) return;

            var apiType = modConfigManagerAssembly.GetType(ModConfigManagerApiTypeName);
            if (apiType == null) return;

            var registerMethod = apiType.GetMethod(ModConfigManagerRegisterMethodName, 
                BindingFlags.Static | BindingFlags.Public);

            // Arguments are passed positionally, so their order and count must match the target
            // method's signature or Invoke throws.
            if (registerMethod != null)
            {
                // Arguments are positional and must match RegisterPluginInfo's parameters in this
                // order: ID, display name, version, author, description. The ID and version are the
                // same PluginInfo values as in the BepInPlugin attribute.
                registerMethod.Invoke(null, new object[] {
                    PluginInfo.PLUGIN_GUID,
                    LocalizationManager.Instance.GetLocalizedText("plugin.name"),
                    PluginInfo.PLUGIN_VERSION,
                    "IxtaVex",
                    LocalizationManager.Instance.GetLocalizedText("plugin.description")
                });
            }
        }
    }
}
