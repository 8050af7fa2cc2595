/*
 * When BepInEx loads the plugin, Awake stores its logger in a static field and then applies every
 * Harmony patch class in this assembly, such as PlayerControllerPatch.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using System.Diagnostics.CodeAnalysis;

namespace WildDoroMod
{
    [BepInPlugin("com.Obtetro.WildDoro", "Wild Doro", "1.0.0")]
    [SuppressMessage("Microsoft.Maintainability", "CA1515:Consider making public types internal", Justification = "Bep In Ex")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Static so patches can log without a plugin instance.
        /// </summary>
        internal static ManualLogSource Log;

        private void Awake()
        {
            #pragma warning disable CA1416
            // Set before PatchAll, so the patch methods find Log already assigned when they run.
            Log = base.Logger;
            #pragma warning restore CA1416

            // The Harmony id matches the plugin GUID.
            var harmony = new Harmony("com.Obtetro.WildDoro");
            harmony.PatchAll();
        }
    }
}
