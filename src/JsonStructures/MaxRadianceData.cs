/*
 * Server reply read by CheckMaxRadiance, which maps -1 to zero unlocked tiers.
 */
namespace UltraNightmare.JsonStructures
{
    public class MaxRadianceData
    {
        public int maxRadiance;
    }
}
