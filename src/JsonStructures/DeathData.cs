/*
 * Shape of one death marker returned by the deaths endpoint; x, y and z give its position.
 */
namespace UltraNightmare.JsonStructures
{
    public class DeathData
    {
        public float x;
        public float y;
        public float z;
        public string steamId;
        public string levelId;
        public string deathDate;
        public string killedBy;
        public string steamUsername;
    }
}
