namespace Jalnetia.Core.Animation
{
	/// <summary>
	/// How a sequencer maps time past the end of its animation: Single holds the end, Loop starts
	/// over, PingPong plays every other pass backwards.
	/// </summary>
	public enum AnimationRepeatMode
	{
		Single,
		Loop,
		PingPong
	}
}
