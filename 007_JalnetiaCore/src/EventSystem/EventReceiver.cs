using System;

namespace Jalnetia.Core.EventSystem
{
	/// <summary>
	/// A base implementation of IEventReceiver. This class implements a default implementation
	/// for ProcessEvent.  
	/// </summary>
	/// <remarks>
	/// ProcessEvent is the dispatch code that delivers events to the right properties so that 
	/// type casts can be avoided. 
	/// </remarks>
	public class EventReceiver : IEventReceiver
	{

		/// <summary>
		/// ProcessEvent.
		/// </summary>
		public virtual void ProcessEvent(Event evt)
		{
			if(evt == null)
				throw new ArgumentNullException("evt");

			// The event is delivered by reflection to a public property whose name matches the
			// event name. If no property matches, the event is silently dropped.
			System.Reflection.PropertyInfo pi = 
				this.GetType().GetProperty(evt.Name);
			if (pi != null)
				pi.SetValue(this, evt.Value, null);
		}

	}

	/// <summary> 
	/// A structure for indicating that a class support an out event.
	/// </summary>
	public class OutEventSpecification
	{
		private string m_name;
		private Type[] m_type;
		private string m_description;
		
		/// <summary>
		/// Base constructor.
		/// </summary>
		/// <param name="n">The name of the event as it should be given to the middleware.</param>
		/// <param name="t">The type for each parameter in the event</param>
		/// <param name="desc">A description of the out event.</param>
		public OutEventSpecification(string n, Type [] t, string desc)
		{
			m_name = n;
			m_type = t;
			m_description = desc;
		}
    
		/// <summary>
		/// These accessors are private, so the specification data cannot be read outside this
		/// class.
		/// </summary>
		private string Name
		{
			get {return m_name;}
		}

		private Type [] ValueType
		{
			get {return m_type;}
		}

		private string Description
		{
			get {return m_description;}
		}
	}

    /// <summary>
    /// A very simple event producer, which contains methods for describing supported
    /// events and methods to easily raise events.
    /// </summary>
    /// <remarks>
    /// Please note that this EventProducer implementation must be used through a
    /// has-a relation. It cannot be used through a is a-relation with regards
    /// to real world objects.
    /// 
    /// To raise or publish events simply publish an instance of the
    /// NodePropertyChangedEventArgs in the OnPropertyChanged method.
    ///
    /// To support events named XXX assign a method or
    /// lambda expression to the AddPropertyChangedHandler("XXX").
    /// </remarks>
	public class EventProducer : IEventProducer
	{
		/// <summary>
		/// Handlers are stored per field name. The key "PropertyChanged" is reserved for handlers
		/// that receive every change.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, Delegate> m_eventTable =
			new System.Collections.Generic.Dictionary<string, Delegate>();
		private object m_eventProducer;


        /// <summary>
        /// Constructs an EventProducer that raises events with a null "sender".
        /// </summary>
		public EventProducer()
		{
		}

        /// <summary>
        /// Constructs an EventProducer that raises events on behalf of the specified object.
        /// </summary>
        /// <param name="producerObject"></param>
        /// <remarks>
        /// Use this constructor if nees to produce events but does not own the object itself.
        /// </remarks>
        public EventProducer(object producerObject)
		{
			m_eventProducer = producerObject;
		}

		public void AddPropertyChangedHandler(string fieldName, EventHandler<NodePropertyChangedEventArgs> pch)
		{
			Delegate existing;
			m_eventTable.TryGetValue(fieldName, out existing);
			// When the key is missing, existing is null, and delegate addition with null yields
			// pch alone.
			m_eventTable[fieldName] = (EventHandler<NodePropertyChangedEventArgs>)existing + pch;
		}

		public void RemovePropertyChangedHandler(string fieldName, EventHandler<NodePropertyChangedEventArgs> pch)
		{
			Delegate existing;
			if (!m_eventTable.TryGetValue(fieldName, out existing))
				return;
			// Removing the last handler leaves a null value under the key rather than removing the
			// key.
			m_eventTable[fieldName] = (EventHandler<NodePropertyChangedEventArgs>)existing - pch;
		}

		public event EventHandler<NodePropertyChangedEventArgs> AnyPropertyChangedEvent
		{
			add
			{
				if (m_eventTable.ContainsKey ("PropertyChanged"))
				{
					m_eventTable["PropertyChanged"] = 
						(EventHandler<NodePropertyChangedEventArgs>)m_eventTable["PropertyChanged"] + value;
				}
				else
				{
					m_eventTable["PropertyChanged"] = value;
				}
			}
			remove
			{
				if (!m_eventTable.ContainsKey ("PropertyChanged"))
					return;
				m_eventTable["PropertyChanged"] = 
                     (EventHandler<NodePropertyChangedEventArgs>)m_eventTable["PropertyChanged"] - value;
			}
		}

        /// <param name="e"></param>
		public void OnPropertyChanged(NodePropertyChangedEventArgs e)
		{
			// Handlers for all properties run before the handlers for the specific property. A
			// property literally named "PropertyChanged" would have its handlers invoked twice.
			if (m_eventTable.ContainsKey ("PropertyChanged") && 
					m_eventTable["PropertyChanged"] != null)
			{
				((EventHandler<NodePropertyChangedEventArgs>)m_eventTable["PropertyChanged"])(m_eventProducer, e);
			}
			// A null PropertyName makes ContainsKey throw an ArgumentNullException.
			if (m_eventTable.ContainsKey (e.PropertyName) &&
					m_eventTable[e.PropertyName] != null)
			{
				((EventHandler<NodePropertyChangedEventArgs>)m_eventTable[e.PropertyName])(m_eventProducer, e);
			}
		}

	    /// <summary>
	    /// Always returns null, so callers must check for null before enumerating.
	    /// </summary>
	    public virtual System.Collections.Generic.IEnumerator<OutEventSpecification> OutEvents
		{
			get
			{
				return null;
			}
		}
	}
}
