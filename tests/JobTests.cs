/*
 * Drives the running game the way a player would, one feature per test, through the text commands
 * of the Host created by the GameTest base class. Each test sends input and waits through Do,
 * reads the rendered labels with the screen command or clicks them through Find, and then checks
 * live objects such as Player.instance and GlobalUI.instance directly. Most tests begin with
 * StartRun so the level is loaded and the intro's pause is over. Tests that need a second start
 * call Restart, which replaces the host while the settings and leaderboard files in the temporary
 * folder stay.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// One test a job of the game, driven as the example drives it: input commands and frames.
/// </summary>
public class JobTests : GameTest
{
    [Fact]
    public void MainMenuShowsItsButtonsAndCountsAndTakesNavigationAndClicks()
    {
        // Each screen line holds an x and y position, two spaces, then the label; searching for
        // two spaces before the text and a newline after it matches whole labels only.
        var screen = Do("wait 0.2\nscreen");
        foreach (var text in new[] { "Play", "Settings", "Quit", "Goals: 0/6", "Recordings: 0/2" }) Assert.Contains($"  {text}\n", screen);
        // Everything after the first line is searched, so the first element listed there must sit
        // at x 960 and y 50.
        Assert.Matches(@"^ +960 +50  \w+\n", screen.Split('\n', 2)[1]);
        Assert.Contains("selected: Play", screen);

        // Navigate with y -1 moves the selection from Play on to Settings.
        Assert.Contains("selected: Settings", Do("press Navigate 0 -1\nscreen"));
        // Click looks up the label's position on screen and clicks there, so it fails the test if
        // the label is not shown.
        Click("Settings");
        Assert.Equal(MainMenuState.Settings, GlobalUI.instance.mainMenuState);
    }

    [Fact]
    public void SettingsApplyLiveCancelRestoresAndSaveLastsToTheNextStart()
    {
        Do("wait 0.2");
        Click("Settings");
        // The bus object is taken before the drag so the same object can be read again after
        // Cancel.
        var volume = GlobalUI.instance.busVolumeGlobal;
        var y = Find("Global Volume").Split(' ')[1];
        // The drag presses on the volume row at x 1000 and releases at x 800, which is expected to
        // leave 29, checked to a whole number.
        Do($"mouse 1000 {y}\nhold Click\nwait 0.1\nmouse 800 {y}\nwait 0.1\nrelease Click\nwait 0.1");
        Assert.Equal(29f, volume.GetGlobalValue(), 0);
        Assert.Contains("  29%\n", Do("screen"));

        // Cancel must bring back the 100 that the page opened with, even though the drag applied
        // its value live.
        Click("Cancel");
        Assert.Equal(100f, volume.GetGlobalValue());

        Click("Settings");
        // Clicking x 800 on the same row sets 29 again, so that this value is the one saved.
        Do($"mouse 800 {y}\npress Click");
        // Clicking the current vsync label opens its choices, and picking Two Frames applies at
        // once.
        Click("One Frame (Default)");
        Click("Two Frames");
        Assert.Equal(2, QualitySettings.vSyncCount);
        Click("Save");
        // Saving is awaited by polling the captured log up to 100 times 20 ms, about two seconds,
        // before the file is checked.
        bool Saved() { lock (Logs) return Logs.Contains("Saved settings successfully!"); }
        for (int i = 0; i < 100 && !Saved(); i++) System.Threading.Thread.Sleep(20);
        Assert.True(File.Exists(GlobalSettings.GetSettingsPath()));

        // Vsync is set back to 1 by hand, so a count of 2 after the restart can only come from the
        // saved file.
        QualitySettings.vSyncCount = 1;
        Restart();
        Assert.Equal(29f, GlobalUI.instance.busVolumeGlobal.GetGlobalValue(), 0);
        Assert.Equal(2, QualitySettings.vSyncCount);
    }

    [Fact]
    public void QuitEndsTheGame()
    {
        Do("wait 0.2");
        Click("Quit");
        Assert.True(Game.Quit);
    }

    [Fact]
    public void PlayLoadsTheLevelAndTheIntroPausesUntilReset()
    {
        // Submit on the selected Play button loads the level, and two seconds later the intro
        // shows its Drive prompt with the player locked.
        var screen = Do("wait 0.2\npress Submit\nwait 2\nscreen");
        Assert.Contains("  Drive\n", screen);
        Assert.True(Player.instance.inIntro);
        Assert.True(Player.instance.IsLocked);

        // Reset ends the intro and unlocks the player; the screen then shows a time beginning with
        // 0. and the Accelerate prompt.
        screen = Do("press Reset\nwait 1.5\nscreen");
        Assert.False(Player.instance.inIntro);
        Assert.False(Player.instance.IsLocked);
        Assert.Contains("  0.", screen);
        Assert.Contains("  Accelerate\n", screen);
    }

    [Fact]
    public void RidingSpeedsUpSteersBrakesReversesJumpsAndLeavesTracks()
    {
        // The front wheel's offset is taken before driving, so the later check shows it stays
        // fixed to the body.
        var player = StartRun();
        var wheelOffset = player.FrontWheel.position - player.Body.position;
        Do("hold Accel\nwait 0.8");
        Assert.True(player.Body.linearVelocity.z > 5f);
        Assert.True(player.IsFrontOnGround && player.IsRearOnGround);
        Assert.True(wheelOffset == player.FrontWheel.position - player.Body.position);
        Assert.True(player.SpeedRTCP.GetValue(player.Body.gameObject) > 5f);
        Assert.True(player.RpmRTCP.GetValue(player.Body.gameObject) > 0f);
        // More than four vertices in the back track mesh shows that tracks were laid while
        // driving.
        Assert.True(player.trackMeshFilterBack.mesh.vertices.Length > 4);

        // Turning right for 0.3 s, then holding Accel at -1 for 1.6 s, must leave the body facing
        // partly along +x, leaning, and moving backwards at more than 2 along its own forward
        // axis.
        Do("hold Turn 1\nwait 0.3\nrelease Turn\nhold Accel -1\nwait 1.6\nrelease Accel");
        Assert.True(player.Body.transform.forward.x > 0.05f);
        Assert.True(player.CharacterAnimator.GetFloat("LeanL") + player.CharacterAnimator.GetFloat("LeanR") > 0f);
        Assert.True(Vector3.Dot(player.Body.linearVelocity, player.Body.transform.forward) < -2f);

        // A short jump curve, 0.4 falling linearly to 0 over half a second, replaces the player's
        // own so the height reached is predictable.
        player.JumpStrengthCurve = AnimationCurve.Linear(0f, 0.4f, 0.5f, 0f);
        Do("wait 0.2\nhold Jump\nwait 0.3");
        Assert.True(player.Body.position.y > 1.5f);
        // Three seconds after release the body is back at height 1 to two decimals.
        Do("release Jump\nwait 3");
        Assert.Equal(1f, player.Body.position.y, 2);
    }

    [Fact]
    public void PrevCheckpointRespawnsAndResetAlsoRestartsTheRun()
    {
        var player = StartRun();
        // Driving first makes sure PrevCheckpoint really moves the body back to the start at (0,
        // 1, 0).
        Do("hold Accel\nwait 0.5\nrelease Accel\npress PrevCheckpoint\nwait 0.1");
        Assert.True(player.Body.position == new Vector3(0f, 1f, 0f));

        Do("hold Accel\nwait 0.9\nrelease Accel");
        Assert.True(player.State.RunTime > 0.5f);
        // Unlike PrevCheckpoint, Reset also restarts the run: RunTime drops below zero and the
        // body returns to the start.
        Do("press Reset\nwait 0.1");
        Assert.True(player.State.RunTime < 0f);
        Assert.True(player.Body.position == new Vector3(0f, 1f, 0f));
    }

    [Fact]
    public void PauseStopsTimeAndMainMenuLeavesTheLevel()
    {
        StartRun();
        // Time.time read right after pausing must be unchanged after a further second of waiting.
        Do("press Menu");
        var paused = Time.time;
        var screen = Do("wait 1\nscreen");
        Assert.Equal(paused, Time.time);
        foreach (var text in new[] { "Continue", "Reset", "UI Debug", "Replay Debug", "Main Menu" }) Assert.Contains($"  {text}\n", screen);
        // UI Debug adds a line naming the pause menu with its width and height.
        Click("UI Debug");
        Assert.Matches(@"  pausemenu \d+x\d+\n", Do("screen"));

        // Main Menu unloads the level scene, so a second later no player is left and the main
        // menu's Play label is back.
        Click("Main Menu");
        Do("wait 1");
        Assert.Null(Player.instance);
        Assert.False(SceneManager.GetSceneByName(SceneBuilder.Level).isLoaded);
        Assert.Contains("  Play\n", Do("screen"));
    }

    [Fact]
    public void FinishingAGoalShowsItSavesTheReplayAndCountsTheGoal()
    {
        var player = StartRun();
        // In this scene 2.5 s of accelerating reaches the goal shown as Goal North.
        var screen = Do("hold Accel\nwait 2.5\nrelease Accel\nscreen");
        Assert.True(player.currentLevel.isCompleted);
        Assert.Contains("  Goal North\n", screen);
        // The run time is shown with three decimals, the same F3 format used here.
        Assert.Contains($"  {player.State.LastRunTime:F3}\n", screen);
        var replays = Directory.GetFiles(Path.Combine(FileManagement.GetUserFilesDir(), "replays"));
        // Exactly one replay file is written, its name built from the level, the replay's frame
        // count and a further part ending in .json.
        Assert.Matches($"replay-level4-{player.currentCompletedReplay.FrameCount}-.*\\.json$", Assert.Single(replays));

        Do("press Menu");
        Click("Main Menu");
        // The goal counter on the main menu goes from 0/6 to 1/6.
        Assert.Contains("  Goals: 1/6\n", Do("wait 1\nscreen"));
    }

    [Fact]
    public void LeaderboardTakesANameAndKeepsTheEntryForTheNextStart()
    {
        var player = StartRun();
        // Four more seconds after the goal bring up the name field, still showing its placeholder.
        var screen = Do("hold Accel\nwait 2.5\nrelease Accel\nwait 4\nscreen");
        Assert.Contains("  <your name here>\n", screen);
        // Submitting with the placeholder in place must not mark the score as submitted.
        Click("Submit");
        Assert.False(player.State.SubmittedScore);

        // Submit starts editing the field and type enters the name; the Submit button is clicked
        // afterwards to send the entry.
        Do("press Submit\ntype Alice\nwait 0.1");
        Click("Submit");
        // The entry lands in leaderboard.json in the working folder, which is the base class's
        // temporary folder.
        Assert.Contains("\"userName\":\"Alice\"", File.ReadAllText("leaderboard.json"));
        Assert.Single(Do("screen").Split('\n'), l => l.EndsWith("  Alice"));

        // Play Again clears the level's completion and restarts the run.
        Click("Play Again");
        Assert.False(player.IsLevelCompleted);
        Assert.True(player.State.RunTime < 0f);

        // After the restart the entry is read back from the file, and it must be the only one.
        Restart();
        Assert.Equal("Alice", StartRun().LeaderboardInstance.saveData.Entries.Single().userName);
    }

    [Fact]
    public void ReplayDebugStepsThroughFramesAndResumesRecordingThere()
    {
        var player = StartRun();
        // F3 after half a second of driving opens the replay debug view.
        var screen = Do("hold Accel\nwait 0.5\nkey f3\nscreen");
        Assert.True(player.IsInReplayMode);
        Assert.Contains("  Replay (", screen);
        // |< goes to the first frame and each > steps one frame on, so two steps show Frame 2 with
        // its recorded downforce.
        Click("|<");
        Click(">");
        Click(">");
        screen = Do("screen");
        Assert.Contains("  Frame 2\n", screen);
        Assert.Contains("  Downforce: (-0.00, -3.00, -0.00) (3.000)\n", screen);

        // Recording goes on from the frame after the one shown, a few steps ago.
        Click("x");
        Assert.False(player.IsInReplayMode);
        Assert.InRange(player.GlobalReplayFrameIdx, 3, 8);
    }

    [Fact]
    public void GhostMarkerPlaysItsReplayOnAGhostAndCountsAsFound()
    {
        var player = StartRun();
        // Driving forward and then back is the route this test uses to reach the first recording
        // marker.
        Do("hold Accel\nwait 1\nhold Accel -1\nwait 0.9\nrelease Accel\nwait 0.5");
        var replay = JsonUtility.FromJson<CompressedReplay>(player.currentLevel.markers[0].replayAsset.text);
        // Every position of the marker's replay, decoded from its JSON asset, so the ghost's place
        // can be looked up as a frame index.
        var positions = Enumerable.Range(0, replay.FrameCount).Select(i => replay.GetFrameAt(i).Position).ToList();
        var ghost = UnityEngine.Object.FindAnyObjectByType<ReplayHost>().replayObjectInstances[0].transform;
        Assert.True(ghost.gameObject.activeSelf);

        // The ghost moves on by one recorded frame for each of the player's frames.
        var (playerFrame, ghostFrame) = (player.GlobalReplayFrameIdx, positions.FindIndex(p => p == ghost.position));
        Do("wait 0.1");
        // FindIndex takes the first match, so this check relies on the ghost's position not having
        // appeared earlier in the replay.
        Assert.True(positions[ghostFrame + player.GlobalReplayFrameIdx - playerFrame] == ghost.position);
        // The marker's effect aims at a point on the ghost's recorded path.
        Assert.Contains(player.currentLevel.markers[0].triggerVFX.GetVector3("TargetPosition_position"), positions);
        // Finding the marker is stored once in the save game and counted on screen as 1/1.
        Assert.Single(SaveGameSystem.Instance.saveGame.foundMarkers);
        Assert.Contains("  Recordings found: 1/1\n", Do("screen"));
    }

    [Fact]
    public void PingPickupSetsTheTimerAndHidesUntilReset()
    {
        var player = StartRun();
        Do("hold Accel\nwait 1\nrelease Accel");
        // The first ping device is picked up on the way, which hides it and sets PingTimer to a
        // time after now but no later than now plus the device's duration.
        var ping = player.currentLevel.pingDevices[0];
        Assert.False(ping.gameObject.activeSelf);
        Assert.True(player.State.PingTimer > Time.time && player.State.PingTimer <= Time.time + ping.duration);

        // Reset shows the pickup again.
        Do("press Reset\nwait 0.1");
        Assert.True(ping.gameObject.activeSelf);
    }

    [Fact]
    public void FlagWavesOnceAndWheelDustFollowsGroundContact()
    {
        var player = StartRun();
        var effects = UnityEngine.Object.FindAnyObjectByType<EffectsManager>();
        var flag = UnityEngine.Object.FindAnyObjectByType<FlagsEffect>().Anim;
        Do("hold Accel\nwait 0.8");
        // Either wave direction passes; the test only checks that driving started one.
        Assert.True(flag.GetBool(Animator.StringToHash("WaveForward")) || flag.GetBool(Animator.StringToHash("WaveBackward")));
        Assert.True(effects.RearWheelParticles.emission.enabled);
        Assert.True(effects.ReadWheelTrail.emitting);
        // While the rear wheel touches the ground, its dust is emitted with a positive upward
        // velocity over its lifetime.
        Assert.True(effects.RearWheelParticles.velocityOverLifetime.y.constant > 0f);

        // Reversing and then holding Jump lifts the bike off the ground, which must stop both the
        // rear particles and the trail.
        Do("release Accel\nhold Accel -1\nwait 0.6\nrelease Accel\nhold Jump\nwait 0.3");
        Assert.False(effects.RearWheelParticles.emission.enabled);
        Assert.False(effects.ReadWheelTrail.emitting);
    }

    [Fact]
    public void FurShellsGetTheirLayerAndSpeedAndTheTailRestsOnRespawn()
    {
        var player = StartRun();
        var shells = UnityEngine.Object.FindAnyObjectByType<Shellify>().transform;
        // Child 0 is skipped; each later child's second material is a shell layer, and the layers
        // must read 0.25, 0.5, 0.75 and 1 in child order.
        var layers = Enumerable.Range(1, shells.childCount - 1).Select(i => shells.GetChild(i).GetComponent<SkinnedMeshRenderer>().materials[1]).ToList();
        Assert.Equal(new[] { 0.25f, 0.5f, 0.75f, 1f }, layers.Select(m => m.GetFloat("_ShellPercent")));

        // The tail bone is twisted by 30 degrees by hand, and PrevCheckpoint must return it to the
        // rotation it had at the start.
        var bone = player.TailAnim.bones[1];
        var rest = bone.localRotation;
        Do("hold Accel\nwait 0.5");
        // Driving gives every shell layer a positive speed.
        Assert.All(layers, m => Assert.True(m.GetFloat("_Speed") > 0f));
        bone.localRotation = Quaternion.Euler(30f, 0f, 0f);
        Do("release Accel\npress PrevCheckpoint\nwait 0.1");
        Assert.Equal(0f, Quaternion.Angle(rest, bone.localRotation), 3);
    }

    [Fact]
    public void HardLandingPostsTheSuspensionSound()
    {
        StartRun();
        // Half a second after the jump is released no suspension sound has been logged yet; two
        // seconds later the landing must have posted one.
        Do("hold Jump\nwait 0.6\nrelease Jump\nwait 0.5");
        Assert.DoesNotContain(Logs, l => l.Contains("Play_Suspension"));
        Do("wait 2");
        Assert.Contains(Logs, l => l.Contains("[sound] Play_Suspension on"));
    }
}
