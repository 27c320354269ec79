namespace Jalnetia.Core
{
	/// <summary>
	/// Where a text label's text is anchored in its box; passed to the renderer as an int.
	/// </summary>
	public enum TextAlignment
	{
		TopLeft,
		CenterCenter,
		BottomLeft
	}
}
