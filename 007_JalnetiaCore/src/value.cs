/*
 * Abstract roots of the value hierarchy. Value is the common base, ImmutableValue marks values
 * that do not change, and MutableValue adds Assign, a read-only flag, a change event and a
 * timestamp that subclasses maintain.
 */
using System;
using System.Runtime.CompilerServices;

using Jalnetia.Timing;

namespace Jalnetia.Core
{
    public abstract class Value : IValue
    {
        protected Value()
        {
        }
    }

    public abstract class MutableValue : Value, IMutableValue
    {
        public abstract void Assign(IMutableValue source);

        protected MutableValue()
        {
        }

        public bool ReadOnly
        {
            get
            {
                return m_readOnly;
            }
        }

        /// <summary>
        /// Only subclasses can set this. Outside code reads it through ReadOnly.
        /// </summary>
        protected bool m_readOnly = false;

        private EventHandler<PropertyChangedEventArgs> m_propertyChanged;
    
        public event EventHandler<PropertyChangedEventArgs> PropertyChanged
        {
            // Subscribe and unsubscribe lock on the instance, so concurrent handler changes cannot
            // lose one another.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_propertyChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_propertyChanged -= value;
            }
        }

        /// <summary>
        /// Subclasses raise this after a change. With no subscribers it does nothing.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if ( m_propertyChanged != null )
            {
                m_propertyChanged( this, e );
            }
        }

        public Timestamp Timestamp
        {
            get
            {
                return m_timestamp;
            }
        }

        /// <summary>
        /// Each instance gets its own Timestamp, which subclasses keep up to date.
        /// </summary>
        protected Timestamp m_timestamp = new Timestamp();
    }

    public abstract class ImmutableValue : Value, IImmutableValue
    {
        protected ImmutableValue()
        {
        }
    }
}
