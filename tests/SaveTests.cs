/*
 * Covers act ends within a run: the replacement for the intermission screen, saving and exiting,
 * resuming from the save with its own settings, and handling of an existing or orphaned run save.
 * SaveAtFirstActEnd jumps to Level 3-2 and finishes it with a P rank. It then saves and exits,
 * returning the screen that follows.
 */
using System.Text;
using Xunit;
using static RunTests;

public class SaveTests
{
    static string SaveAtFirstActEnd(Play play)
    {
        play.Do("load Level 3-2");
        play.Do("finish 60 100 P");
        return play.After("click SAVE RUN & EXIT");
    }

    [Fact]
    public void Intermission_in_a_run_offers_to_continue_or_save_and_plays_as_the_game_has_it_outside()
    {
        using var play = new Play();
        play.Start();
        // Outside a run the intermission scene keeps its usual text.
        string outside = play.After("load Intermission1");
        Assert.Contains("text Intermission: INTERMISSION", outside);
        Assert.DoesNotContain("ACT COMPLETE", outside);
        play.Do("load Main Menu");
        BeginRun(play);
        play.Do("load Level 3-2");
        string actEnd = play.After("finish 60 100 P");
        Assert.DoesNotContain("INTERMISSION", actEnd);
        Assert.Contains("text Text: ACT COMPLETE |  |  |  | YOU MAY <color=orange>CONTINUE</color> THE TORMENT | OR YOU MAY NOW <color=orange>SAVE & EXIT</color> YOUR RUN", actEnd);
        Assert.Contains("button Insert: CONTINUE RUN", actEnd);
        Assert.Contains("button Menu: SAVE RUN & EXIT", actEnd);
        // Continuing applies the run to the next act's first level, 4-1.
        Assert.Contains("Applying run to Level 4-1", play.Do("click CONTINUE RUN"));
    }

    [Theory]
    [InlineData("PER ACT")]
    [InlineData("PER LAYER")]
    public void Save_and_exit_at_an_act_end_resumes_at_the_next_act_with_its_settings(string saveType)
    {
        using var play = new Play();
        // A tier-0 completion unlocks tier 1 for the Radiance 1 setting.
        play.Post("ultranightmare/registerCompletedRun/", MainMenuTests.Run("1001", 0));
        play.Start();
        BeginRun(play, "Difficulty 3", "SaveType " + saveType, "RequirePRank true", "Radiance 1");
        Assert.Contains("scene Main Menu, save slot 0", SaveAtFirstActEnd(play));
        // The save file holds Base64 of UTF-8 JSON text.
        string save = Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(Path.Combine(play.GameDir, "game/Saves/Slot10000/unsave.un"))));
        Assert.Contains("\"levelId\":16,\"difficulty\":3,\"radianceTier\":1", save);
        Assert.Contains("\"RequirePRanks\":true,\"IsUsingWhitelistedMods\":true", save);
        play.Quit();
        string prefs = Path.Combine(play.GameDir, "game/prefs.txt");
        // The game's own difficulty and assist prefs are changed between sessions, so continuing
        // must restore the run's stored difficulty 3 and assist off.
        File.WriteAllText(prefs, File.ReadAllText(prefs).Replace("difficulty=3", "difficulty=1").Replace("majorAssist=False", "majorAssist=True"));
        play.Start();
        string panel = play.After("click ULTRA-NIGHTMARE");
        // The save type's colour is left unmatched; only the text after it is checked.
        Assert.Contains("text RunInfo: MISSION 4-1 | <color=orange>HARD</color> | <color=", panel);
        Assert.Contains(saveType + "</color> | RADIANCE TIER 1 | <color=yellow>P</color>-RANKS REQUIRED", panel);
        Assert.Contains("Applying run to Level 4-1", play.Do("click CONTINUE RUN"));
        string level = play.Do("show");
        Assert.Contains("scene Level 4-1, save slot 9999", level);
        Assert.Contains("difficulty=3, majorAssist=False", level);
        Assert.Contains("enemy Grunt: radiant, tier 1", play.After("wait 0.3"));
    }

    [Fact]
    public void A_new_run_keeps_the_save_until_begun_a_flagged_save_says_so_and_an_orphan_slot_is_wiped()
    {
        using var play = new Play(whitelisted: false);
        play.Start();
        BeginRun(play, "SaveType PER ACT");
        SaveAtFirstActEnd(play);
        // A save made with flagged mods is marked as such in the panel.
        Assert.Contains("text ModNonWhitelistWarning: THIS RUN USED NON-WHITELISTED MODS", play.After("click ULTRA-NIGHTMARE"));
        // Choosing a new run shows the begin panel without the saved run's info.
        string mainPanel = play.After("click START NEW RUN");
        Assert.Contains("button BeginRun", mainPanel);
        Assert.DoesNotContain("RunInfo", mainPanel);
        string slot = Path.Combine(play.GameDir, "game/Saves/Slot10000");
        play.Quit();
        // Removing only the save file leaves a slot folder with no save. On the next start it is
        // not taken as a run in progress, and the folder is wiped.
        File.Delete(Path.Combine(slot, "unsave.un"));
        play.Start();
        Assert.DoesNotContain("RUN IN PROGRESS", play.After("click ULTRA-NIGHTMARE"));
        Assert.False(Directory.Exists(slot));
    }
}
