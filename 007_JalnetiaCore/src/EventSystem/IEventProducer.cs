namespace Jalnetia.Core.EventSystem
{
	/// <summary>
	/// Raises property changed events to the handlers added to it.
	/// </summary>
	public interface IEventProducer
	{
	}
}
