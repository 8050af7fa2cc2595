/*
 * Registers a BepInEx plugin that applies Harmony patches on load and logs debug messages around
 * PlayerController.Start. It also defines a component that plays an audio clip when its object
 * becomes grabbed. The component polls the PhysGrabObject grab state every frame and uses two
 * flags to avoid replaying the clip while it sounds or while the grab continues.
 */
using BepInEx;
using UnityEngine;
using HarmonyLib;
using BepInEx.Logging;
using Object = UnityEngine.Object;
using System;

namespace PickSoundMod;

[BepInPlugin("com.Obtetro.picksound", "Pick Sound Mod for Fumos", "1.0.1")]
public class Plugin : BaseUnityPlugin
{
    internal static ManualLogSource Log;

    private void Awake()
    {
        Log = Logger;

        // Plugin startup logic
        Log.LogInfo($"Fumos can talk!");

        var harmony = new Harmony("com.Obtetro.picksound");

        // PatchAll scans this assembly for HarmonyPatch-marked classes, so PlayerControllerPatch
        // is applied without being named here.
        harmony.PatchAll();
    }
}

[HarmonyPatch(typeof(PlayerController))]
internal static class PlayerControllerPatch
{
    /// <summary>
    /// The prefix runs before the game's Start and the postfix after it; both only log at debug
    /// level.
    /// </summary>
    [HarmonyPrefix]
    [HarmonyPatch("Start")]
    private static void Start_Prefix(PlayerController __instance)
    {
        Plugin.Log.LogDebug($"{__instance} Start Prefix");
    }

    [HarmonyPostfix]
    [HarmonyPatch("Start")]
    private static void Start_Postfix(PlayerController __instance)
    {
        Plugin.Log.LogDebug($"{__instance} Start Postfix");
    }
}


public class PickSound : MonoBehaviour
{
    private PhysGrabObject physgrabobject;
    public AudioSource sound;
    /// <summary>
    /// Holds the previous frame's grab state, so the clip fires on the change into grabbed rather
    /// than every frame.
    /// </summary>
    private bool grabbed;
    private bool soundPlaying = false;

    private void Start()
    {
        physgrabobject = GetComponent<PhysGrabObject>();
        if (sound == null)
            sound = GetComponent<AudioSource>();
    }

    private void Update()
    {
        if (physgrabobject != null)
        {
            // Reset the soundPlaying flag when the sound stops playing
            if (soundPlaying && !sound.isPlaying)
            {
                soundPlaying = false;
            }

            // Check if grabbed
            if (physgrabobject.grabbed)
            {
                // If a grab begins while the clip still plays, grabbed stays false, so the clip
                // replays once playback ends even mid-grab.
                if (!grabbed && !soundPlaying) // If not already grabbed and sound not playing
                {
                    // Play sound
                    if (sound != null)
                    {
                        sound.Play();
                        soundPlaying = true;
                    }
                    else
                    {
                        Debug.LogWarning("Sound component is null");
                    }
                    grabbed = true;
                }
            }
            else // If not grabbed
            {
                grabbed = false; // Reset if ungrabbed
            }
        }
        else
        {
            Debug.LogWarning("PhysGrabObject component is null");
        }
    }
}
