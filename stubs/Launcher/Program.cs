// The launcher: stand-in for the game's executable and its plugin loader. It loads every plugin in
// BepInEx/plugins beside it, creates each plugin, starts the game at its Bootstrap, then takes the
// player's commands from stdin, one a line (see README). After each command it runs frames until no
// awaited work of the plugin is pending, then prints ">".
using System.Globalization;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using Sandbox;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

static class Launcher
{
    static GameObject hovered;

    static void Main()
    {
        string game = Environment.GetEnvironmentVariable("UN_GAME_DIR") ?? Path.Combine(AppContext.BaseDirectory, "game");
        Directory.CreateDirectory(game);
        Application.persistentDataPath = Paths.GameRootPath = game;
        SteamClient.SteamId = ulong.Parse(Environment.GetEnvironmentVariable("UN_STEAM_ID") ?? "76561190000000001");
        SynchronizationContext.SetSynchronizationContext(EngineLoop.Context);

        var manager = new GameObject("BepInEx_Manager");
        Object.DontDestroyOnLoad(manager);
        // Plugins are created in dll file-name order, then in type order within each dll; BepInEx
        // orders them by their declared dependencies.
        var plugins = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "BepInEx", "plugins"), "*.dll").Order()
            .SelectMany(dll => Assembly.LoadFrom(dll).GetTypes()).Where(t => t.GetCustomAttribute<BepInPlugin>() != null).ToList();
        foreach (var type in plugins)
            Chainloader.PluginInfos[type.GetCustomAttribute<BepInPlugin>().GUID] = new PluginInfo { Metadata = type.GetCustomAttribute<BepInPlugin>() };
        foreach (var type in plugins) manager.AddComponent(type);

        new GameObject("Bootstrap").AddComponent<Bootstrap>();
        Settle(1);
        for (string line; (line = Console.ReadLine()?.Trim()) != null && line != "quit";)
        {
            int frames = 1;
            try
            {
                frames = Run(line);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            Settle(frames);
        }
    }

    static void Settle(int frames)
    {
        var deadline = DateTime.Now.AddSeconds(30);
        for (int i = 0; i < frames; i++)
        {
            EngineLoop.Frame();
            while (EngineLoop.Context.Pending && DateTime.Now < deadline)
            {
                Thread.Sleep(1);
                EngineLoop.Context.Pump();
            }
        }
        Console.WriteLine(">");
    }

    /// <summary>Runs one command; returns the frames to run after it.</summary>
    static int Run(string line)
    {
        string[] words = line.Split(' ');
        string rest = line.Substring(words[0].Length).Trim();
        switch (words[0])
        {
            case "show":
                Show();
                break;
            case "click":
                Find<Button>(b => b.name == rest || Label(b.gameObject) == rest).onClick.Invoke();
                break;
            case "set":
                Set(words[1], string.Join(" ", words.Skip(2)));
                break;
            case "hover":
                Hover(rest);
                break;
            case "key" when rest == "R":
                Object.FindObjectOfType<StatsManager>()?.Restart();
                break;
            case "key":
                Object.FindObjectOfType<CheatsController>()?.ProcessInput(rest);
                break;
            case "move":
                var player = Find<NewMovement>(p => true);
                player.transform.position = new Vector3(Number(words[1]), Number(words[2]), Number(words[3]));
                player.onGround = words.Length < 5 || words[4] != "air";
                break;
            case "hurt":
                Find<NewMovement>(p => true).GetHurt(int.Parse(words[2]), words[1] == "-" ? null : Find<EnemySpawnableInstance>(e => e.name == words[1]).gameObject);
                break;
            case "spawn":
                new GameObject(rest).AddComponent<EnemySpawnableInstance>();
                break;
            case "finish":
                var stats = Find<StatsManager>(s => true);
                stats.seconds = Number(words[1]);
                stats.stylePoints = int.Parse(words[2]);
                stats.rank = words[3];
                stats.EndLevel();
                break;
            case "load":
                SceneHelper.LoadScene(rest);
                break;
            case "wait":
                return (int)Math.Round(Number(rest) / EngineLoop.Step);
            default:
                Console.WriteLine("Commands: show, click, set, hover, key, move, hurt, spawn, finish, load, wait, quit");
                break;
        }
        return 1;
    }

    // The game runs in the system's culture; commands write numbers with a dot.
    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    static IEnumerable<GameObject> Active() => SceneManager.All.SelectMany(r => r.Tree()).Where(g => g.activeInHierarchy);

    static T Find<T>(Func<T, bool> match) =>
        Active().Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null && match(c)) ?? throw new Exception("No " + typeof(T).Name + " like that here");

    static string TextOf(GameObject g) => g.GetComponent<Text>()?.text ?? g.GetComponent<TMP_Text>()?.text;

    static string Label(GameObject button) => button.Tree().Select(TextOf).FirstOrDefault(t => t != null);

    static void Set(string row, string value)
    {
        var target = Find<Transform>(t => t.name == row).gameObject;
        var dropdown = target.GetComponentInChildren<TMP_Dropdown>();
        var slider = target.GetComponentInChildren<Slider>();
        if (dropdown != null) dropdown.value = int.TryParse(value, out int index) ? index : dropdown.options.FindIndex(o => o.Equals(value, StringComparison.OrdinalIgnoreCase));
        else if (slider != null) slider.value = Number(value);
        else target.GetComponentInChildren<Toggle>().isOn = bool.Parse(value);
    }

    // The pointer leaves what it was over, then enters the named object; with no name it just leaves.
    static void Hover(string name)
    {
        if (hovered != null)
            foreach (var handler in hovered.GetComponents(typeof(Component)).OfType<IPointerExitHandler>()) handler.OnPointerExit(new PointerEventData());
        hovered = name == "" ? null : Find<Transform>(t => t.name == name).gameObject;
        if (hovered != null)
            foreach (var handler in hovered.GetComponents(typeof(Component)).OfType<IPointerEnterHandler>()) handler.OnPointerEnter(new PointerEventData());
    }

    static void Show()
    {
        Console.WriteLine("scene " + SceneHelper.CurrentScene + ", save slot " + GameProgressSaver.currentSlot);
        Console.WriteLine("prefs: " + string.Join(", ", PrefsManager.All.Select(p => p.Key + "=" + p.Value)));
        foreach (var g in Active())
        {
            string row = g.transform.parent?.name;
            if (g.GetComponent<Button>() != null) Console.WriteLine("button " + g.name + ": " + Label(g) + " at " + g.transform.localPosition);
            else if (!string.IsNullOrEmpty(TextOf(g)) && g.transform.parent?.GetComponent<Button>() == null) Console.WriteLine("text " + g.name + ": " + TextOf(g).Replace("\n", " | "));
            if (g.GetComponent<TMP_Dropdown>() is { } dropdown) Console.WriteLine("dropdown " + row + ": " + dropdown.options[dropdown.value]);
            if (g.GetComponent<Toggle>() is { } toggle) Console.WriteLine("toggle " + row + ": " + toggle.isOn);
            if (g.GetComponent<Slider>() is { } slider) Console.WriteLine("slider " + row + ": " + slider.value + " of " + slider.minValue + ".." + slider.maxValue);
            if (g.GetComponent<NewMovement>() is { } player) Console.WriteLine("player: hp " + player.hp + (player.onGround ? ", on the ground at " : ", in the air at ") + g.transform.position);
            if (g.GetComponent<EnemySpawnableInstance>() is { } enemy) Console.WriteLine("enemy " + g.name + (enemy.radiant ? ": radiant, tier " + enemy.radianceTier : ": not radiant"));
            if (g.GetComponent<AlwaysLookAtCamera>() != null) Console.WriteLine("facing the camera: " + g.name + " at " + g.transform.position);
        }
        Console.WriteLine("cheats " + (MonoSingleton<AssistController>.Instance.cheatsEnabled ? "on" : "off") + ", " + (MonoSingleton<OptionsManager>.Instance.paused ? "paused" : "not paused"));
    }
}
