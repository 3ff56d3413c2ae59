/*
 * Plugin entry point: on load it reads the asset bundle, applies every Harmony patch in the
 * assembly, binds two config entries into RunManager and subscribes to scene loads. Each scene
 * load is routed by name. The main menu builds the mod's panels. EarlyAccessEnd shows a victory
 * screen and uploads a finished run. Intermission scenes get relabelled end-of-act buttons. During
 * a run, level scenes get campaign patches, fetched death markers and a hurt handler that records
 * what last hit the player. Run state is shared through RunManager's static fields across all
 * these paths.
 */
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using Steamworks;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.Remoting;
using System.Security.Cryptography;
using TMPro;
using UKEnemyIdentifier;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UltraNightmare.JsonStructures;
using Newtonsoft.Json;
using UltraNightmare.UIComponents;

namespace UltraNightmare
{
    [BepInPlugin(pluginId, pluginName, pluginVersion)]
    public class Main : BaseUnityPlugin
    {
        public const string pluginId = "lorlaro.ultranightmare.ultranightmare";
        public const string pluginName = "UltraNIGHTMARE";
        public const string pluginVersion = "1.1.0";
        public const bool isDevelopmentBuild = false;

        /// <summary>
        /// Resolved on every read from the location of the running plugin assembly, so files
        /// shipped beside the DLL, such as the asset bundle, are found wherever the plugin is
        /// installed.
        /// </summary>
        public static string ModFolder
        {
            get
            {
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
        }

        void Awake()
        {
            Logging.Message("--Loading UltraNIGHTMARE...--");
            // Assets load before the sceneLoaded subscription at the end, because the scene
            // handlers instantiate the bundle's prefabs.
            AssetLoader.LoadAssets();
            Logging.Message("--Applying patches...--");
            new Harmony(pluginId).PatchAll();
            Logging.Message("--Loading config...--");
            // Both settings are strings, not booleans; the level handler compares
            // showDeathMarkers.Value to the exact string "true" with ordinal equality, so any
            // other text, including "True", turns markers off.
            RunManager.sendDeathMarkers = Config.Bind("UltraNightmareConfig", "sendDeathMarkers", "true", "Allow your deaths to be uploaded to the server as death markers for others to see.");
            RunManager.showDeathMarkers = Config.Bind("UltraNightmareConfig", "showDeathMarkers", "true", "Display death markers of other players.");
            Logging.Message("--Done. The torment has begun...--");
            SceneManager.sceneLoaded += onSceneLoaded;
        }

        /// <summary>
        /// Rewrites the Act End Message that IntermissionSkip activates. The body text depends on
        /// whether the run has a save type. The Menu button is rewired so that it saves the run and
        /// loads the main menu.
        /// </summary>
        public void PrepareIntermissions()
        {
            GameObject EndMessageSound1 = CommonFunctions.GetGameObjectChild(CommonFunctions.GetGameObjectChild(CommonFunctions.GetGameObjectChild(CommonFunctions.GetGameObjectChild(CommonFunctions.GetInactiveRootObject("Canvas"), "PowerUpVignette"), "Panel"), "Act End Message"), "Sound 1");
            Text endMessageText = CommonFunctions.GetGameObjectChild(EndMessageSound1, "Text").GetComponent<Text>();
            endMessageText.text = "ACT COMPLETE\n\n\n\n";
            if(RunManager.saveType != SaveTypeEnum.NO_SAVE)
            {
                endMessageText.text += "YOU MAY <color=orange>CONTINUE</color> THE TORMENT\nOR YOU MAY NOW <color=orange>SAVE & EXIT</color> YOUR RUN";
            }
            else
            {
                endMessageText.text += "THE TORMENT CONTINUES.";
            }
            // Assigning a fresh ButtonClickedEvent drops every listener the button already had,
            // including persistent ones set in the scene, so only the save handler below runs.
            CommonFunctions.GetGameObjectChild(EndMessageSound1, "Menu").GetComponent<Button>().onClick = new Button.ButtonClickedEvent();
            CommonFunctions.GetGameObjectChild(EndMessageSound1, "Menu").GetComponent<Button>().onClick.AddListener(delegate {
                Logging.Info("Saving run");
                RunManager.SaveRun();
                SceneHelper.LoadScene("Main Menu");
            });
            CommonFunctions.GetGameObjectChild(CommonFunctions.GetGameObjectChild(EndMessageSound1, "Insert"), "Text").GetComponentInChildren<Text>().text = "CONTINUE RUN";
            CommonFunctions.GetGameObjectChild(CommonFunctions.GetGameObjectChild(EndMessageSound1, "Menu"), "Text").GetComponentInChildren<Text>().text = "SAVE RUN & EXIT";
            // With NO_SAVE there is nothing to save, so the button is hidden; the text above
            // already tells the player the run just continues.
            if (RunManager.saveType == SaveTypeEnum.NO_SAVE)
            {
                CommonFunctions.GetGameObjectChild(EndMessageSound1, "Menu").SetActive(false);
            }
        }

        /// <summary>
        /// Fills the victory overlay with the run summary, may unlock the next radiance tier, and
        /// rewires Quit Mission to wipe the save. The upload is awaited last, so the screen is
        /// complete before any network wait.
        /// </summary>
        public static async void DisplayCompletedRun()
        {
            GameObject victoryMessage = CommonFunctions.GetGameObjectChild(CommonFunctions.GetGameObjectChild(CommonFunctions.GetGameObjectChild(CommonFunctions.GetInactiveRootObject("Canvas"), "UnderwaterOverlay"), "Panel"), "Skippables");
            victoryMessage.transform.GetChild(3).gameObject.SetActive(false);
            TextMeshProUGUI victoryText = CommonFunctions.GetGameObjectChild(victoryMessage, "Text").GetComponent<TextMeshProUGUI>();
            victoryText.text = "<size=48>ULTRANIGHTMARE COMPLETED - "+CommonFunctions.getColoredDifficultyName(-1)+" (RADIANCE TIER "+ RunManager.enemyRadianceLevel.ToString() + ")</size>\n\nYou have survived the torment.\n\n\n<align=\"left\">Run stats:\n\nSAVE TYPE: "+RunManager.getSaveTypeString(RunManager.saveType)+"\n" +
                    "TOTAL RUN TIME: <color=orange>" + CommonFunctions.getFormattedTime(RunManager.runTime) + "</color>\n" +
                    "TOTAL STYLE POINTS: <color=orange>" + RunManager.runStylePoints.ToString() + "</color>\n</align>";
            // The warning shows if either the saved run or the current session used mods outside
            // the whitelist.
            if(!RunManager.saveUsesWhitelistedMods || !RunManager.isUsingWhitelistedMods)
            {
                victoryText.text += "\n\n<color=red>NON-WHITELISTED MODS USED, UPLOADED RUN WILL BE HIDDEN BY DEFAULT</color>";
            }
            // A tier unlocks only by clearing the highest unlocked tier, capped at 10. At level 4
            // with max 4, the max becomes 5; at level 3 with max 4, nothing changes. At level 10
            // with max 10, the cap blocks the increment and the else branch congratulates instead.
            if (RunManager.enemyRadianceLevel == RunManager.unlockedMaxRadiance && RunManager.unlockedMaxRadiance < 10)
            {
                RunManager.unlockedMaxRadiance += 1;
                victoryText.text += "\n\n<color=orange>RADIANCE TIER <color=red>" + RunManager.unlockedMaxRadiance.ToString()+"</color> UNLOCKED FOR FUTURE RUNS</color>";
            }
            else if(RunManager.enemyRadianceLevel == 10)
            {
                victoryText.text += "\n\n<color=orange>MAX RADIANCE TIER COMPLETED! CONGRATULATIONS</color>";
            }
            CommonFunctions.GetGameObjectChild(victoryMessage, "Quit Mission").GetComponent<Button>().onClick = new Button.ButtonClickedEvent();
            CommonFunctions.GetGameObjectChild(victoryMessage, "Quit Mission").GetComponent<Button>().onClick.AddListener(delegate {
                // The save is wiped only when the player leaves through this button, after the
                // summary has been shown.
                RunManager.WipeSaveData();
                SceneHelper.LoadScene("Main Menu"); });
            await RunManager.SendCompletedRunToServer();
        }

        /// <summary>
        /// Routes by the active scene name read through CommonFunctions, not by the scene parameter
        /// passed in.
        /// </summary>
        public async void onSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            switch (CommonFunctions.getSceneName())
            {
                case "Main Menu":
                    MainMenu.PrepareMainMenu();
                    break;
                case "EarlyAccessEnd":
                    if (RunManager.isInRun)
                    {
                        DisplayCompletedRun();
                    }
                    break;
                default:
                    // The intermission and level checks are separate ifs, so a name containing
                    // both substrings would run both branches.
                    if (CommonFunctions.getSceneName().Contains("Intermission"))
                    {
                        PrepareIntermissions();
                    }
                    if (CommonFunctions.getSceneName().Contains("Level ") && RunManager.isInRun)
                    {
                        CampaignPatches.Apply(CommonFunctions.getSceneName());
                        RunManager.hasSent = false;
                        Logging.Info("Fetching death markers for "+CommonFunctions.getSceneName());
                        if(RunManager.showDeathMarkers.Value == "true")
                        {
                            foreach (DeathData death in await RunManager.GetDeaths())
                            {
                                // One marker per fetched death, placed at its recorded
                                // coordinates. Both the marker and its Data label get
                                // AlwaysLookAtCamera, and the label's x scale of -1 mirrors it.
                                // The label shows username, reformatted date and a killer line
                                // that is left blank when killedBy is empty.
                                GameObject deathMarker = Instantiate(AssetLoader.DeathMarker);
                                CommonFunctions.GetGameObjectChild(deathMarker, "Data").AddComponent<AlwaysLookAtCamera>();
                                CommonFunctions.GetGameObjectChild(deathMarker, "Data").transform.localScale = new Vector3(-1, 1, 1);
                                deathMarker.AddComponent<AlwaysLookAtCamera>();
                                deathMarker.transform.localPosition = new Vector3(death.x, death.y, death.z);
                                // A deathDate that DateTimeOffset.Parse rejects throws here,
                                // ending the loop before the remaining markers are created.
                                CommonFunctions.GetGameObjectChild(deathMarker, "Data").GetComponent<TextMeshPro>().text = death.steamUsername + "\n" + 
                                DateTimeOffset.Parse(death.deathDate).ToString("yyyy-MM-dd HH:mm:ss") + "\n" + (death.killedBy != "" ? "Killed by: "+death.killedBy : "");
                            }
                        }
                        // Records the latest attacker's full name on every hurt event. On a
                        // killing blow with no identified enemy it falls back to "Unknown", so
                        // lastHitBy is set whenever the player dies.
                        MonoSingleton<EnemyIdentifierManager>.Instance.OnPlayerHurt += delegate (EnemyIdentifierManager.PlayerHurtEvent hurtEvent)
                        {
                            if(hurtEvent.EnemyId != null)
                            {
                                RunManager.lastHitBy = hurtEvent.EnemyId.FullName;
                            }
                            if (hurtEvent.PlayerIsKilled)
                            {
                                if (hurtEvent.EnemyId != null)
                                {
                                    RunManager.lastHitBy = hurtEvent.EnemyId.FullName;
                                }
                                else
                                {
                                    Logging.Warn("Unable to ascertain what killed the player! Setting death to unknown");
                                    RunManager.lastHitBy = "Unknown";
                                }
                            }
                        };
                    }
                    break;
            }
        }
    }
}
