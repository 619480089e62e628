/// <summary>
/// Wrap modes for AI playback: none, looping, or back-and-forth ping-pong.
/// </summary>
public enum AIWrapMode
{
	None,
	Loop,
	PingPong
}
