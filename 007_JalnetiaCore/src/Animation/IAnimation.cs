namespace Jalnetia.Core.Animation
{
	/// <summary>
	/// A node that plays an animation over time, such as a sequencer.
	/// </summary>
	public interface IAnimation
	{
	}
}
