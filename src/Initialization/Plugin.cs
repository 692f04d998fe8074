/*
 * BepInEx entry point. Enabling or disabling the plugin applies or removes the Harmony patches,
 * and Unity's Start and Update calls are passed straight to Management.Menu, which runs the menu.
 */
using BepInEx;
using UnityEngine;

namespace Pelrotro.Initialization
{
    [BepInPlugin(PluginInfo.GUID, PluginInfo.Name, PluginInfo.Version)]
    public class Plugin : BaseUnityPlugin
    {
        public void OnEnable() => HarmonyPatches.Patch(true);

        public void OnDisable() => HarmonyPatches.Patch(false);

        public void Start() => Management.Menu.Start();

        public void Update() => Management.Menu.Update();
    }

    public class PluginInfo
    {
        /// <summary>
        /// HarmonyPatches.id takes this value, so the plugin and its patches share one identifier.
        /// </summary>
        public const string GUID = "com.menudev.gorillatag.dookie";
        public const string Name = "Pelrotro";
        public const string Version = "8.0.0";
    }

}
