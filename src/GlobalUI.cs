/*
 * Runs the game's whole screen-space UI from one persistent singleton that decides, frame by
 * frame, whether the main menu or the level scene is loaded, and draws menus, HUD, leaderboard and
 * popups through the ClayUI immediate-mode layer. Each Update reads navigation input and sets the
 * time scale, then applies any scheduled scene switch and updates the screen fade. It then
 * declares every UI element between clayI.StartUpdate and clayI.EndUpdate. Button handlers never
 * switch scenes directly: they set nextLevelIdx and loadNextLevelAt, HandleFade fades toward that
 * moment, and Update performs the switch once it arrives. sceneState, mainMenuState and
 * gameMenuState are shared by all handlers and drive both scene loading and what gets drawn.
 */
using Clay_cs;
using Unity.Netcode;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using UnityEngine.VFX.Utility;
using UnityEngine.VFX;
using System.Linq;
using AK.Wwise;

public class GlobalUI : MonoBehaviour {

	/// <summary>
	/// Assigned in Awake, so when two exist the most recently awoken one wins; GetDefaultStyle and
	/// other code read it.
	/// </summary>
	public static GlobalUI instance;
	public ClayUI clayI = new ClayUI();

	public GlobalSettings settings;
	public GlobalSettings backupSettings;
	public Font[] fonts = new Font[0];
	public Texture2D[] textures = new Texture2D[0];
	/// <summary>
	/// Update turns Initializing into MainMenu on the first frame, and HandleMainMenu and
	/// HandleLevel load or unload scenes from this value every frame.
	/// </summary>
	public SceneState sceneState = SceneState.Playing;
	public InputActionAsset inputActionAsset;
	public GameMenuState gameMenuState;
	public MainMenuState mainMenuState;
	public string mainMenuScene;
	public string[] levelScenes;

	public float fadeDuration = 0.5f;
	public AnimationCurve fadeAnimation;
	public Material screenFadeMaterial;
	public AnimationCurve textOpacityFadeCurve;
	public AnimationCurve textLocationFadeCurve;

	public float popupFadeDuration = 0.5f;
	/// <summary>
	/// Three fixed slots, filled in InternalInit; a slot whose endTime has passed is free, and
	/// since endTime starts at 0 every slot is free at startup.
	/// </summary>
	NotificationInfo[] notificationPopups = new NotificationInfo[3];
	class NotificationInfo {
		public string text;
		public float endTime;
	}

	public DefaultColors defaultColors = new DefaultColors();

	public AK.Wwise.Event gameplayMusicStart;
	public AK.Wwise.Event gameplayMusicStop;
	public RTPC busVolumeGlobal;
	public RTPC busVolumeMusic;
	public RTPC busVolumeSFX;

	public AK.Wwise.Event uiClickAudioEvt;

	public float levelEndTextDuration = 4f;

	/// <summary>
	/// Read by HandleFade to play the fade-out during the first fadeDuration seconds after
	/// LoadMainMenu.
	/// </summary>
	float lastMainMenuOpenTime;
	/// <summary>
	/// Game time at which the switch held in nextLevelIdx is performed; meaningful only while
	/// nextLevelIdx is not -1.
	/// </summary>
	float loadNextLevelAt;

	/// <summary>
	/// Must run before the first Update, which relies on clayI being initialised and on every popup
	/// slot being non-null.
	/// </summary>
	void InternalInit() {
		// setup input
		var inputActionMapUI = inputActionAsset.FindActionMap("UI");
		var clickAction = inputActionMapUI.FindAction("Click");
		var submitAction = inputActionMapUI.FindAction("Submit");

		settings = GlobalSettings.Load();
		settings.Apply(busVolumeGlobal, busVolumeMusic, busVolumeSFX);

		// The callback posts the click sound on this object whenever ClayUI reports a click.
		clayI.Init(fonts, textures, defaultColors, clickAction, submitAction, () => {
			uiClickAudioEvt.Post(gameObject);
		});
		// Filling the slots lets TextPopup and HandleNotificationPopups read endTime with no null
		// checks.
		for (var i = 0; i < notificationPopups.Length; ++i) {
			notificationPopups[i] = new NotificationInfo();
		}
	}

	public void Awake() {
		// A duplicate is only logged; it still takes over instance and the older object stays
		// alive.
		if (instance != null) {
			Debug.LogError("Multiple GlobalUI!");
		}
		instance = this;
		DontDestroyOnLoad(gameObject);
		InternalInit();
	}

	public void Update() {
		HandleInput();
		// Gameplay freezes only while playing and paused. A pause toggled later in this frame by
		// HandleLevel takes effect on the time scale in the next frame.
		Time.timeScale = sceneState == SceneState.Playing && gameMenuState == GameMenuState.Paused ? 0 : 1;

		// Initializing therefore lasts exactly one frame.
		if (sceneState == SceneState.Initializing) {
			sceneState = SceneState.MainMenu;
		}

		// Index 0 means main menu and any positive index means game; LoadGame ignores which
		// positive value it is. Example: Play clicked at t=10 with fadeDuration 0.5 gives
		// loadNextLevelAt 10.5, and the switch runs on the first frame at or after 10.5. Resetting
		// to -1 makes it run once.
		if (nextLevelIdx >= 0 && Time.time >= loadNextLevelAt) {
			if (nextLevelIdx == 0) {
				LoadMainMenu();
			} else {
				LoadGame();
			}
			nextLevelIdx = -1;
		}

		HandleFade();
		// Every Handle* call that declares UI has to stay between StartUpdate and EndUpdate.
		clayI.StartUpdate();
		HandleMainMenu();
		HandleLevel();
		HandleControlsHint();
		HandleExploreText();
		HandleNotificationPopups();
		clayI.EndUpdate();
	}

	public void ApplySettings() {
		settings.Apply(busVolumeGlobal, busVolumeMusic, busVolumeSFX);
	}

	/// <summary>
	/// Enables the UI map on each call and turns a Navigate press into a unit step on its dominant
	/// axis. Example: (0.3, -0.8) has the larger y magnitude, so navDir becomes (0, -1). Equal
	/// magnitudes count as vertical, and a zero vector leaves navDir unchanged.
	/// </summary>
	public void HandleInput() {
		var inputActionMapUI = inputActionAsset.FindActionMap("UI");
		inputActionMapUI.Enable();
		var navigateAction = inputActionMapUI.FindAction("Navigate");

		if (navigateAction.WasPressedThisFrame()) {
			var v = navigateAction.ReadValue<Vector2>();
			if (Mathf.Abs(v.x) > Mathf.Abs(v.y)) {
				if (v.x > 0) {
					clayI.navDir = new Vector2Int(1, 0);
				} else if (v.x < 0) {
					clayI.navDir = new Vector2Int(-1, 0);
				}
			} else {
				if (v.y > 0) {
					clayI.navDir = new Vector2Int(0, 1);
				} else if (v.y < 0) {
					clayI.navDir = new Vector2Int(0, -1);
				}
			}
		}

		// F4 only switches Clay's debug view on; nothing in this class turns it off.
		if (Keyboard.current.f4Key.wasPressedThisFrame) {
			Clay.SetDebugModeEnabled(true);
		}
	}

	public static bool IsSceneLoaded(string sceneName) {
		var scene = SceneManager.GetSceneByName(sceneName);
		return scene.isLoaded;
	}

	/// <summary>
	/// Called every frame; it loads only when wanted and absent, and unloads only when unwanted and
	/// present, so repeated calls do nothing once the state matches.
	/// </summary>
	public static void LoadSceneAdditiveIf(string scene, bool condition) {
		var isLoaded = IsSceneLoaded(scene);
		if (condition && !isLoaded) {
			SceneManager.LoadScene(scene, LoadSceneMode.Additive);
		} else if (!condition && isLoaded) {
			SceneManager.UnloadSceneAsync(scene);
		}
	}

	/// <summary>
	/// Does nothing when the condition is false or the scene is not yet loaded, so activation can
	/// lag the load by a frame.
	/// </summary>
	public static void SetSceneActiveIf(string sceneName, bool condition) {
		if (condition) {
			var scene = SceneManager.GetSceneByName(sceneName);
			if (scene.isLoaded) {
				SceneManager.SetActiveScene(scene);
			}
		}
	}

	/// <summary>
	/// The wrapper is built without a using block and returned still open. Callers dispose it with
	/// using var, so the elements they add next sit in the same horizontal row, to the right of the
	/// label column, which takes 15% of the row width.
	/// </summary>
	ElemHandle SettingsEntryTextWrap(string text) {
		var wrapElement = new Box(text + "_wrap").DirectionHorizontal().Sizing(Clay_SizingAxis.Grow(), Clay_SizingAxis.Fit(minSize: 10)).Build();
		using (new Box(text + "_textwarp").ChildAlign(Clay_LayoutAlignmentX.Left, Clay_LayoutAlignmentY.CenterY).Sizing(Clay_SizingAxis.Percent(0.15f), Clay_SizingAxis.Fit(minSize: 10)).Build()) {
			ClayUI.Text(text, TextSettings.DefaultSmall());
		}

		return wrapElement;
	}

	/// <summary>
	/// The slider writes through ref straight into the settings field, so the value changes live.
	/// Settings are re-applied only when the slider reports a click. The label multiplies by 100,
	/// so 0.75 shows as "75%" whatever min and max are.
	/// </summary>
	BoxData SettingsEntrySlider(string text, ref float value, float min = 0f, float max = 1) {
		using var wrap = SettingsEntryTextWrap(text);

		var sliderBox = new Box(text).Sizing(Clay_SizingAxis.Grow(), Clay_SizingAxis.Fixed(30));
		var ret = ClayUI.SliderFloat(sliderBox, ref value, min, max);
		using (new Box(text + "_valwrap").ChildAlign(Clay_LayoutAlignmentX.Right, Clay_LayoutAlignmentY.CenterY).Sizing(Clay_SizingAxis.Fixed(100), Clay_SizingAxis.Fit(minSize: 10)).Build()) {
			ClayUI.Text((value * 100).ToString("F0") + "%", TextSettings.DefaultSmall());
		}

		if (ret.wasClicked) {
			ApplySettings();
		}

		return ret;
	}

	/// <summary>
	/// The fixed 100-wide spacer matches the width of the slider value column, so dropdown rows
	/// line up with slider rows.
	/// </summary>
	BoxData SettingsEntryDropdown<T>(string id, string title, ref T value, DropdownOption<T>[] options) where T : IEquatable<T> {
		using var wrap = SettingsEntryTextWrap(title);
		var ret = ClayUI.Dropdown(id + "_dropdown", ref value, options, TextSettings.DefaultSmall());

		using (new Box(id + "_spacer").Sizing(Clay_SizingAxis.Fixed(100), Clay_SizingAxis.Fixed(10)).Build()) { }

		if (ret.wasClicked) {
			ApplySettings();
		}
		return ret;
	}

	/// <summary>
	/// Maps the remaining time onto the first half of the curve: remaining equal to the duration
	/// gives Evaluate(0), and remaining 0 gives Evaluate(0.5). Example: duration 0.5 with 0.25 left
	/// evaluates at 0.25. A duration of zero or less falls back to fadeDuration.
	/// </summary>
	public float FadeIn(float remainingTime, float duration = 0) {
		var fadeDur = duration <= 0 ? fadeDuration : duration;

		return fadeAnimation.Evaluate((1f - Mathf.Clamp01(remainingTime / fadeDur)) * 0.5f);
	}

	/// <summary>
	/// Maps onto the second half of the curve: remaining equal to the duration gives Evaluate(0.5),
	/// and 0 gives Evaluate(1). Example: duration 0.5 with 0.25 left evaluates at 0.75.
	/// </summary>
	public float FadeOut(float remainingTime, float duration = 0) {
		var fadeDur = duration <= 0 ? fadeDuration : duration;

		return fadeAnimation.Evaluate(0.5f + 0.5f * Mathf.Clamp01(1f - remainingTime / fadeDur));
	}

	/// <summary>
	/// Centres the whole curve on fadeTime, with t=0 at fadeTime-dur, 0.5 at fadeTime and 1 at
	/// fadeTime+dur, clamped outside that range.
	/// </summary>
	public float FadeAtTime(float now, float fadeTime, float duration = 0) {
		var fadeDur = duration <= 0 ? fadeDuration : duration;

		var t = Mathf.Clamp01((now - fadeTime) / fadeDur * 0.5f + 0.5f);
		var fadeVal = fadeAnimation.Evaluate(t);

		return fadeVal;
	}

	/// <summary>
	/// Picks one fade value per frame. The order of checks is a priority: a pending switch wins,
	/// then a fresh main menu, then waiting for the player to spawn. The level-end fade applies
	/// only when none of those hold.
	/// </summary>
	public void HandleFade() {
		var player = Player.instance;

		// assume fade in 
		var fadeMaterialValue = 0f;

		if (nextLevelIdx >= 0) {
			fadeMaterialValue = FadeIn(loadNextLevelAt - Time.time);
		} else if (sceneState == SceneState.MainMenu && (Time.time - lastMainMenuOpenTime) < fadeDuration) {
			fadeMaterialValue = FadeOut(fadeDuration - (Time.time - lastMainMenuOpenTime));
		} else if (!player && mainMenuState == MainMenuState.LoadingGame) {
			// Holds the halfway point of the curve between LoadGame and the moment Player.instance
			// appears; this state persists because LoadGame leaves mainMenuState as LoadingGame.
			fadeMaterialValue = 0.5f;
		} else if (!player || player.State.RunTime >= 0f) {
			// Example: completionTime 20, levelEndTextDuration 4 and fadeDuration 0.5 give a
			// window ending at 24.5, centred on 24. t stays clamped at 0 until 23.5, reaches 0.5
			// at 24 and 1 at 24.5, and after that the value drops back to the default 0.
			if (player && player.currentLevel && player.currentLevel.isCompleted && Time.time < player.currentLevel.completionTime + levelEndTextDuration + fadeDuration) {
				fadeMaterialValue = FadeAtTime(Time.time, player.currentLevel.completionTime + levelEndTextDuration);
			}
		}

		screenFadeMaterial?.SetFloat("_Progress", fadeMaterialValue);
	}

	/// <summary>
	/// Only changes state; the menu scene is loaded and the level scene unloaded by HandleMainMenu
	/// and HandleLevel later in the same Update.
	/// </summary>
	public void LoadMainMenu() {
		sceneState = SceneState.MainMenu;
		mainMenuState = MainMenuState.Startup;
		lastMainMenuOpenTime = Time.time;
		gameplayMusicStop.Post(gameObject);
	}

	/// <summary>
	/// mainMenuState is deliberately left as it is, which HandleFade relies on while the player
	/// spawns.
	/// </summary>
	public void LoadGame() {
		sceneState = SceneState.Playing;
		gameMenuState = GameMenuState.Playing;
		gameplayMusicStart.Post(gameObject);
	}

	/// <summary>
	/// Draws only in MainMenu: the Startup state shows the title and buttons and Settings shows the
	/// settings panel. While LoadingGame it draws nothing and the scheduled switch runs.
	/// </summary>
	void HandleMainMenu() {
		LoadSceneAdditiveIf(mainMenuScene, sceneState == SceneState.MainMenu);

		SetSceneActiveIf(mainMenuScene, sceneState == SceneState.MainMenu);

		if (sceneState != SceneState.MainMenu) {
			return;
		}

		if (mainMenuState == MainMenuState.Startup) {
			using (new Box("floatingtitle").ChildAlignCenter().Floating(Clay_FloatingAttachPointType.CenterTop, Clay_FloatingAttachPointType.CenterTop, 0, 0).Sizing(Clay_SizingAxis.Grow(), Clay_SizingAxis.Fit(0)).Build()) {
				var titleSettings = TextSettings.Default();
				titleSettings.fontSize = 100;
				titleSettings.wobbleAmplitude = 0.01f;
				titleSettings.wobbleSpeed = 1;
				// Alpha ramps from 0 to 1 over the first second since the level load.
				titleSettings.color = new Color(1, 1, 1, Mathf.Clamp01(Time.timeSinceLevelLoad * 1f));
				ClayUI.Text("Stormrunner", titleSettings);
			}

			using var titleWrap = new Box("titlescreen").ChildAlign(Clay_LayoutAlignmentX.Left, Clay_LayoutAlignmentY.CenterY).Build();
			using (new Box("mainmenu").ChildAlign(Clay_LayoutAlignmentX.CenterX, Clay_LayoutAlignmentY.Top).Padding(0, 60, 60, 60).Sizing(Clay_SizingAxis.Percent(0.3f), Clay_SizingAxis.Percent(0.5f)).DirectionVertical().Gap(5).Build()) {
				var startButtonBox = new Box("startbutton").DefaultButton().Sizing(Clay_SizingAxis.Grow(), Clay_SizingAxis.Fixed(100));
				var startButtonResult = ClayUI.Button(startButtonBox, "Play", TextSettings.Default().Size(48));
				if (startButtonResult.wasClicked) {
					// Schedules the switch one fade ahead; switching to LoadingGame hides these
					// buttons from the next frame on.
					loadNextLevelAt = Time.time + fadeDuration;
					nextLevelIdx = 1; // level scenes are idx 1..n
					mainMenuState = MainMenuState.LoadingGame;
				}
				ClayUI.Spacer();
				if (ClayUI.Button("Settings").wasClicked) {
					mainMenuState = MainMenuState.Settings;
					// Snapshot for Cancel to assign back to settings.
					backupSettings = settings;
				}
				if (ClayUI.Button("Quit").wasClicked) {
					Application.Quit();
				}

			}

			using (new Box("playerscore").ChildAlign(Clay_LayoutAlignmentX.CenterX, Clay_LayoutAlignmentY.Top).Padding(60).Sizing(Clay_SizingAxis.Percent(0.3f), Clay_SizingAxis.Percent(0.5f)).DirectionVertical().Gap(5).Build()) {
				// Found items are shown against the fixed totals 6 and 2.
				ClayUI.Text($"Goals: {SaveGameSystem.Instance.saveGame.foundGoals.Count}/{6}");
				ClayUI.Text($"Recordings: {SaveGameSystem.Instance.saveGame.foundMarkers.Count}/{2}");
			}
		} else if (mainMenuState == MainMenuState.Settings) {
			using var titleWrap = new Box("titlescreen").ChildAlign(Clay_LayoutAlignmentX.CenterX, Clay_LayoutAlignmentY.CenterY).Build();
			using var panel = new Box("settingsscreen").Sizing(Clay_SizingAxis.Percent(0.7f), Clay_SizingAxis.Percent(0.7f)).BackgroundColor(GetDefaultStyle().panelBackground).DirectionVertical().Padding((ushort)20).Gap(10).Border(1, Color.black).Build();

			ClayUI.Text("Settings", TextSettings.Default().Size(48));
			ClayUI.Text("Audio");
			// Each slider edits settings in place every frame; only Save persists the values.
			var globalVolumeResult = SettingsEntrySlider("Global Volume", ref settings.globalVolume);
			var effectsVolumeResult = SettingsEntrySlider("Effects Volume", ref settings.effectsVolume);
			var musicVolumeResult = SettingsEntrySlider("Music Volume", ref settings.musicVolume);
			ClayUI.Text("Display");
			var vSyncCountResult = SettingsEntryDropdown("VSync", "VSync", ref settings.vSyncCount, GlobalSettings.vsyncOptions);
			ClayUI.Spacer();
			using (new Box("footer").Sizing(Clay_SizingAxis.Grow(), Clay_SizingAxis.Fit(minSize: 10)).DirectionHorizontal().Gap(20).Build()) {
				ClayUI.Spacer();
				if (ClayUI.ButtonSmall("Cancel", TextSettings.Default()).wasClicked) {
					// Re-applying after the restore makes the bus volumes go back audibly to the
					// snapshot.
					settings = backupSettings;
					ApplySettings();
					mainMenuState = MainMenuState.Startup;
				}
				if (ClayUI.ButtonSmall("Save", TextSettings.Default()).wasClicked) {
					ApplySettings();
					settings.Save();
					mainMenuState = MainMenuState.Startup;
				}
			}
		}
	}

	/// <summary>
	/// Draws inside HandleLevel while paused. Reset restarts the run without unpausing. Replay
	/// Debug unpauses only when it turns replay mode on.
	/// </summary>
	void HandlePauseMenu(Player player) {
		// render body
		using (new Box("pausescreen").ChildAlignCenter().Build()) {
			using (new Box("pausemenu").Sizing(Clay_SizingAxis.Fit(minSize: 400), Clay_SizingAxis.Fit(minSize: 0)).Padding(15).ChildAlignCenter().DirectionVertical().BackgroundColor(GetDefaultStyle().panelBackground).Border(1, Color.black).Gap(10).Build()) {
				ClayUI.Text("Paused", TextSettings.Default().Size(48));
				var continueOut = ClayUI.Button(new Box("continue").DefaultButton(), "Continue");
				if (continueOut.wasClicked) {
					gameMenuState = GameMenuState.Playing;
				}
				var resetOut = ClayUI.Button(new Box("resetbutton").DefaultButton(), "Reset");
				if (resetOut.wasClicked) {
					player.ResetRun(0);
				}
				var statsButton = ClayUI.Button("UI Debug");
				if (statsButton.wasClicked) {
					Clay.SetDebugModeEnabled(true);
				}
				var replayDebugButton = ClayUI.Button("Replay Debug");
				if (replayDebugButton.wasClicked) {
					player.SetDebugReplayMode(!player.wantDebugReplayMode);
					if (player.wantDebugReplayMode) {
						gameMenuState = GameMenuState.Playing;
					}
				}

				var mainMenuOut = ClayUI.Button(new Box("mainmenubutton").DefaultButton(), "Main Menu");
				if (mainMenuOut.wasClicked) {
					// LoadingMenu is neither Paused nor Playing, so HandleLevel stops drawing the
					// menu and HUD while the fade toward the main menu runs.
					gameMenuState = GameMenuState.LoadingMenu;
					nextLevelIdx = 0;
					loadNextLevelAt = Time.time + fadeDuration;
				}
			}
		}
	}

	/// <summary>
	/// Only levelScenes[0] is ever loaded. Everything below needs a spawned player.
	/// </summary>
	void HandleLevel() {
		LoadSceneAdditiveIf(levelScenes[0], sceneState == SceneState.Playing);
		SetSceneActiveIf(levelScenes[0], sceneState == SceneState.Playing);

		if (sceneState != SceneState.Playing) {
			return;
		}

		var player = Player.instance;
		if (player == null) {
			return;
		}

		if (gameMenuState == GameMenuState.Paused) {
			// The toggle is read before drawing, so in the frame Menu is pressed the pause menu
			// still draws once and closes on the next frame.
			if (StormInput.GetButtonWasPressed(InputName.Menu)) {
				gameMenuState = GameMenuState.Playing;
			}
			HandlePauseMenu(player);
		} else if (gameMenuState == GameMenuState.Playing) {
			if (StormInput.GetButtonWasPressed(InputName.Menu)) {
				gameMenuState = GameMenuState.Paused;
			}

			using (new Box("gamescreen").Build()) {
				using (var gameTopLeft = new Box("gametopleft").Floating(Clay_FloatingAttachPointType.LeftTop, Clay_FloatingAttachPointType.LeftTop, 0, 0).Padding(0, 20, 0, 0).Fit().Build()) {
					// Once the level is complete the frozen last run time is shown instead of the
					// live one. The timer stays hidden while the time is negative or before the
					// first attempt.
					var relevantTime = player.currentLevel.isCompleted ? player.State.LastRunTime : player.State.RunTime;
					if (relevantTime >= 0f && player.attemptCounter > 0) {
						ClayUI.Text(relevantTime.ToString("F3"), TextSettings.Default().Size(48));
					}
				}
			}
		}

		// These run in every game menu state, including paused and LoadingMenu.
		HandleEndLevelText(player);
		HandleLeaderboard(player);
		player.ReplayUI();
	}


	/// <summary>
	/// A null entry draws nothing, which lets out-of-range lookups leave no empty rows. idx is
	/// zero-based and shown as idx+1, and the player's row is highlighted.
	/// </summary>
	void LeaderboardRankEntry(LeaderboardEntry entry, int idx, bool isPlayer = false) {
		if (entry == null) {
			return;
		}

		var normalTextSettings = TextSettings.DefaultSmall();
		using var rowWrap = new Box("row" + idx).DirectionHorizontal().GrowX().BackgroundColor(isPlayer ? ClayUI.Defaults().buttonBGActive : new Color()).Radius(1).ChildAlign(Clay_LayoutAlignmentX.Left, Clay_LayoutAlignmentY.CenterY).Build();
		using (new Box("col1").Sizing(Clay_SizingAxis.Percent(0.1f), Clay_SizingAxis.Fit(0, 0)).ChildAlignCenter().Build()) {
			ClayUI.Text($"{idx + 1}", isPlayer ? TextSettings.Default() : normalTextSettings);
		}
		using (new Box("col2").Sizing(Clay_SizingAxis.Percent(0.6f), Clay_SizingAxis.Fit(0, 0)).Build()) {
			ClayUI.Text(entry.userName, normalTextSettings);
		}
		using (new Box("col3").Sizing(Clay_SizingAxis.Percent(0.3f), Clay_SizingAxis.Fit(0, 0)).Build()) {
			ClayUI.Text($"{entry.time:F4}", normalTextSettings);
		}
	}

	/// <summary>
	/// Guards both ends, since callers pass indices such as beforeLen-2 that can be negative.
	/// </summary>
	LeaderboardEntry GetOrNull(List<LeaderboardEntry> list, int idx) {
		if (idx < 0 || idx >= list.Count) {
			return null;
		}
		return list[idx];
	}

	/// <summary>
	/// Returns the elapsed fraction of the interval. Example: start 2, duration 4 and now 3 give 1
	/// - (6-3)/4 = 0.25. duration must be nonzero.
	/// </summary>
	float CalculateFadeTime(float now, float start, float duration) {
		return 1f - ((start + duration) - now) / duration;
	}

	public void HandleEndLevelText(Player player) {
		if (player == null) {
			return;
		}
		Level level = player.currentLevel;
		if (level == null) {
			return;
		}

		// Shown only for levelEndTextDuration seconds after completion; the leaderboard uses
		// exactly the complementary window.
		if (!player.currentLevel.isCompleted || Time.time >= player.currentLevel.completionTime + levelEndTextDuration) {
			return;
		}

		var goalName = level.lastGoal?.name;

		using var anchor = new Box("endleveltext").FloatingCenter(0, 0).SizeFix(300, 300).DirectionVertical().Build();
		ClayUI.Text(goalName ?? "no goal");
		ClayUI.Text(player.State.LastRunTime.ToString("F3"));
	}

	public void HandleLeaderboard(Player player) {
		if (player == null) {
			return;
		}
		Level level = player.currentLevel;
		if (level == null) {
			return;
		}

		// The Leaderboard scene is loaded exactly while the leaderboard UI below is shown, and is
		// unloaded on any other frame, for example after a reset.
		LoadSceneAdditiveIf("Leaderboard", player.currentLevel.isCompleted && Time.time >= player.currentLevel.completionTime + levelEndTextDuration);

		if (!player.currentLevel.isCompleted || Time.time < player.currentLevel.completionTime + levelEndTextDuration) {
			return;
		}

		using var anchor = new Box("leaderboardwrap").FloatingCenter(0, 0).ChildAlign(Clay_LayoutAlignmentX.Left, Clay_LayoutAlignmentY.CenterY).Build();
		using (var leaderboardBox = ClayUI.Panel("leaderboardbox").SizeFix(380, 600).Padding(5, 0, 0, 5).Build()) {
			using (var titleRow = new Box("titlerow").GrowX().ChildAlignCenter().Build()) {
				var goalName = level.lastGoal?.name;
				ClayUI.Text(goalName, TextSettings.Default().Col(level.lastGoal?.color ?? Color.pink));
			}

			// Times for this level and the goal just reached, fastest first.
			var levels = (from x in player.LeaderboardInstance.saveData.Entries where x.levelID == level.id && x.goalID == level.lastGoal.id orderby x.time select x).ToList();

			// The count of strictly faster times is the player's zero-based rank, so an equal time
			// is ranked behind the player.
			var beforeLen = (from x in levels where x.time < player.State.LastRunTime select x).Count();
			var playerEntry = new LeaderboardEntry() { userName = lastFramePlayerName, time = player.State.LastRunTime, levelID = level.id, goalID = level.lastGoal.id, userSteamID = UserManagement.GetSteamID() };
			// Once submitted, the run's stored entry is the player's row and is not listed again.
			if (player.State.SubmittedScore) {
				levels.RemoveAll(x => x.SamePlayer(playerEntry) && x.time == playerEntry.time);
			}

			int showMax = 10;

			// Rank under 10: the faster rows come first, then the player, then later rows shifted
			// down one, for at most 10 rows. Example: beforeLen 3 shows entries 0-2, the player as
			// rank 4, and entries 3-8 as ranks 5-10.
			if (beforeLen < showMax) {
				for (var i = 0; i < beforeLen; ++i) {
					LeaderboardRankEntry(GetOrNull(levels, i), i);
				}
				LeaderboardRankEntry(playerEntry, beforeLen, true);
				for (var i = beforeLen; i < showMax - 1; ++i) {
					LeaderboardRankEntry(GetOrNull(levels, i), i + 1);
				}
			} else {
				// init top (3)
				int topCount = 3;
				int prevCount = 2;
				for (var i = 0; i < topCount; ++i) {
					LeaderboardRankEntry(GetOrNull(levels, i), i);
				}
				for (var i = prevCount; i > 0; --i) {
					var co = beforeLen - i;
					LeaderboardRankEntry(GetOrNull(levels, co), co);
				}
				LeaderboardRankEntry(playerEntry, beforeLen, true);
				for (var i = 0; i < showMax - (topCount + prevCount + 1); ++i) {
					var co = beforeLen + i;
					LeaderboardRankEntry(GetOrNull(levels, co), co + 1);
				}
			}
			// The name is stored for the next frame's playerEntry, so the preview row shows the
			// typed name one frame late, with a placeholder while the field is empty. Submit stays
			// disabled until a name is typed.
			if (!player.State.SubmittedScore) {
				using (new Box("namerow").DirectionVertical().ChildAlignCenter().Gap(10).Padding(10).Build()) {
					var newPlayerName = ClayUI.TextField("namefield", "your name here");
					if (string.IsNullOrEmpty(newPlayerName)) {
						lastFramePlayerName = "<your name here>";
					} else {
						lastFramePlayerName = newPlayerName;
					}
					var submitDisabled = string.IsNullOrEmpty(newPlayerName);
					if (submitDisabled) {
						ClayUI.StartDisabled();
					}
					if (ClayUI.ButtonSmall("Submit").wasClicked) {
						// From the next frame on, the stored entry is filtered out of the list and
						// this name row is hidden.
						player.LeaderboardInstance.AddEntry(playerEntry);
						player.State.SubmittedScore = true;
					}
					if (submitDisabled) {
						ClayUI.EndDisabled();
					}
				}
			}
		}

		using (new Box("resethint").DirectionHorizontal().ChildAlign(Clay_LayoutAlignmentX.CenterX, Clay_LayoutAlignmentY.Top).Build()) {
			// reset button
			var (resetButton, resetButtonRes) = new Box("resethint").Fit().ChildAlignCenter().Padding(0, 0, 0, 60).Selectable().HoverColors(ClayUI.Defaults().buttonBGHover, ClayUI.Defaults().buttonBGActive).BuildClickable();
			using (resetButton) {
				ClayUI.Image("XboxSeriesX_View", 0.5f);
				ClayUI.Text("Play Again");
			}
			if (resetButtonRes.wasClicked) {
				player.ResetRun(0);
			}
		}
	}

	/// <summary>
	/// The element id is built from text, so each hint in a row needs distinct text.
	/// </summary>
	void ControlsHintEntry(string text, string image) {
		using (new Box($"wrap_{text}").DirectionVertical().ChildAlignCenter().Build()) {
			ClayUI.Text(text, TextSettings.DefaultSmall());
			ClayUI.Image(image, 0.5f);
		}
	}

	/// <summary>
	/// Drawn only while the player is in the intro pause.
	/// </summary>
	public void HandleExploreText() {
		if (Player.instance == null || !Player.instance.inIntroPause) {
			return;
		}
		using var floatingText = new Box("explore_wrap").Floating(Clay_FloatingAttachPointType.CenterTop, Clay_FloatingAttachPointType.LeftTop, 0, 0).DirectionHorizontal().ChildAlign(Clay_LayoutAlignmentX.Left, Clay_LayoutAlignmentY.Top).Padding(0, 0, 0, 10).Build();
		ClayUI.Image("XboxSeriesX_View", 1f);
		var driveTextSettings = TextSettings.Default().Size(80);
		driveTextSettings.wobbleAmplitude = 0.01f;
		driveTextSettings.wobbleSpeed = 1;
		ClayUI.Text("Drive", driveTextSettings);

	}

	public void HandleControlsHint() {
		// Hidden outside gameplay, during replays and during the intro.
		if (sceneState != SceneState.Playing || Player.instance == null || Player.instance.IsInReplayMode || Player.instance.inIntro) {
			return;
		}

		using var controlsHintScreen = new Box("controlsscreen").Floating(Clay_FloatingAttachPointType.RightBottom, Clay_FloatingAttachPointType.RightBottom, 0, 0).Fit().Padding(30).Gap(10).DirectionVertical().Build();
		using (var firstRow = new Box("row1").DirectionHorizontal().Gap(10).Build()) {
			ControlsHintEntry("Brake", "XboxSeriesX_LT");
			ControlsHintEntry("Accelerate", "XboxSeriesX_RT");
		}
		using (var secondRow = new Box("row2").DirectionHorizontal().Build()) {
			ControlsHintEntry("Restart", "XboxSeriesX_View");
			ControlsHintEntry("Jump", "XboxSeriesX_B");
		}
	}

	/// <summary>
	/// Draws only popups that have not expired. The background alpha falls from 1 to 0 over the
	/// last popupFadeDuration seconds, while the text keeps its colour. Example: endTime 10 and
	/// fade 0.5 give alpha 0.5 at 9.75. at keeps frame ids distinct among drawn popups.
	/// </summary>
	public void HandleNotificationPopups() {

		using var controlsHintScreen = new Box("popupscreen").Floating(Clay_FloatingAttachPointType.LeftTop, Clay_FloatingAttachPointType.LeftTop, 0, 0).Fit().Padding(30).Gap(10).DirectionVertical().Build();
		var at = 0;
		foreach (var not in notificationPopups) {
			if (not.endTime < Time.time) {
				continue;
			}

			var fadeStart = not.endTime - popupFadeDuration;
			var fadeT = Mathf.Clamp01(1 - (Time.time - fadeStart) / popupFadeDuration);
			var barClr = GetDefaultStyle().panelBackground;
			barClr.a = fadeT;

			using (new Box($"popupframe{at}").Fit(new Vector2(30, 0), new Vector2(300, 0)).BackgroundColor(barClr).Build()) {
				ClayUI.Text(not.text);
				++at;
			}
		}
	}

	/// <summary>
	/// Draws only while progress*0.75 lies strictly between 0 and 1, moving the offset from
	/// -distance/2 up to +distance/2. Example: distance 200 and progress 0.5 give 0.375, so the
	/// offset is -100 + 75 = -25.
	/// </summary>
	void RenderCountdownNumber(string text, float distance, float progress, ushort fontSize) {
		var curProgress = progress * 0.75f;
		if (curProgress > 0f && curProgress < 1f) {
			using var numberFrame = new Box(text + "_frame").FloatingCenter(0, -distance / 2 + curProgress * distance).Build();
			ClayUI.Text(text, TextSettings.Default().Size(fontSize));
		}
	}

	/// <summary>
	/// -1 means no switch is pending; see Update for what 0 and positive values do.
	/// </summary>
	int nextLevelIdx = -1;
	/// <summary>
	/// Holds last frame's text-field value, used as the name in the leaderboard preview row and in
	/// the submitted entry.
	/// </summary>
	string lastFramePlayerName = "";
	/// <summary>
	/// The first expired slot in array order is reused at once. If every slot is live, the one
	/// ending soonest is overwritten. Example: live endTimes 5, 3 and 7 replace slot 1.
	/// </summary>
	public void TextPopup(string message, float duration = 3f) {
		var replaceIdx = 0;
		var replaceTime = float.MaxValue;
		for (var i = 0; i < notificationPopups.Length; ++i) {
			var not = notificationPopups[i];
			if (not.endTime < replaceTime) {
				replaceIdx = i;
				replaceTime = not.endTime;
			}

			if (not.endTime < Time.time) {
				notificationPopups[i].text = message;
				notificationPopups[i].endTime = Time.time + duration;
				return;
			}
		}
		notificationPopups[replaceIdx].text = message;
		notificationPopups[replaceIdx].endTime = Time.time + duration;
	}

	/// <summary>
	/// With no instance it returns fresh defaults, so the style can be read before Awake or after
	/// teardown.
	/// </summary>
	public static DefaultColors GetDefaultStyle() {
		if (instance == null) {
			return new DefaultColors();
		}
		return instance.defaultColors;
	}

	/// <summary>
	/// Forwards Unity's GUI pass to clayI; OnDestroy releases it once the object goes away.
	/// </summary>
	void OnGUI() {
		clayI.OnGUIHandler();
	}
	void OnDestroy() {
		clayI.Destroy();
	}

}
