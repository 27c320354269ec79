using System;

namespace Jalnetia.Core
{
    /// <summary>
    /// Event arguments used for RouteEvent node.
    /// </summary>
    public class RouteEvent : EventArgs
    {
        /// <summary>
        /// Holds the start value; stays null for the parameterless constructor.
        /// </summary>
        private object m_value = null;

        public RouteEvent() : base() { }
        /// <summary>
        /// The bool is boxed; this overload makes a bool argument pick it over the object
        /// constructor.
        /// </summary>
        public RouteEvent(bool startValue)
        {
              m_value = startValue;
        }

        public RouteEvent(object startValue)
        {
              m_value = startValue;
        }

        /// <summary>
        /// The value the event carries, which a route sets on its target property.
        /// </summary>
        public object Value
        {
            get { return m_value; }
        }
    }
}
