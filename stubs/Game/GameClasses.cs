// Stand-in for the game's own classes that the plugin patches or calls, with just what the jobs
// need to run. Plain: not the game. Its scenes are in scenes.txt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    static T instance;

    // The scene's own instance, else a new one kept for the whole session.
    public static T Instance
    {
        get
        {
            if (instance == null) instance = FindObjectOfType<T>();
            if (instance == null)
            {
                var holder = new GameObject(typeof(T).Name);
                DontDestroyOnLoad(holder);
                instance = holder.AddComponent<T>();
            }
            return instance;
        }
    }
}

/// <summary>The game's prefs, kept in prefs.txt in the game folder.</summary>
public class PrefsManager : MonoSingleton<PrefsManager>
{
    static SortedDictionary<string, string> values;
    static string FilePath => Path.Combine(Application.persistentDataPath, "prefs.txt");

    public static SortedDictionary<string, string> All => values ?? (values = new SortedDictionary<string, string>(
        File.Exists(FilePath) ? File.ReadAllLines(FilePath).ToDictionary(l => l.Split('=')[0], l => l.Split('=')[1]) : new Dictionary<string, string>()));

    public int GetInt(string key, int fallback = 0) => All.TryGetValue(key, out var v) ? int.Parse(v) : fallback;
    public bool GetBool(string key, bool fallback = false) => All.TryGetValue(key, out var v) ? bool.Parse(v) : fallback;
    public void SetInt(string key, int value) => Set(key, value.ToString());
    public void SetBool(string key, bool value) => Set(key, value.ToString());

    void Set(string key, string value)
    {
        All[key] = value;
        File.WriteAllLines(FilePath, All.Select(p => p.Key + "=" + p.Value));
    }
}

public class AssistController : MonoSingleton<AssistController>
{
    public bool cheatsEnabled;
}

public class OptionsManager : MonoSingleton<OptionsManager>
{
    public bool paused;
    public void Pause() => paused = true;
    public void UnPause() => paused = false;
}

public enum GameDifficulty { Easiest, Easy, Normal, Hard, Harder, Hardest }

public static class GameDifficultyExtensions
{
    public static string GetDifficultyName(this GameDifficulty difficulty) => difficulty.ToString();
}

/// <summary>
/// Save slots are folders under the game folder's Saves; the selected slot is remembered in
/// slot.txt across starts. A slot's progress is the next level number, per difficulty.
/// </summary>
public static class GameProgressSaver
{
    public static int currentSlot;
    static string SlotFile => Path.Combine(Application.persistentDataPath, "slot.txt");

    static GameProgressSaver()
    {
        currentSlot = File.Exists(SlotFile) ? int.Parse(File.ReadAllText(SlotFile)) : 0;
    }

    public static string SavePath => SlotPath(currentSlot);
    static string SlotPath(int slot) => Path.Combine(Application.persistentDataPath, "Saves", "Slot" + (slot + 1));

    public static void SetSlot(int slot)
    {
        currentSlot = slot;
        File.WriteAllText(SlotFile, slot.ToString());
        Directory.CreateDirectory(SavePath);
    }

    public static void WipeSlot(int slot)
    {
        if (Directory.Exists(SlotPath(slot))) Directory.Delete(SlotPath(slot), true);
    }

    public static int GetGeneralProgress() => Enumerable.Range(0, 6).Max(GetProgress);

    public static int GetProgress(int difficulty)
    {
        string file = Path.Combine(SavePath, "difficulty" + difficulty + "progress");
        return File.Exists(file) ? int.Parse(File.ReadAllText(file)) : 0;
    }

    public static void SaveProgress(int level)
    {
        Directory.CreateDirectory(SavePath);
        File.WriteAllText(Path.Combine(SavePath, "difficulty" + MonoSingleton<PrefsManager>.Instance.GetInt("difficulty") + "progress"), level.ToString());
    }
}

public static class SceneHelper
{
    public static string CurrentScene => SceneManager.GetActiveScene().name;
    public static int CurrentLevelNumber => GetMissionName.LevelNumber(CurrentScene);
    public static void LoadScene(string sceneName) => SceneManager.LoadScene(sceneName);
}

/// <summary>
/// Level numbers: 1-5 are 0-1..0-5, 6-9 are 1-x, 10-13 2-x, 14-15 3-1 and 3-2, 16-19 4-x, 20-23
/// 5-x, 24-25 6-1 and 6-2, 26-29 7-x.
/// </summary>
public static class GetMissionName
{
    static readonly int[] layerStart = { 1, 6, 10, 14, 16, 20, 24, 26, 30 };

    public static string GetSceneName(int level)
    {
        int layer = Array.FindLastIndex(layerStart, start => start <= level);
        return "Level " + layer + "-" + (level - (layer < 0 ? 0 : layerStart[layer]) + 1);
    }

    public static string GetMission(int level) => "MISSION " + GetSceneName(level).Substring(6);

    public static int LevelNumber(string sceneName)
    {
        for (int level = 1; level < 30; level++)
            if (GetSceneName(level) == sceneName) return level;
        return 0;
    }

    public static string NextScene(string sceneName)
    {
        int level = LevelNumber(sceneName);
        return sceneName == "Intermission1" ? GetSceneName(16)
            : sceneName == "Intermission2" ? GetSceneName(26)
            : level == 15 ? "Intermission1" : level == 25 ? "Intermission2" : level == 29 ? "EarlyAccessEnd"
            : GetSceneName(level + 1);
    }
}

public class Bootstrap : MonoBehaviour
{
    void Start()
    {
        Directory.CreateDirectory(GameProgressSaver.SavePath);
        SceneHelper.LoadScene("Main Menu");
    }
}

/// <summary>
/// Sets up its button, as the scene is built, to load a scene; "next" is the scene after the
/// current one.
/// </summary>
public class SceneButton : MonoBehaviour
{
    public string scene
    {
        set => GetComponent<Button>().onClick.AddListener(() =>
            SceneHelper.LoadScene(value == "next" ? GetMissionName.NextScene(SceneHelper.CurrentScene) : value));
    }
}

public class NewMovement : MonoSingleton<NewMovement>
{
    public int hp = 100;
    public bool onGround = true;

    void Update() { }

    /// <summary>A hit; source is the enemy that dealt it, or null. At 0 hp the black screen follows a second later.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetHurt(int damage, GameObject source)
    {
        if (hp <= 0) return;
        hp = Math.Max(hp - damage, 0);
        if (hp == 0) StartCoroutine(ShowBlackScreen());
    }

    IEnumerator ShowBlackScreen()
    {
        yield return new WaitForSeconds(1f);
        SceneManager.Find("Canvas/BlackScreen").SetActive(true);
    }
}

public class StatsManager : MonoSingleton<StatsManager>
{
    NewMovement nm;
    public float seconds;
    public int stylePoints;
    public string rank = "D";

    void Awake() => nm = FindObjectOfType<NewMovement>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Restart() => SceneHelper.LoadScene(SceneHelper.CurrentScene);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EndLevel() => FindObjectOfType<FinalRank>().LevelChange();
}

/// <summary>The level's final rank: saves the next level number as progress, then loads the next scene.</summary>
public class FinalRank : MonoBehaviour
{
    public string targetLevelName;

    void Awake() => targetLevelName = GetMissionName.NextScene(SceneHelper.CurrentScene);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LevelChange()
    {
        GameProgressSaver.SaveProgress(SceneHelper.CurrentLevelNumber + 1);
        SceneHelper.LoadScene(targetLevelName);
    }
}

/// <summary>Entering the cheat code opens the consent screen and pauses.</summary>
public class CheatsController : MonoSingleton<CheatsController>
{
    static readonly string[] code = { "UP", "UP", "DOWN", "DOWN", "LEFT", "RIGHT", "LEFT", "RIGHT", "B", "A" };
    GameObject consentScreen;
    int sequenceIndex;

    void Awake() => consentScreen = SceneManager.Find("Canvas/CheatsConsent");

    void Start() => sequenceIndex = 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ProcessInput(string key)
    {
        sequenceIndex = key == code[sequenceIndex] ? sequenceIndex + 1 : key == code[0] ? 1 : 0;
        if (sequenceIndex < code.Length) return;
        sequenceIndex = 0;
        consentScreen.SetActive(true);
        MonoSingleton<OptionsManager>.Instance.Pause();
    }
}

public class CheatsManager : MonoSingleton<CheatsManager>
{
    void Start() { }
}

public class DeathSequence : MonoBehaviour
{
    void OnEnable() { }
}

/// <summary>The game's own death text, written each frame while enabled.</summary>
public class DeathText : MonoBehaviour
{
    void Update() => GetComponent<Text>().text = "YOU DIED";
}

public class IntermissionController : MonoBehaviour
{
    void Start() => transform.parent.GetComponent<Text>().text = "INTERMISSION";
}

public class AlwaysLookAtCamera : MonoBehaviour { }

namespace Sandbox
{
    public struct EnemyRadianceConfig
    {
        public bool enabled;
        public int tier;
    }

    public class EnemySpawnableInstance : MonoBehaviour
    {
        public EnemyRadianceConfig radiance;
        public bool radiant;
        public int radianceTier;

        void OnEnable() { }

        public void UpdateRadiance()
        {
            radiant = radiance.enabled;
            radianceTier = radiance.tier;
        }
    }
}
