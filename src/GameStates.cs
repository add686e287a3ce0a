/// <summary>
/// Plain enums for scene, in-game menu, main menu and flag animation states, and a file write
/// result.
/// </summary>
public enum SceneState
{
	Initializing,
	MainMenu,
	Playing,
}

public enum GameMenuState
{
	Playing,
	Paused,
	LoadingMenu,
}

public enum MainMenuState
{
	Startup,
	Settings,
	LoadingGame,
}

public enum FlagAnimation
{
	Forward,
	Backward,
}

public enum FileSyncWriteResult
{
	Success,
}
