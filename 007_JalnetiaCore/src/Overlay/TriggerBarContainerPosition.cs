namespace Jalnetia.Core.Overlay
{
	/// <summary>
	/// The screen edge along which a trigger bar container lines up its bars.
	/// </summary>
	public enum TriggerBarContainerPosition
	{
		Bottom,
		Top
	}
}
