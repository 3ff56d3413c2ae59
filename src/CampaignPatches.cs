using HarmonyLib;

namespace UltraNightmare
{
    /// <summary>
    /// Where a run hooks into each level it loads. Main.onSceneLoaded calls Apply on every level
    /// load during a run; the patches below feed RunManager while that level is played.
    /// </summary>
    public static class CampaignPatches
    {
        /// <summary>
        /// The level being played. It loads again when P-ranks are required and one is missed.
        /// </summary>
        public static string currentLevel;

        public static void Apply(string sceneName)
        {
            Logging.Info("Applying run to " + sceneName);
            currentLevel = sceneName;
            RunManager.gotPRank = false;
            // The player starts on the ground, so a death before any step is reported there.
            RunManager.currentGroundPosition = MonoSingleton<NewMovement>.Instance.transform.position;
        }

        /// <summary>
        /// Only a place the player stands on counts, so a death in the air is reported where the
        /// player last touched the ground.
        /// </summary>
        [HarmonyPatch(typeof(NewMovement), "Update")]
        public static class TrackGroundPosition
        {
            [HarmonyPostfix]
            public static void TrackGroundPositionPatch(NewMovement __instance)
            {
                if (RunManager.isInRun && __instance.onGround)
                {
                    RunManager.currentGroundPosition = __instance.transform.position;
                    RunManager.currentGroundRotation = __instance.transform.eulerAngles;
                }
            }
        }

        /// <summary>
        /// At the level's end the level's time and style are added to the run once; Main resets
        /// hasSent on each level load. With P-ranks required, a level finished below P loads again
        /// instead of the next one.
        /// </summary>
        [HarmonyPatch(typeof(FinalRank), "LevelChange")]
        public static class AddLevelToRun
        {
            [HarmonyPrefix]
            public static bool AddLevelToRunPatch(FinalRank __instance)
            {
                if (RunManager.isInRun)
                {
                    if (!RunManager.hasSent)
                    {
                        StatsManager stats = MonoSingleton<StatsManager>.Instance;
                        RunManager.runTime += stats.seconds;
                        RunManager.runStylePoints += stats.stylePoints;
                        RunManager.gotPRank = stats.rank == "P";
                        RunManager.hasSent = true;
                    }
                    if (RunManager.requirePRank && !RunManager.gotPRank)
                    {
                        Logging.Info("No P-rank, restarting " + currentLevel);
                        __instance.targetLevelName = currentLevel;
                    }
                }
                return true;
            }
        }
    }
}
