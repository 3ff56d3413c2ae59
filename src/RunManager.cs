/*
 * Holds the static run state and the run lifecycle. The main-menu panels write the chosen settings
 * into the static fields. StartRun moves to a dedicated save slot and loads the first level, and
 * SaveRun stores the settings as base64-encoded JSON in unsave.un before switching back to the
 * player's previous slot. CheckSaveData reads that file to detect a run in progress and fills the
 * in-progress panel; ContinueRun depends on the difficulty, level and previousSave it leaves
 * behind. A shared HttpClient checks the mod whitelist and unlocked radiance, and reports deaths
 * and finished runs.
 */
using BepInEx.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using UltraNightmare.JsonStructures;
using UltraNightmare.UI_Elements;
using UltraNightmare.UIComponents;
using UnityEngine;

namespace UltraNightmare
{
    public static class RunManager
    {
        /// <summary>
        /// Read by every run patch. Set by StartRun and ContinueRun, and cleared by SaveRun and by
        /// the restart patch when the player leaves the death screen.
        /// </summary>
        public static bool isInRun = false;
        /// <summary>
        /// Set by CheckSaveData according to whether a stored run with progress was found.
        /// </summary>
        public static bool hasRunInProgress = false;
        /// <summary>
        /// Result of the live whitelist check; CheckModWhitelist only ever sets it to false.
        /// </summary>
        public static bool isUsingWhitelistedMods = true;
        /// <summary>
        /// Written to the difficulty preference and sent to the server; the main panel's dropdown
        /// index is cast straight into it.
        /// </summary>
        public static short difficulty = 2;
        public static short level = 0;
        public static bool allowSave = false;
        public static bool requirePRank = false;
        /// <summary>
        /// 0 means no radiance; SetEnemyRadiance only acts when this is above 0.
        /// </summary>
        public static int enemyRadianceLevel = 0;
        /// <summary>
        /// Filled by CheckMaxRadiance with a value from 0 to 10; the main panel hides the radiance
        /// slider at 0.
        /// </summary>
        public static int unlockedMaxRadiance = 0;
        

        public static bool gotPRank = false;
        public static bool hasSent = false;
        /// <summary>
        /// Restored from a stored run, so a run that once used non-whitelisted mods stays flagged
        /// after it is continued.
        /// </summary>
        public static bool saveUsesWhitelistedMods = true;
        public static float runTime = 0;
        public static int runStylePoints = 0;
        /// <summary>
        /// Last recorded ground position; SendDeathToServer reports it as the death location, and
        /// ResetStats zeroes it.
        /// </summary>
        public static Vector3 currentGroundPosition = Vector3.zero;
        public static Vector3 currentGroundRotation = Vector3.zero;
        /// <summary>
        /// Sent as killedBy with each death report.
        /// </summary>
        public static string lastHitBy = "";

        /// <summary>
        /// One client shared by every request in this class.
        /// </summary>
        public static HttpClient Client = new HttpClient();

        public static string baseDomain = "http://runs.example/";

        public static string ultranightmareBackend = "ultranightmare/";

        public static string modWhitelist = "modWhitelist/";

        public static string hallOfFame = "leaderboards/";

        public static string maxRadiance = "getMaxRadiance/";

        public static string deaths = "deaths/";

        public static string registerCompletedRun = "registerCompletedRun/";

        public static string registerDeath = "registerDeath/";

        /// <summary>
        /// Save slot reserved for runs; while it is selected, the player's own slot is kept in
        /// previousSave.
        /// </summary>
        public const int ULTRANIGHTMARE_SAVE_ID = 9999;

        public static int previousSave;

        /// <summary>
        /// Compared against the exact string "true" by the death-screen patch.
        /// </summary>
        public static ConfigEntry<string> sendDeathMarkers;

        public static ConfigEntry<string> showDeathMarkers;

        public static SaveTypeEnum saveType = SaveTypeEnum.PER_LAYER;

        /// <summary>
        /// Returns TextMeshPro rich-text labels; any value outside the three cases gives plain
        /// UNKNOWN.
        /// </summary>
        public static string getSaveTypeString(SaveTypeEnum saveType)
        {
            switch (saveType)
            {
                case SaveTypeEnum.NO_SAVE:
                    return "<color=red>NO SAVING</color>";
                case SaveTypeEnum.PER_ACT:
                    return "<color=yellow>PER ACT</color>";
                case SaveTypeEnum.PER_LAYER:
                    return "<color=green>PER LAYER</color>";
                default:
                    return "UNKNOWN";
            }
        }

        /// <summary>
        /// Downloads the whitelist and checks each dictionary key against the listed modId values;
        /// the dictionary value is what gets logged and displayed. If any mod is flagged, the run
        /// is marked and the main panel's warning text and button are shown, so the main panel and
        /// flagged-mods panel must have run Init first. Returns the raw response. On failure the
        /// error is written to the console and rethrown, and isUsingWhitelistedMods is left
        /// unchanged.
        /// </summary>
        public static async Task<string> CheckModWhitelist(Dictionary<string, string> currentMods)
        {
            try
            {


                var httpResponse = await Client.GetStringAsync(baseDomain + modWhitelist);
                var whitelistedModIds = JsonConvert.DeserializeObject<List<ModWhitelist>>(httpResponse)
                    .Select(mod => mod.modId)
                    .ToList();

                var bannedMods = new List<string>();

                foreach (var item in currentMods)
                {

                    if (!whitelistedModIds.Contains(item.Key))
                    {
                        Logging.Warn(item.Value + " not in whitelist");
                        bannedMods.Add(item.Value);
                    }
                }

                if (bannedMods.Count > 0)
                {
                    RunManager.isUsingWhitelistedMods = false;
                    // Flagged names are joined one per line into the flagged-mods panel's list.
                    UltraNightmareNonWhitelistedModsPanel.NonWhitelistedMods.text = String.Join("\n", bannedMods);
                    UltraNightmareMainPanel.NonWhitelistedModsWarning.gameObject.SetActive(true);
                    UltraNightmareMainPanel.flaggedModsButton.gameObject.SetActive(true);
                }
                return httpResponse;
            }
            catch (Exception e)
            {

                Console.WriteLine(e);
                throw;
            }

        }


        /// <summary>
        /// Requests the player's maximum radiance from the server, keyed by Steam id, and stores
        /// the unlocked limit. On failure the error is logged and rethrown, and the old value is
        /// kept.
        /// </summary>
        public static async Task<string> CheckMaxRadiance()
        {

            var uri = RunManager.baseDomain + RunManager.ultranightmareBackend + RunManager.maxRadiance + Steamworks.SteamClient.SteamId.ToString();
            try
            {
                var httpResponse = await Client.GetStringAsync(uri);
                var responseJson = JsonConvert.DeserializeObject<MaxRadianceData>(httpResponse);
                Logging.Info("Current max radiance: " + responseJson.maxRadiance.ToString());
                // Maps the highest cleared tier to the highest unlocked one. A value of -1 or any
                // other negative gives 0; otherwise the result is one more than the value, capped
                // at 10. So 0 gives 1, 4 gives 5 and 12 gives 10.
                if (responseJson.maxRadiance == -1)
                {
                    unlockedMaxRadiance = 0;
                }
                else if (responseJson.maxRadiance >= 0)
                {
                    unlockedMaxRadiance = Math.Min(responseJson.maxRadiance + 1, 10);
                }
                else
                {
                    unlockedMaxRadiance = 0;
                }
                return httpResponse;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }

        }

        /// <summary>
        /// Clears the counters sent with a completed run and the ground position used for death
        /// reports.
        /// </summary>
        public static void ResetStats()
        {
            RunManager.runTime = 0;
            RunManager.runStylePoints = 0;
            currentGroundPosition = Vector3.zero;
            currentGroundRotation = Vector3.zero;
        }

        public static void StartRun()
        {
            // Records the player's slot, wipes and selects the run slot and writes the difficulty
            // prefs before anything else touches save data.
            PrepareSaveData();
            ResetStats();
            // The CheatsManager.Start patch clears this again once a cheats manager starts during
            // the run.
            MonoSingleton<AssistController>.Instance.cheatsEnabled = true;
            // Set before LoadScene so the patches already see a run when objects in the new scene
            // start.
            RunManager.isInRun = true;
            SceneHelper.LoadScene("Level 0-1");
        }

        /// <summary>
        /// Relies on CheckSaveData having run first, because difficulty, level, radiance and
        /// previousSave come from it; only the save type, the P-rank rule and the mod flag are
        /// reread here. A missing unsave.un or bad base64 throws before any scene loads.
        /// </summary>
        public static void ContinueRun()
        {
            RunManager.isInRun = true;
            GameProgressSaver.SetSlot(ULTRANIGHTMARE_SAVE_ID);
            // unsave.un holds base64 text that decodes to UTF-8 JSON for RunSettingsData.
            byte[] data = Convert.FromBase64String(File.ReadAllText(System.IO.Path.Combine(GameProgressSaver.SavePath, "unsave.un")));
            RunSettingsData runSettingsData = JsonConvert.DeserializeObject<RunSettingsData>(System.Text.Encoding.UTF8.GetString(data));
            RunManager.saveType = runSettingsData.SaveType;
            RunManager.requirePRank = runSettingsData.RequirePRanks;
            RunManager.isInRun = true;
            saveUsesWhitelistedMods = runSettingsData.IsUsingWhitelistedMods;
            MonoSingleton<PrefsManager>.Instance.SetBool("majorAssist", false);
            MonoSingleton<PrefsManager>.Instance.SetInt("difficulty", RunManager.difficulty);
            SceneHelper.LoadScene(GetMissionName.GetSceneName(RunManager.level));
        }


        /// <summary>
        /// Reads the run slot by setting currentSlot directly. Both exits restore the player's slot
        /// afterwards.
        /// </summary>
        public static void CheckSaveData()
        {
            RunManager.previousSave = GameProgressSaver.currentSlot;
            GameProgressSaver.currentSlot = ULTRANIGHTMARE_SAVE_ID;
            if (Directory.Exists(GameProgressSaver.SavePath))
            {
                if (File.Exists(Path.Combine(GameProgressSaver.SavePath, "unsave.un")))
                {
                    Logging.Info("Midrun directory exists, checking data");
                    GameProgressSaver.GetGeneralProgress();
                    //Iterate over each difficulty, the latest midrun save should be the one we need to continue.
                    for (int i = 5; i >= 0; i--)
                    {
                        // The first difficulty from 5 down with progress above 1 wins. For
                        // example, if difficulty 3 reports 7 and 4 and 5 report 1 or less,
                        // difficulty becomes 3 and level 7. Both values are then replaced by those
                        // stored in unsave.un.
                        if (GameProgressSaver.GetProgress(i) > 1)
                        {
                            Logging.Info("Midrun data found for difficulty " + i + " on level ID " + GameProgressSaver.GetProgress(i));
                            RunManager.difficulty = (short)i;
                            RunManager.level = (short)GameProgressSaver.GetProgress(i);
                            hasRunInProgress = true;

                            byte[] data = Convert.FromBase64String(File.ReadAllText(System.IO.Path.Combine(GameProgressSaver.SavePath, "unsave.un")));
                            var runSettingsData = JsonConvert.DeserializeObject<RunSettingsData>(System.Text.Encoding.UTF8.GetString(data));
                            if (!runSettingsData.IsUsingWhitelistedMods)
                            {
                                Logging.Warn("Save used non-whitelisted mods, flagging");
                                saveUsesWhitelistedMods = false;
                                // Needs UltraNightmareInProgressPanel.Init to have run, because
                                // this warning text is a static field that Init assigns.
                                UltraNightmareInProgressPanel.modNonWhitelistWarning.gameObject.SetActive(true);
                            }
                            RunManager.difficulty = (short)runSettingsData.difficulty;
                            level = (short)runSettingsData.levelId;
                            enemyRadianceLevel = runSettingsData.radianceTier;
                            saveType = runSettingsData.SaveType;
                            requirePRank = runSettingsData.RequirePRanks;
                            // Restored here because the early return skips the restore at the end.
                            GameProgressSaver.currentSlot = RunManager.previousSave;
                            UltraNightmareInProgressPanel.SetInProgressDescription(level, difficulty, RunManager.saveType, enemyRadianceLevel, requirePRank);

                            return;
                        }
                    }
                    // The directory and file exist, but no difficulty shows progress above 1, so
                    // nothing is offered and the files are left in place.
                    Logging.Info("No midrun data found for any difficulties, assuming no save data");
                    hasRunInProgress = false;
                }
                else
                {
                    Logging.Warn("unsave.un does not exist! Wiping save");
                    // A run slot without unsave.un cannot be continued, so it is wiped;
                    // WipeSaveData also selects previousSave, which was recorded above.
                    WipeSaveData();
                    hasRunInProgress = false;
                }
            }
            else
            {
                Logging.Info("No current run save for UltraNightmare");
                RunManager.hasRunInProgress = false;
            }
            GameProgressSaver.currentSlot = RunManager.previousSave;
        }
        /// <summary>
        /// Remembers the current slot for SaveRun and WipeSaveData, clears any old run from the run
        /// slot and selects it, then turns major assist off and writes the chosen difficulty.
        /// </summary>
        public static void PrepareSaveData()
        {
            RunManager.previousSave = GameProgressSaver.currentSlot;
            GameProgressSaver.WipeSlot(ULTRANIGHTMARE_SAVE_ID);
            GameProgressSaver.SetSlot(ULTRANIGHTMARE_SAVE_ID);
            MonoSingleton<PrefsManager>.Instance.SetBool("majorAssist", false);
            MonoSingleton<PrefsManager>.Instance.SetInt("difficulty", RunManager.difficulty);
        }

        /// <summary>
        /// Writes the file while the run slot is still selected, since that is the slot
        /// CheckSaveData and ContinueRun read it from. Only then does it leave the run and restore
        /// the player's slot.
        /// </summary>
        public static void SaveRun()
        {
            var runSettingsData = new RunSettingsData();
            // NO_SAVE stores the current level number. PER_ACT and PER_LAYER store 16 or 26 at
            // Intermission1 or Intermission2, the next act's first level.
            if (RunManager.saveType == SaveTypeEnum.NO_SAVE)
            {
                runSettingsData.levelId = SceneHelper.CurrentLevelNumber;
            }
            else
            {
                // Under PER_ACT or PER_LAYER, any scene other than the two intermissions leaves
                // levelId at its default of 0.
                if (SceneHelper.CurrentScene == "Intermission1")
                {
                    runSettingsData.levelId = 16;
                }
                else if (SceneHelper.CurrentScene == "Intermission2")
                {
                    runSettingsData.levelId = 26;
                }
            }

            runSettingsData.difficulty = RunManager.difficulty;
            runSettingsData.radianceTier = RunManager.enemyRadianceLevel;
            runSettingsData.SaveType = RunManager.saveType;
            runSettingsData.RequirePRanks = RunManager.requirePRank;
            // Once a run is flagged it stays flagged; otherwise the live whitelist result is
            // stored.
            if (!saveUsesWhitelistedMods)
            {
                runSettingsData.IsUsingWhitelistedMods = false;
            }
            else
            {
                runSettingsData.IsUsingWhitelistedMods = isUsingWhitelistedMods;
            }

            var jsonForSave = JsonConvert.SerializeObject(runSettingsData);
            var encodedSaveData = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(jsonForSave));
            File.WriteAllText(System.IO.Path.Combine(GameProgressSaver.SavePath, "unsave.un"), encodedSaveData);
            RunManager.isInRun = false;
            GameProgressSaver.SetSlot(previousSave);
        }

        /// <summary>
        /// Parses the death list for the current scene, difficulty and radiance into DeathData;
        /// request errors propagate from FetchDeathsFromServer.
        /// </summary>
        public static async Task<List<DeathData>> GetDeaths(){
            var deathsJson = await RunManager.FetchDeathsFromServer();
            Console.WriteLine(deathsJson);
            return JsonConvert.DeserializeObject<List<DeathData>>(deathsJson);
        }


        public static async Task<string> FetchDeathsFromServer(){
            // The path holds, in order: Steam id, scene name, the difficulty preference (0 if
            // unset) and the radiance tier.
            var uri = RunManager.baseDomain + RunManager.ultranightmareBackend + RunManager.deaths + Steamworks.SteamClient.SteamId.ToString() + "/" + CommonFunctions.getSceneName() + "/" + MonoSingleton<PrefsManager>.Instance.GetInt("difficulty", 0).ToString() + "/" + enemyRadianceLevel.ToString();
            try
            {
                var httpResponse = await Client.GetStringAsync(uri);
                return httpResponse;

            }
            catch (System.Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// Unlike the GET helpers, this never throws. Any exception is logged and returned as text,
        /// and "ok" is returned once PostAsync completes, whatever the HTTP status.
        /// </summary>
        public static async Task<string> SendCompletedRunToServer()
        {
            try
            {
                var uri = RunManager.baseDomain + RunManager.ultranightmareBackend + RunManager.registerCompletedRun;
                // Time uses the format "00.000" with invariant culture, so 5.2 gives "05.200" and
                // 83.4567 gives "83.457". usedWhitelistedMods is true only when both the saved
                // flag and the live check are true. completionDate is in Unix seconds, UTC.
                var formData = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "steamId", Steamworks.SteamClient.SteamId.ToString() },
                    { "difficulty", MonoSingleton<PrefsManager>.Instance.GetInt("difficulty", 0).ToString() },
                    { "time", RunManager.runTime.ToString("00.000", CultureInfo.InvariantCulture) },
                    { "style", RunManager.runStylePoints.ToString() },
                    { "radiance", RunManager.enemyRadianceLevel.ToString() },
                    { "saveType", RunManager.saveType.ToString() },
                    { "pRanksRequired", RunManager.requirePRank.ToString() },
                    { "usedWhitelistedMods", (RunManager.saveUsesWhitelistedMods && RunManager.isUsingWhitelistedMods).ToString() },
                    { "completionDate", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() }
                });

                await RunManager.Client.PostAsync(uri, formData);
                return "ok";
            }
            catch (System.Exception e)
            {
                // ignored
                Console.WriteLine(e);
                return e.ToString();
            }
        }

        /// <summary>
        /// Reports a death at the last recorded ground position; errors are handled like the
        /// completed-run post.
        /// </summary>
        public static async Task<string> SendDeathToServer()
        {
            var uri = RunManager.baseDomain + RunManager.ultranightmareBackend + RunManager.registerDeath;

            try
            {
                // Coordinates use F3 with invariant culture, so 12.34567 gives "12.346" and -3
                // gives "-3.000", with a dot as the decimal point in any locale. levelId carries
                // the scene name, not a number.
                var formData = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "X", RunManager.currentGroundPosition.x.ToString("F3", CultureInfo.InvariantCulture) },
                    { "Y", RunManager.currentGroundPosition.y.ToString("F3", CultureInfo.InvariantCulture) },
                    { "Z", RunManager.currentGroundPosition.z.ToString("F3", CultureInfo.InvariantCulture) },
                    { "steamId", Steamworks.SteamClient.SteamId.ToString() },
                    { "levelId", SceneHelper.CurrentScene },
                    { "deathDate", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() },
                    { "difficulty", MonoSingleton<PrefsManager>.Instance.GetInt("difficulty", 0).ToString() },
                    { "radiance", RunManager.enemyRadianceLevel.ToString() },
                    { "killedBy", RunManager.lastHitBy }
                });

                await RunManager.Client.PostAsync(uri, formData);
                return "ok";
            }
            catch (System.Exception e)
            {
                // ignored
                Console.WriteLine(e);
                return e.ToString();
            }
        }

        /// <summary>
        /// Wipes the run slot and selects previousSave, so previousSave must already have been
        /// recorded by CheckSaveData or PrepareSaveData.
        /// </summary>
        public static void WipeSaveData()
        {
            GameProgressSaver.WipeSlot(RunManager.ULTRANIGHTMARE_SAVE_ID);
            GameProgressSaver.SetSlot(RunManager.previousSave);
            File.Delete(System.IO.Path.Combine(GameProgressSaver.SavePath, "unsave.un"));
        }
    }
}
