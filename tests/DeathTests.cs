/*
 * Checks what follows a death: the screen text, the wiped run save, the report posted to the
 * server, what the R key does, and the markers for other players' deaths. Die deals 100 damage
 * from the named killer and waits a second, so the death screen and report have time to appear.
 * DeathsSeen then polls the server until the report arrives.
 */
using Xunit;
using static RunTests;

public class DeathTests
{
    static string Die(Play play, string killer = "Grunt")
    {
        play.Do($"hurt {killer} 100");
        return play.After("wait 1");
    }

    [Fact]
    public void Death_in_a_run_wipes_its_save_reports_it_and_ends_the_torment()
    {
        using var play = new Play { Locale = "de_DE.UTF-8" };
        play.Start();
        BeginRun(play);
        // The report rounds coordinates to three decimals, so 1.23456 becomes 1.235 and -2 stays
        // -2 in the JSON matched below.
        play.Do("move 1.23456 0 -2");
        string screen = Die(play);
        Assert.Contains("save slot 0", screen);
        Assert.Contains("text YouDiedText: THE TORMENT HAS ENDED. |  |  |  |  | PRESS R TO EXIT", screen);
        Assert.False(Directory.Exists(Path.Combine(play.GameDir, "game/Saves/Slot10000")));
        // deathDate is matched loosely because it takes the time of the death.
        Assert.Matches("\"x\":1.235,\"y\":0,\"z\":-2,\"steamId\":\"1001\",\"levelId\":\"Level 0-1\",\"deathDate\":\"[^\"]+\",\"killedBy\":\"Grunt\"", play.DeathsSeen(1));
    }

    [Fact]
    public void Death_is_not_sent_when_the_setting_is_off_and_the_game_shows_its_own_outside_a_run()
    {
        using var play = new Play();
        // The config is written before the first Start, so the launcher reads sendDeathMarkers as
        // off from its very first load.
        Directory.CreateDirectory(Path.Combine(play.GameDir, "game/BepInEx/config"));
        File.WriteAllText(Path.Combine(play.GameDir, "game/BepInEx/config/lorlaro.ultranightmare.ultranightmare.cfg"), "[UltraNightmareConfig]\nsendDeathMarkers = false\n");
        play.Start();
        BeginRun(play);
        Assert.Contains("THE TORMENT HAS ENDED.", Die(play));
        play.Do("key R");
        play.Do("load Level 0-1");
        Assert.Contains("text YouDiedText: YOU DIED", Die(play));
        // No report ever arrives, so DeathsSeen runs to its ten-second limit and returns the empty
        // list.
        Assert.Equal("[]", play.DeathsSeen(1));
    }

    [Fact]
    public void R_restarts_unless_dead_in_a_run_where_the_black_screen_ends_the_run()
    {
        using var play = new Play();
        play.Start();
        BeginRun(play);
        // A hit that leaves the player alive lets R restart at full health. After a fatal hit R
        // does nothing until the death screen is up a second later; then it leaves the run for the
        // menu. Outside a run, R after a death restarts the level as usual.
        play.Do("hurt Grunt 10");
        Assert.Contains("player: hp 100", play.After("key R"));
        play.Do("hurt Grunt 100");
        Assert.Contains("player: hp 0", play.After("key R"));
        play.Do("wait 1");
        Assert.Contains("scene Main Menu", play.After("key R"));
        play.Do("load Level 0-1");
        Die(play);
        Assert.Contains("player: hp 100", play.After("key R"));
    }

    [Fact]
    public void Other_players_deaths_show_as_markers_in_the_same_scene_difficulty_and_tier()
    {
        using var play = new Play();
        play.Start("1001");
        BeginRun(play);
        play.Do("move 3 4 5");
        Die(play);
        // Waiting until the first death is on the server keeps it from being lost when the
        // launcher quits.
        play.DeathsSeen(1);
        play.Quit();
        // The base death matches what player 2002 sees: Level 0-1, difficulty 2, tier 0. The loop
        // posts three copies, each differing in one field, and none of them may show. That leaves
        // exactly two markers: this death and player 1001's.
        var death = new Dictionary<string, string> { ["X"] = "7", ["Y"] = "0", ["Z"] = "0", ["steamId"] = "3003", ["levelId"] = "Level 0-1", ["deathDate"] = "0", ["difficulty"] = "2", ["radiance"] = "0", ["killedBy"] = "" };
        play.Post("ultranightmare/registerDeath/", death);
        foreach (var (key, value) in new[] { ("levelId", "Level 0-2"), ("difficulty", "3"), ("radiance", "1") })
            play.Post("ultranightmare/registerDeath/", new(death) { [key] = value });
        play.Start("2002");
        BeginRun(play);
        string level = play.Do("show");
        Assert.Equal(2, level.Split("facing the camera: DeathMarker(Clone)").Length - 1);
        Assert.Contains("facing the camera: DeathMarker(Clone) at (3, 4, 5)", level);
        Assert.Matches(@"text Data: 1001 \| \d{4}-\d\d-\d\d \d\d:\d\d:\d\d \| Killed by: Grunt", level);
        // A deathDate of 0 is shown as the start of the epoch, and an empty killedBy leaves the
        // line ending after the last separator.
        Assert.Contains("text Data: 3003 | 1970-01-01 00:00:00 | \n", level);
        play.Quit();
        string config = Path.Combine(play.GameDir, "game/BepInEx/config/lorlaro.ultranightmare.ultranightmare.cfg");
        File.WriteAllText(config, File.ReadAllText(config).Replace("showDeathMarkers = true", "showDeathMarkers = false"));
        play.Start("2002");
        // With markers hidden, the launcher prints no death data when the run begins.
        Assert.DoesNotContain("\"steamId\"", BeginRun(play));
        Assert.DoesNotContain("DeathMarker", play.Do("show"));
    }
}
