namespace Jalnetia.Core.Animation
{
	/// <summary>
	/// What a motion spline's manipulator moves: the whole spline, or the selected keyframe.
	/// </summary>
	public enum TargetMode
	{
		Spline,
		KeyFrame
	}
}
