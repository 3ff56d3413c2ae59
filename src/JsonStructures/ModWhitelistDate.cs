/*
 * An empty class with no fields, so it carries no data.
 */
namespace UltraNightmare.JsonStructures
{
    public class ModWhitelistDate
    {
    }
}
