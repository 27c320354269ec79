namespace Jalnetia.Core.Overlay
{
	/// <summary>
	/// A node that a trigger bar shows as a button: the button is placed by SlotId,
	/// labelled with GuiName and calls Trig when clicked.
	/// </summary>
	public interface ITriggable
	{
		int SlotId { get; }

		string GuiName { get; }

		void Trig();
	}
}
