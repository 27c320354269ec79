using System;

namespace Jalnetia.Core.EventSystem
{
	/// <summary>
	/// Instances of the Event class are passing between event producers and 
	/// event receivers.
	/// </summary>
	public class Event
	{
		private string m_name;
		private object m_value;
		private Jalnetia.Timing.Timestamp m_timestamp;

		/// <summary>
		/// Base constructor.
		/// </summary>
		/// <param name="name">The name of the event.</param>
		/// <param name="value">The value of the event.</param>
		/// <param name="ts">A time stamp to indicate in which Jalnetia time 
		///	the event was created.</param>
		public Event(string name, object value, Jalnetia.Timing.Timestamp ts)
		{
			// The name is used both to route and to match a receiver property in
			// EventReceiver.ProcessEvent, so it has to equal that property's name exactly.
			m_name = name;
			// The value is stored as given and is not copied, so any later mutation by the
			// producer is visible to every receiver.
			m_value = value;
			m_timestamp = ts;
		}
    
		/// <summary>
		/// The name of the event.
		/// </summary>
		/// <remarks>
		/// Event names are used to indicate event source and destination.
		///</remarks>
		public string Name
		{
			get {return m_name;}
		}

		/// <summary>
		/// The payload of the event.
		/// </summary>
		/// <remarks>
		/// Use the Value property to access the information that needs to be communicated from
		/// the producer to the receiver. The static structure of the producer and receiver objects
		/// must match each other. In practical terms this means that two objects that will interact
		/// must have a contract that defines possible events. Each member of the contract
		/// has an name and a payload type. Only the name and the payload type is checked at runtime, in contrast 
		/// to for example the Corba Notification Service that checks all the event structures for  
		/// compatibility when connecting. However,  for local C#/Jalnetia events the name and payload type will be checked when an object  
		/// implementing IEventReceiver is connected to an EventProducer.<para/>
		/// 
		/// It is recommended that the same contract is used even when connecting local C#/Jalnetia
		/// objects in order to prepare for managing distributed systems consisting of multiple Middlewares and PCs
		/// in the future.<para/>
		/// 
		/// Specifically, payload types must be serializable and immutable.<para/>
		/// 
		/// Serializable - Must be serializable since events might be communicated using a off-process transmission 
		/// protocol, that translates the event into a data stream. Every class that occurs in an 
		/// event payload class must also be serializable. If it is not never possible to subclass Object<para/>
		/// 
		/// Immutable - Event classes that are immutable are more suitable as events. The reason
		///	for this is that it is very easy to create side effects that are very difficult to 
		/// track when passing event payload objects to user objects that are allowed to change
		/// the event payload object. 
		/// </remarks>
		public object Value
		{
			get {return m_value;}
		}

		/// <summary>
		/// Time when the event was created and sent on the producers side.
		/// </summary>
		/// <remarks>
		/// If automatic time stamping is in use there is not need to use this class for outgoing
		/// events. It is not possible, or generaly sound, for event receivers to change this timestamp.
		/// </remarks>
		public Jalnetia.Timing.Timestamp TS
		{
			get {return m_timestamp;}
		}
	}
}
