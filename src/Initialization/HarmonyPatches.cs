/*
 * Applies or removes every Harmony patch in this assembly through one shared Harmony instance, and
 * records in patched whether patches are currently applied.
 */
using HarmonyLib;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Pelrotro.Initialization
{
    public class HarmonyPatches
    {
        public static HarmonyLib.Harmony instance;

        public const string id = PluginInfo.GUID;

        public static bool patched { get; private set; }

        /// <summary>
        /// True creates the instance on first use, then patches the whole assembly. False unpatches
        /// only when an instance exists and patches are applied, then clears the flag.
        /// </summary>
        public static void Patch(bool toggle)
        {
            if (toggle)
            {
                if (!patched && instance == null) instance = new HarmonyLib.Harmony(id);
                instance.PatchAll(Assembly.GetExecutingAssembly());
                patched = true;
            }
            else
            {
                if (instance != null && patched) instance.UnpatchSelf();
                patched = false;
            }
        }
    }
}
