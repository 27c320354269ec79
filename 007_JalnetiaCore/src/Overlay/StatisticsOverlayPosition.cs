namespace Jalnetia.Core.Overlay
{
	/// <summary>
	/// The screen corner where the statistics label is shown.
	/// </summary>
	public enum StatisticsOverlayPosition
	{
		BottomLeftCorner,
		TopLeftCorner
	}
}
