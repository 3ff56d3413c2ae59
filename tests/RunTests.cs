/*
 * Follows a run from start to death: beginning it, the cheat code, radiant enemies, level totals
 * with P-rank replays, and where and by whom a death is reported. BeginRun, which the other test
 * classes also use, opens the run panel and sends each setting as a "set" command. It then returns
 * the output of BEGIN RUN, so it needs the main menu on screen.
 */
using Xunit;

public class RunTests
{
    public static string BeginRun(Play play, params string[] settings)
    {
        play.Do("click ULTRA-NIGHTMARE");
        foreach (var setting in settings) play.Do("set " + setting);
        return play.Do("click BEGIN RUN");
    }

    [Fact]
    public void Begin_run_wipes_and_selects_the_run_slot_and_loads_the_first_level()
    {
        using var play = new Play();
        // A file left in the run's save folder before starting must be gone once a run begins.
        Directory.CreateDirectory(Path.Combine(play.GameDir, "game/Saves/Slot10000"));
        File.WriteAllText(Path.Combine(play.GameDir, "game/Saves/Slot10000/old"), "");
        play.Start();
        Assert.Contains("Applying run to Level 0-1", BeginRun(play, "Difficulty 5"));
        string level = play.Do("show");
        Assert.Contains("scene Level 0-1, save slot 9999", level);
        Assert.Contains("difficulty=5, majorAssist=False", level);
        Assert.False(File.Exists(Path.Combine(play.GameDir, "game/Saves/Slot10000/old")));
        // No P-rank requirement was set, so a D finish still moves on to the next level.
        Assert.Contains("scene Level 0-2", play.After("finish 10 100 D"));
    }

    [Fact]
    public void Cheat_code_opens_the_consent_screen_only_outside_a_run()
    {
        using var play = new Play();
        play.Start();
        play.Do("load Level 0-1");
        string[] code = { "UP", "UP", "DOWN", "DOWN", "LEFT", "RIGHT", "LEFT", "RIGHT", "B", "A" };
        foreach (var key in code) play.Do("key " + key);
        string outside = play.Do("show");
        Assert.Contains("text CheatsConsent: ENABLE CHEATS?", outside);
        // Outside a run the code pauses the game on a consent screen; in a run it neither shows
        // that screen nor pauses.
        Assert.Contains("cheats off, paused", outside);
        play.Do("load Main Menu");
        BeginRun(play);
        foreach (var key in code) play.Do("key " + key);
        string inRun = play.Do("show");
        Assert.DoesNotContain("CheatsConsent", inRun);
        Assert.Contains("keep-enabled=False", inRun);
        Assert.Contains("cheats off, not paused", inRun);
    }

    [Fact]
    public void Enemies_turn_radiant_a_quarter_second_after_enabled_only_in_a_run_above_tier_0()
    {
        using var play = new Play();
        // Seeding a tier-1 completion unlocks tier 2, so Radiance 2 can be set.
        play.Post("ultranightmare/registerCompletedRun/", MainMenuTests.Run("1001", 1));
        play.Start();
        BeginRun(play, "Radiance 2");
        // Radiance starts 0.25 s after an enemy is enabled: still off at 0.2 s and on by 0.3 s. A
        // spawned Husk follows the same delay.
        Assert.Contains("enemy Grunt: not radiant", play.After("wait 0.2"));
        Assert.Contains("enemy Grunt: radiant, tier 2", play.After("wait 0.1"));
        play.Do("spawn Husk");
        Assert.Contains("enemy Husk: radiant, tier 2", play.After("wait 0.3"));
        // After dying, R on the death screen leaves the run. Level 0-1 replayed outside a run
        // keeps enemies plain, and so does a new run at the default tier after a restart.
        play.Do("hurt Grunt 100");
        play.Do("wait 1");
        play.Do("key R");
        Assert.Contains("enemy Grunt: not radiant", play.After("load Level 0-1") + play.After("wait 1"));
        play.Quit();
        play.Start();
        BeginRun(play);
        Assert.Contains("enemy Grunt: not radiant", play.After("wait 1"));
    }

    [Fact]
    public void Level_end_adds_to_the_totals_and_replays_a_level_below_P_when_required()
    {
        using var play = new Play();
        play.Start();
        BeginRun(play);
        // The first run is left through the menu, and its totals must not carry over. The second
        // run's A finish is replayed but still counts, so the end shows 7 + 3 + 5 = 15 s and 70 +
        // 30 + 50 = 150.
        play.Do("finish 100 1000 D");
        play.Do("load Main Menu");
        BeginRun(play, "RequirePRank true");
        Assert.Contains("scene Level 0-1", play.After("finish 7 70 A"));
        Assert.Contains("scene Level 0-2", play.After("finish 3 30 P"));
        play.Do("load Level 7-4");
        string end = play.After("finish 5 50 P");
        Assert.Contains("TOTAL RUN TIME: <color=orange>00:00:15.000</color>", end);
        Assert.Contains("TOTAL STYLE POINTS: <color=orange>150</color>", end);
    }

    [Fact]
    public void A_death_is_reported_where_the_player_last_stood_on_the_ground()
    {
        using var play = new Play();
        play.Start();
        BeginRun(play);
        play.Do("move 1 2 3");
        // The airborne move to y 50 is not used for the report; the last grounded position, 1, 2,
        // 3, is sent.
        play.Do("move 4 50 6 air");
        play.Do("hurt - 100");
        play.Do("wait 1");
        Assert.Contains("\"x\":1,\"y\":2,\"z\":3", play.DeathsSeen(1));
    }

    [Fact]
    public void A_death_names_the_last_enemy_that_hit_or_Unknown_for_a_kill_with_none()
    {
        using var play = new Play();
        play.Start();
        BeginRun(play);
        // The first run takes a hit from no enemy before a Grunt's fatal hit, so Grunt is named.
        // The second run reverses the order and gets Unknown, even though a Grunt hit earlier.
        play.Do("hurt - 10");
        play.Do("hurt Grunt 100");
        play.Do("wait 1");
        // R on the death screen returns to the menu, so BeginRun can start the second run.
        play.Do("key R");
        BeginRun(play);
        play.Do("hurt Grunt 10");
        play.Do("hurt - 100");
        play.Do("wait 1");
        // Waits until both deaths are on the server.
        string deaths = play.DeathsSeen(2);
        Assert.Contains("\"killedBy\":\"Grunt\"", deaths);
        Assert.Contains("\"killedBy\":\"Unknown\"", deaths);
    }
}
