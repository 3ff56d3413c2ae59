/*
 * Covers the menu additions: logging and config persistence, placement of the extra button, the
 * run panel's rows, the radiance slider's limit, whitelist flags, the hall of fame link and the
 * save slot at startup. The static Run helper builds the form for a completed run. Other test
 * classes post that form to seed a player's best tier before the launcher starts.
 */
using Xunit;

public class MainMenuTests
{
    [Fact]
    public void Load_logs_and_writes_a_config_that_the_next_start_reads()
    {
        using var play = new Play();
        string start = play.Start();
        foreach (var line in new[] { "--Loading UltraNIGHTMARE...--", "--Applying patches...--", "--Loading config...--", "--Done. The torment has begun...--" })
            Assert.Contains("[Message:UltraNIGHTMARE] " + line, start);
        // Quitting first lets the launcher write its config to disk before the test reads the
        // file.
        play.Quit();
        string config = Path.Combine(play.GameDir, "game/BepInEx/config/lorlaro.ultranightmare.ultranightmare.cfg");
        Assert.Contains("sendDeathMarkers = true", File.ReadAllText(config));
        // The file is edited between starts and the edit must survive another start, which shows
        // the config is read rather than rewritten with defaults.
        File.WriteAllText(config, File.ReadAllText(config).Replace("showDeathMarkers = true", "showDeathMarkers = false"));
        play.Start();
        play.Quit();
        Assert.Contains("showDeathMarkers = false", File.ReadAllText(config));
    }

    [Fact]
    public void Menu_button_stands_above_continue_and_is_rebuilt_once_after_a_scene_change()
    {
        using var play = new Play();
        play.Start();
        string menu = play.Do("show");
        Assert.Contains("button Continue: CONTINUE at (0, -100, 0)", menu);
        // The added button is a clone of Continue placed above it: y -20 against -100.
        Assert.Contains("button Continue(Clone): ULTRA-NIGHTMARE at (0, -20, 0)", menu);
        Assert.Contains("button BeginRun", play.After("click ULTRA-NIGHTMARE"));
        play.Do("load Level 0-1");
        // After a scene change the menu is rebuilt, and exactly one line naming the button shows
        // it was added only once.
        Assert.Single(play.After("load Main Menu").Split('\n'), line => line.Contains("ULTRA-NIGHTMARE"));
        Assert.Contains("button BeginRun", play.After("click ULTRA-NIGHTMARE"));
    }

    [Fact]
    public void Run_panel_rows_set_the_run_and_show_their_tooltips()
    {
        using var play = new Play();
        play.Start();
        play.Do("click ULTRA-NIGHTMARE");
        play.Do("set Difficulty 4");
        play.Do("set SaveType NO SAVING");
        play.Do("set RequirePRank true");
        Assert.Contains("text Tooltip: Game difficulty.", play.After("hover Difficulty"));
        Assert.Contains("text Tooltip: Type of save.", play.After("hover SaveType"));
        // Hovering over nothing clears the tooltip.
        Assert.DoesNotContain("Tooltip", play.After("hover"));
        Assert.Contains("difficulty=4", play.After("click BEGIN RUN"));
        // With P-ranks required, an S finish replays Level 0-1 instead of moving on.
        Assert.Contains("scene Level 0-1", play.After("finish 10 100 S"));
        play.Do("load Level 3-2");
        string actEnd = play.After("finish 10 100 P");
        Assert.Contains("THE TORMENT CONTINUES.", actEnd);
        // With NO SAVING chosen, the act end still continues the run but offers no save button.
        Assert.DoesNotContain("SAVE RUN & EXIT", actEnd);
    }

    [Theory]
    [InlineData(null, null)]
    [InlineData(0, 1)]
    [InlineData(3, 4)]
    [InlineData(10, 10)]
    public void Radiance_row_reaches_one_tier_above_the_best_completed_run(int? completedTier, int? maximum)
    {
        using var play = new Play();
        if (completedTier != null) play.Post("ultranightmare/registerCompletedRun/", Run("1001", completedTier.Value));
        play.Start();
        string panel = play.After("click ULTRA-NIGHTMARE");
        if (maximum == null) Assert.DoesNotContain("slider Radiance", panel);
        else Assert.Contains($"slider Radiance: 0 of 0..{maximum}", panel);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Whitelist_flags_each_loaded_plugin_it_lacks(bool listed)
    {
        using var play = new Play(whitelisted: listed);
        play.Start();
        string panel = play.After("click ULTRA-NIGHTMARE");
        if (listed)
        {
            Assert.DoesNotContain("FlaggedMods", panel);
            return;
        }
        // An empty whitelist flags every loaded plugin. FLAGGED MODS lists them and OK closes the
        // list again.
        Assert.Contains("text FlaggedMods: NON-WHITELISTED", panel);
        Assert.Contains("text ModList: UKEnemyIdentifier", play.After("click FLAGGED MODS"));
        Assert.DoesNotContain("ModList", play.After("click OK"));
    }

    [Fact]
    public void Hall_of_fame_opens_the_page_the_server_serves()
    {
        using var play = new Play();
        play.Start();
        play.Do("click ULTRA-NIGHTMARE");
        // The URL shown uses the client's base host, while the request itself reaches the server
        // through the proxy that Play sets.
        Assert.Contains("Opening URL: http://runs.example/ultranightmare/leaderboards/", play.Do("click HALL OF FAME"));
        Assert.Contains("Hall of Fame", play.Get("ultranightmare/leaderboards/"));
    }

    [Fact]
    public void A_game_started_on_the_run_slot_starts_on_slot_0()
    {
        using var play = new Play();
        play.Start();
        play.Do("click ULTRA-NIGHTMARE");
        Assert.Contains("save slot 9999", play.After("click BEGIN RUN"));
        play.Quit();
        play.Start();
        // The run slot is not kept as the selected slot across a restart.
        Assert.Contains("save slot 0", play.Do("show"));
    }

    /// <summary>
    /// Posted as a form to registerCompletedRun. Time and style are fixed at 60.000 and 100, tier
    /// fills radiance, and whitelisted becomes True or False through bool.ToString.
    /// </summary>
    public static Dictionary<string, string> Run(string steamId, int tier, bool whitelisted = true) => new()
    {
        ["steamId"] = steamId, ["difficulty"] = "2", ["time"] = "60.000", ["style"] = "100", ["radiance"] = tier.ToString(),
        ["saveType"] = "PER_LAYER", ["pRanksRequired"] = "False", ["usedWhitelistedMods"] = whitelisted.ToString(), ["completionDate"] = "0"
    };
}
