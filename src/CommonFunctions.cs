using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UltraNightmare
{
    public static class CommonFunctions
    {
        /// <summary>
        /// The direct child of parent with this name, active or not, or null.
        /// </summary>
        public static GameObject GetGameObjectChild(GameObject parent, string childName)
        {
            for (int i = 0; i < parent.transform.childCount; i++)
            {
                if (parent.transform.GetChild(i).gameObject.name == childName)
                {
                    return parent.transform.GetChild(i).gameObject;
                }
            }
            return null;
        }

        /// <summary>
        /// A root object of the active scene by name, active or not, or null.
        /// </summary>
        public static GameObject GetInactiveRootObject(string objectName)
        {
            return SceneManager.GetActiveScene().GetRootGameObjects().FirstOrDefault(root => root.name == objectName);
        }

        public static string getSceneName()
        {
            return SceneManager.GetActiveScene().name;
        }

        /// <summary>
        /// The difficulty's name in a rich-text colour. -1 stands for the game's current difficulty
        /// pref.
        /// </summary>
        public static string getColoredDifficultyName(int difficulty)
        {
            if (difficulty == -1)
            {
                difficulty = MonoSingleton<PrefsManager>.Instance.GetInt("difficulty", 0);
            }
            string[] colors = { "#00ffff", "green", "yellow", "orange", "red", "#ff00ff" };
            return "<color=" + colors[difficulty] + ">" + ((GameDifficulty)difficulty).GetDifficultyName().ToUpper() + "</color>";
        }

        /// <summary>
        /// A run time in seconds as hours, minutes, seconds and milliseconds: 75.5 becomes
        /// "00:01:15.500".
        /// </summary>
        public static string getFormattedTime(float seconds)
        {
            return TimeSpan.FromSeconds(seconds).ToString(@"hh\:mm\:ss\.fff");
        }

        public static Text GetTextfromGameObject(GameObject gameObject)
        {
            return gameObject.GetComponent<Text>();
        }
    }
}
