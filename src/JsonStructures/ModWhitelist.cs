/*
 * One whitelist entry; CheckModWhitelist compares only modId.
 */
namespace UltraNightmare.JsonStructures
{
    public class ModWhitelist
    {
        public string modName;
        public string modId;
    }
}
