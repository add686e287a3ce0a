/// <summary>
/// One recorded physics step of the bike.
/// </summary>
public struct ReplayFrame
{
	public RigidbodyReplayFrame Body;
	public RigidbodyReplayFrame FrontWheel;
	public RigidbodyReplayFrame BackWheel;
}
