/*
 * Harmony prefix on IntermissionController.Start: during a run it hides the intermission's parent
 * object and shows the canvas's Act End Message instead, which Main.PrepareIntermissions has
 * relabelled.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using BepInEx;
using TMPro;
using System.Security.Cryptography;
using UKEnemyIdentifier;
using System.Net.Http;
using Steamworks;
using BepInEx.Bootstrap;
using Newtonsoft.Json;
using UltraNightmare;
using UltraNightmare.JsonStructures;

[HarmonyPatch(typeof(IntermissionController), "Start")]
public class IntermissionSkip
{
    [HarmonyPrefix]
    public static bool IntermissionSkipPatch(IntermissionController __instance)
    {
        if (RunManager.isInRun)
        {
            __instance.transform.parent.gameObject.SetActive(false);
            CommonFunctions.GetGameObjectChild(CommonFunctions.GetGameObjectChild(CommonFunctions.GetGameObjectChild(CommonFunctions.GetInactiveRootObject("Canvas"), "PowerUpVignette"), "Panel"), "Act End Message").SetActive(true);
            // Returning false skips the original Start, so the stock intermission never runs;
            // outside a run, true lets it proceed unchanged.
            return false;
        }
        return true;
    }
}
