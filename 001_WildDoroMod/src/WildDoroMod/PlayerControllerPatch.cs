/*
 * Writes a debug line just before and just after each PlayerController's Start runs, through
 * Harmony prefix and postfix hooks that Plugin.Awake applies with PatchAll. Both hooks log through
 * the static Plugin.Log.
 */
using HarmonyLib;
using System.Diagnostics.CodeAnalysis;

namespace WildDoroMod
{
    [HarmonyPatch(typeof(PlayerController))]
    static class PlayerControllerPatch
    {
        /// <summary>
        /// A void prefix never skips the original Start, so this only observes it.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch("Start")]
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "It's patch")]
        private static void Start_Prefix(PlayerController __instance)
        {
            Plugin.Log.LogDebug($"{__instance} Start Prefix");
        }

        [HarmonyPostfix]
        [HarmonyPatch("Start")]
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "It's patch")]
        private static void Start_Postfix(PlayerController __instance)
        {
            Plugin.Log.LogDebug($"{__instance} Start Postfix");
        }
    }
}
