/*
 * Run settings that SaveRun serializes to JSON, base64-encodes and writes to unsave.un.
 */
namespace UltraNightmare.JsonStructures
{
    public class RunSettingsData
    {
        public int levelId;
        public int difficulty;
        public int radianceTier;
        public SaveTypeEnum SaveType;
        public bool RequirePRanks;
        public bool IsUsingWhitelistedMods;
    }
}
