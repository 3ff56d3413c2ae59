/*
 * Drives runs to the final level and checks the end screen, the server's leaderboard and radiance
 * records, and what the menu shows afterwards. Each test builds its own Play. The Complete helper
 * begins a run with the given settings, finishes the first level, jumps to Level 7-4 and finishes
 * it there. It returns the screen shown after that last finish, which the tests then search for
 * text.
 */
using Xunit;
using static RunTests;

public class CompletionTests
{
    /// <summary>
    /// The two finishes set the totals the tests expect: time 10 + 65.5 = 75.5 seconds, shown as
    /// 00:01:15.500, and style 100 + 50 = 150. Both finishes are rank P, so a RequirePRank setting
    /// never forces a replay.
    /// </summary>
    static string Complete(Play play, params string[] settings)
    {
        BeginRun(play, settings);
        play.Do("finish 10 100 P");
        play.Do("load Level 7-4");
        return play.After("finish 65.5 50 P");
    }

    [Fact]
    public void Completing_a_run_shows_and_posts_its_totals_and_quitting_leaves_no_run()
    {
        // Under a German locale the totals must still use a dot before the milliseconds, not a
        // comma.
        using var play = new Play { Locale = "de_DE.UTF-8" };
        play.Start();
        string outside = play.After("load EarlyAccessEnd");
        Assert.Contains("text Text: THE END", outside);
        Assert.Contains("text Coming Soon", outside);
        play.Do("load Main Menu");
        string end = Complete(play, "Difficulty 4");
        Assert.Contains("text Text: <size=48>ULTRANIGHTMARE COMPLETED - <color=red>HARDER</color> (RADIANCE TIER 0)</size>", end);
        Assert.Contains("SAVE TYPE: <color=green>PER LAYER</color> | TOTAL RUN TIME: <color=orange>00:01:15.500</color> | TOTAL STYLE POINTS: <color=orange>150</color>", end);
        Assert.Contains("RADIANCE TIER <color=red>1</color> UNLOCKED FOR FUTURE RUNS", end);
        Assert.DoesNotContain("NON-WHITELISTED", end);
        Assert.DoesNotContain("Coming Soon", end);
        // The columns follow the run's fields: id 1001, difficulty 4, tier 0, time 75.500, style
        // 150, save type, and False for P-ranks required.
        Assert.Contains("<td>1001</td><td>4</td><td>0</td><td>75.500</td><td>150</td><td>PER_LAYER</td><td>False</td>", play.Get("ultranightmare/leaderboards/"));
        Assert.Contains("scene Main Menu, save slot 0", play.After("click Quit Mission"));
        string panel = play.After("click ULTRA-NIGHTMARE");
        // Completing at tier 0 lifts the slider's top to 1, and the removed run slot means no run
        // shows as in progress.
        Assert.Contains("slider Radiance: 0 of 0..1", panel);
        Assert.DoesNotContain("RUN IN PROGRESS", panel);
        Assert.False(Directory.Exists(Path.Combine(play.GameDir, "game/Saves/Slot10000")));
    }

    [Fact]
    public void A_run_with_flagged_mods_says_so_and_is_left_off_the_hall_of_fame()
    {
        using var play = new Play(whitelisted: false);
        play.Start();
        Assert.Contains("NON-WHITELISTED MODS USED, UPLOADED RUN WILL BE HIDDEN BY DEFAULT", Complete(play));
        // In the first test a whitelisted tier-0 completion unlocks tier 1; here the stored
        // maximum stays at 0.
        Assert.Contains("{\"maxRadiance\":0}", play.Get("ultranightmare/getMaxRadiance/1001"));
        Assert.DoesNotContain("<td>1001</td>", play.Get("ultranightmare/leaderboards/"));
    }

    [Theory]
    [InlineData(2, 2, "RADIANCE TIER <color=red>3</color> UNLOCKED FOR FUTURE RUNS")]
    [InlineData(3, 2, null)]
    [InlineData(10, 10, "MAX RADIANCE TIER COMPLETED! CONGRATULATIONS")]
    public void A_tier_unlocks_only_after_a_run_at_the_highest_unlocked_tier_below_10(int unlocked, int tier, string? message)
    {
        using var play = new Play();
        // Posting a completed run at tier unlocked - 1 makes the given tier the highest one
        // unlocked. For example, unlocked 3 posts tier 2, so the (3, 2) case plays below the top
        // and unlocks nothing.
        play.Post("ultranightmare/registerCompletedRun/", MainMenuTests.Run("1001", unlocked - 1));
        play.Start();
        string end = Complete(play, "Radiance " + tier);
        Assert.Contains($"(RADIANCE TIER {tier})", end);
        if (message != null) Assert.Contains(message, end);
        else Assert.DoesNotContain("</color> UNLOCKED", end);
    }
}
