namespace Jalnetia.Core.Overlay
{
	/// <summary>
	/// The states of a trigger bar's row of buttons.
	/// </summary>
	public enum TriggerBarState
	{
		Undefined,
		Collapsed,
		Collapsing,
		Expanded,
		Pinned
	}
}
