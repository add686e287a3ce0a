/*
 * Tests single rules of the leaderboard, settings loading, level checkpoints and the ClayUI layer,
 * each class getting its own fresh folder and host from GameTest. Leaderboard and settings tests
 * call those classes directly and read the files they leave in the working folder. Level and UI
 * tests start the game with commands, then reach into live objects to set a lock, a selection or
 * the texture list before checking what follows.
 */
using System;
using System.IO;
using System.Linq;
using Clay_cs;
using UnityEngine;
using Xunit;

public class LeaderboardTests : GameTest
{
    /// <summary>
    /// Two fixed goal ids; they only need to differ.
    /// </summary>
    static readonly SerializableGuid GoalA = new SerializableGuid(new Guid("00000000-0000-0000-0000-00000000000a"));
    static readonly SerializableGuid GoalB = new SerializableGuid(new Guid("00000000-0000-0000-0000-00000000000b"));

    static LeaderboardEntry Entry(string name, float time, SerializableGuid goal, ulong steamID = 0) =>
        new LeaderboardEntry { userName = name, time = time, goalID = goal, userSteamID = steamID };

    [Fact]
    public void OneEntryAPlayerAndGoalWhereOnlyAFasterTimeReplaces()
    {
        var board = new Leaderboard();
        // Six adds keep three entries: the slower time is dropped, the faster one replaces it,
        // another goal keeps its own entry, a different id counts as a separate player, and the
        // empty name is refused.
        board.AddEntry(Entry("Ann", 5f, GoalA));
        board.AddEntry(Entry("Ann", 6f, GoalA));
        board.AddEntry(Entry("Ann", 4f, GoalA));
        board.AddEntry(Entry("Ann", 3f, GoalB));
        board.AddEntry(Entry("Ann", 2f, GoalA, steamID: 42));
        board.AddEntry(Entry("", 1f, GoalA));

        Assert.Equal(new[] { ("Ann", 2f, 42ul), ("Ann", 3f, 0ul), ("Ann", 4f, 0ul) }, board.saveData.Entries.Select(e => (e.userName, e.time, e.userSteamID)));
        // Each add also writes leaderboard.json, which holds the same three entries.
        Assert.Equal(3, JsonUtility.FromJson<LeaderboardSave>(File.ReadAllText("leaderboard.json")).Entries.Count);
    }

    [Fact]
    public void EntriesRankByTimeWithinTheirGoal()
    {
        var board = new Leaderboard();
        foreach (var (name, time) in new[] { ("Bob", 3f), ("Cid", 1f), ("Ann", 2f) }) board.AddEntry(Entry(name, time, GoalA));
        board.AddEntry(Entry("Dan", 0.5f, GoalB));

        // Entries of GoalA come back ranked by time, the GoalB entry is left out, and index 3,
        // past the end, gives null.
        Assert.Equal(new[] { "Cid", "Ann", "Bob", null }, Enumerable.Range(0, 4).Select(i => board.GetEntryAtIdx(SerializableGuid.Empty, GoalA, i)?.userName));
    }
}

public class SettingsTests : GameTest
{
    [Fact]
    public void LoadKeepsFullVolumeWithoutAGoodFileAndAFileReplacesTheWholeStruct()
    {
        // Without a file Load gives the defaults, full volume among them.
        Assert.Equal(1f, GlobalSettings.Load().globalVolume);

        Directory.CreateDirectory(GlobalSettings.GetSettingsDir());
        // Broken JSON also falls back to the defaults.
        File.WriteAllText(GlobalSettings.GetSettingsPath(), "{ not json");
        Assert.Equal(1f, GlobalSettings.Load().musicVolume);

        // A file with only two fields replaces the whole struct, so globalVolume, absent from the
        // file, reads 0 and not the default 1.
        File.WriteAllText(GlobalSettings.GetSettingsPath(), "{\"musicVolume\":0.25,\"vSyncCount\":3}");
        var partial = GlobalSettings.Load();
        Assert.Equal((0.25f, 3, 0f), (partial.musicVolume, partial.vSyncCount, partial.globalVolume));
    }
}

public class LevelTests : GameTest
{
    [Fact]
    public void CheckpointKeepsItsFirstHitUnlessLockedAndResetLevelClearsTheGoals()
    {
        // Only the level is loaded; Reset is not pressed.
        Do("wait 0.2\npress Submit\nwait 1");
        var level = Player.instance.currentLevel;
        var (first, second) = (level.goals[0].finish, level.goals[1].finish);
        second.IsLocked = true;
        // A kinematic box tagged Player is moved onto checkpoints to trigger them.
        var probe = new GameObject("Probe") { tag = "Player" };
        probe.AddComponent<BoxCollider>();
        probe.AddComponent<Rigidbody>().isKinematic = true;
        // Visit holds the probe on the checkpoint for 0.1 s, then far below for 0.1 s, so the next
        // visit enters it anew.
        void Visit(Checkpoint checkpoint)
        {
            probe.transform.position = checkpoint.transform.position;
            Do("wait 0.1");
            probe.transform.position = Vector3.down * 10f;
            Do("wait 0.1");
        }

        Visit(first);
        var firstHit = first.FirstHitTime;
        Visit(first);
        Visit(second);
        // The second visit keeps FirstHitTime and moves LastHitTime on, the locked goal stays
        // incomplete, and the level's completion and lastGoal come from the first goal.
        Assert.Equal(firstHit, first.FirstHitTime);
        Assert.True(first.LastHitTime > firstHit);
        Assert.False(second.IsCompleted);
        Assert.True(level.isCompleted);
        Assert.Same(level.goals[0], level.lastGoal);

        // ResetLevel clears completion on the checkpoint and on the level.
        level.ResetLevel();
        Do("wait 0.1");
        Assert.False(first.IsCompleted);
        Assert.False(level.isCompleted);

        // Once unlocked, the second goal becomes lastGoal, and visiting the first again afterwards
        // does not take that back.
        second.IsLocked = false;
        Visit(first);
        Visit(second);
        Visit(first);
        Assert.Same(level.goals[1], level.lastGoal);
    }
}

public class UiTests : GameTest
{
    [Fact]
    public void NavigationStopsWhileATextFieldIsEdited()
    {
        // Reaching the goal and waiting four seconds brings up the single name field.
        StartRun();
        Do("hold Accel\nwait 2.5\nrelease Accel\nwait 4");
        // Submit begins editing, and while editing Navigate must leave the selection on the field.
        Do("press Submit\npress Navigate 0 -1");
        var field = ClayUI.instance.textFields.Single();
        Assert.True(field.Value.isBeingEdited);
        Assert.Equal(field.Key, ClayUI.instance.selectedID);

        // A second Submit ends editing, after which Navigate moves on to the Submit button.
        Assert.Contains("selected: Submit", Do("press Submit\npress Navigate 0 -1\nscreen"));
    }

    [Fact]
    public void AFrameOfTheMostCommandsStillOutlinesTheSelection()
    {
        var ui = ClayUI.instance;
        Do("wait 0.2");
        ui.selectedID = 0;
        // The frame is built by hand between StartUpdate and EndUpdate, from one button and 509
        // boxes.
        ui.StartUpdate();
        ClayUI.Button("Pick");
        for (int i = 0; i < 509; i++) new Box("fill" + i).BackgroundColor(Color.black).Build().Dispose();
        ui.EndUpdate();
        // 513 commands come out, and the one at index 1 must still be the border outlining the
        // selection.
        Assert.Equal(513, ui.lastElementCount);
        Assert.Equal(Clay_RenderCommandType.CLAY_RENDER_COMMAND_TYPE_BORDER, ui.lastElements[1].commandType);
    }

    [Fact]
    public void AMissingImageDrawsAPinkPlaceholder()
    {
        // One image is removed from the texture list before the level loads, so the prompt using
        // it draws a 100 by 100 rectangle with green between 0.75 and 0.76 instead, and a log
        // names the missing image.
        ClayUI.instance.uiTextures = ClayUI.instance.uiTextures.Where(t => t.name != "XboxSeriesX_View").ToArray();
        Do("wait 0.2\npress Submit\nwait 2");
        Assert.Contains(ClayUI.instance.lastElements.Take(ClayUI.instance.lastElementCount), e =>
            e.commandType == Clay_RenderCommandType.CLAY_RENDER_COMMAND_TYPE_RECTANGLE && e.gpu.size.x == 100f && e.gpu.size.y == 100f && e.gpu.color.y > 0.75f && e.gpu.color.y < 0.76f);
        Assert.Contains(Logs, l => l.Contains("Image XboxSeriesX_View not found!"));
    }

    [Fact]
    public void TextPopupsFillThreeSlotsThenReplaceTheOneEndingSoonest()
    {
        var ui = GlobalUI.instance;
        Do("wait 0.2");
        // Durations 1, 3 and 2 fill the three slots; the fourth popup, with the default duration,
        // takes the slot of the one ending soonest and is shown first.
        ui.TextPopup("one", 1f);
        ui.TextPopup("two", 3f);
        ui.TextPopup("three", 2f);
        ui.TextPopup("four");
        var screen = Do("wait 0.1\nscreen");
        Assert.Equal(new[] { "four", "two", "three" }, new[] { "one", "two", "three", "four" }.Where(t => screen.Contains($"  {t}\n")).OrderBy(t => screen.IndexOf($"  {t}\n")));

        // By now three has the nearest end, so five takes its slot while four and two stay.
        Do("wait 2.5");
        ui.TextPopup("five", 5f);
        screen = Do("wait 0.1\nscreen");
        Assert.Equal(new[] { "four", "two", "five" }, new[] { "two", "three", "four", "five" }.Where(t => screen.Contains($"  {t}\n")).OrderBy(t => screen.IndexOf($"  {t}\n")));
    }
}
