/*
 * Harmony patches that change game behaviour while RunManager.isInRun is set; the bootstrap patch
 * checks the save slot instead. Cheats are blocked in three places: the consent screen is closed
 * after input, the assist cheat flag is cleared when the cheats manager starts, and the cheats
 * controller's own Start is skipped after its keep-enabled preference is turned off. On death the
 * run save is wiped, a death may be reported and the death text is replaced. The restart handler
 * then returns to the main menu. Spawned enemies get the run's radiance tier after a short delay.
 */
using HarmonyLib;
using System.Collections;
using System.Collections.Generic;
using UltraNightmare;
using UltraNightmare.UI_Elements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UltraNightmare.HarmonyPatches
{
    [HarmonyPatch(typeof(CheatsController), "ProcessInput")]
    public class CheatCombinationDisabler
    {
        [HarmonyPostfix]
        public static void disableCheatingAttempts(GameObject ___consentScreen, int ___sequenceIndex)
        {
            if (RunManager.isInRun)
            {
                // If the last input opened the cheat consent screen during a run, the screen is
                // hidden again and the game unpaused, so the prompt never stays open.
                if (___consentScreen.activeSelf)
                {
                    MonoSingleton<OptionsManager>.Instance.UnPause();
                    ___consentScreen.SetActive(false);
                }
            }
        }
    }

    [HarmonyPatch(typeof(CheatsManager), "Start")]
    public class RemoveCheatFlagInRun
    {
        [HarmonyPostfix]
        public static void disableCheatFlagInRun(CheatsManager __instance)
        {
            if (RunManager.isInRun)
            {
                // Undoes the cheatsEnabled = true that StartRun sets just before it loads the
                // level.
                MonoSingleton<AssistController>.Instance.cheatsEnabled = false;
            }
        }
    }

    [HarmonyPatch(typeof(DeathSequence), "OnEnable")]
    public static class PrepareDeathScreen
    {

        [HarmonyPrefix]
        public static bool PrepareDeathScreenPatch()
        {
            if (RunManager.isInRun)
            {
                RunManager.WipeSaveData();
                // The config value must equal the exact string "true"; any other text, including
                // other casing, skips the report. The report's task is not awaited.
                if (RunManager.sendDeathMarkers.Value == "true")
                {
                    RunManager.SendDeathToServer();
                }
                GameObject YouDiedText = CommonFunctions.GetGameObjectChild(CommonFunctions.GetGameObjectChild(CommonFunctions.GetInactiveRootObject("Canvas"), "BlackScreen"), "YouDiedText");
                ((Behaviour)YouDiedText.GetComponents(typeof(Component))[3]).enabled = false;
                CommonFunctions.GetTextfromGameObject(YouDiedText).text = "THE TORMENT HAS ENDED.\n\n\n\n\nPRESS R TO EXIT";
            }

            return true;
        }
    }


    [HarmonyPatch(typeof(StatsManager), "Restart")]
    public static class PreventRestart
    {
        [HarmonyPrefix]
        public static bool PreventRestartPatch(ref StatsManager __instance, ref NewMovement ___nm)
        {
            if (RunManager.isInRun)
            {
                if (___nm.hp <= 0)
                {
                    // Restarting while dead is refused until the black death screen is active.
                    // After that, the run flag is cleared before the main menu loads, which
                    // matches the PRESS R TO EXIT prompt.
                    if (CommonFunctions.GetGameObjectChild(CommonFunctions.GetInactiveRootObject("Canvas"), "BlackScreen").activeInHierarchy)
                    {
                        RunManager.isInRun = false;
                        SceneHelper.LoadScene("Main Menu");

                        return false;
                    }
                    else
                    {
                        // Dead but the death screen is not up yet, so the restart is swallowed.
                        return false;
                    }
                }
            }
            return true;
        }

    }

    [HarmonyPatch(typeof(Bootstrap), "Start")]
    public static class SetSaveOnStart
    {
        [HarmonyPrefix]
        public static bool SetSaveOnStartPatch()
        {
            //Set slot to 0 if we are on the ultranightmare save
            if (GameProgressSaver.currentSlot == RunManager.ULTRANIGHTMARE_SAVE_ID) {
                GameProgressSaver.SetSlot(0);
            }
            return true;
        }
    }

    [HarmonyPatch(typeof(Sandbox.EnemySpawnableInstance), "OnEnable")]
    public static class SetEnemyRadiance
    {
        [HarmonyPostfix]
        public static void SetEnemyRadiancePatch(Sandbox.EnemySpawnableInstance __instance)
        {
            if (RunManager.isInRun && RunManager.enemyRadianceLevel > 0) {
                // The coroutine is hosted by the enemy instance, so Unity stops it if that
                // instance is disabled before the 0.25 s delay ends.
                __instance.StartCoroutine(RadianceAfterTime(0.25f, __instance));
            }
        }

        public static IEnumerator WaitforSeconds(float seconds)
        {
            yield return new WaitForSeconds(seconds);
        }

        public static IEnumerator RadianceAfterTime(float time, Sandbox.EnemySpawnableInstance instance)
        {
            yield return new WaitForSeconds(time);
            instance.radiance.enabled = true;
            instance.radiance.tier = RunManager.enemyRadianceLevel;
            instance.UpdateRadiance();
        }
    }

    [HarmonyPatch(typeof(CheatsController), "Start")]
    public class ForceDisableKeepEnabledCheat
    {
        [HarmonyPrefix]
        public static bool forceDisableKeepEnabledCheat()
        {
            if (RunManager.isInRun)
            {
                // During a run the keep-enabled preference is forced off and the original Start is
                // skipped; outside a run Start runs unchanged.
                MonoSingleton<PrefsManager>.Instance.SetBool("cheat.ultrakill.keep-enabled", false);
                return false;
            }
            return true;
        }
    }
}
