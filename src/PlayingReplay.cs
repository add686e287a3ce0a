/// <summary>
/// Used while the game is actually running
/// </summary>
public class PlayingReplay
{
	public int bodyIndex;
	public CompressedReplay replaySource;

	/// <summary>
	/// This is added to the global frame index to give the frame to play.
	/// </summary>
	public int startOffset = 0;

	public PlayingReplay(int bodyIndex, CompressedReplay replaySource, int startOffset = 0)
	{
		this.bodyIndex = bodyIndex;
		this.replaySource = replaySource;
		this.startOffset = startOffset;
	}
}
