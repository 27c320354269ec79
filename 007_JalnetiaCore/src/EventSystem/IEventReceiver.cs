namespace Jalnetia.Core.EventSystem
{
	/// <summary>
	/// Takes events delivered to it.
	/// </summary>
	public interface IEventReceiver
	{
		/// <summary>
		/// Delivers evt to this receiver.
		/// </summary>
		void ProcessEvent(Event evt);
	}
}
