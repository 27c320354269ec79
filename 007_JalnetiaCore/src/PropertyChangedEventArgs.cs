using System;

namespace Jalnetia.Core
{

	/// <summary>
	/// A subclass used for passing information about changing properties.
	/// </summary>
	public class PropertyChangedEventArgs : System.EventArgs
	{

		/// <summary>
		/// Default public constructor.
		/// </summary>
		public PropertyChangedEventArgs()
		{
		}

	}

	/// <summary>
	/// A subclass PropertyChangedEventArgs is used for passing information about changing
    /// properties in a Node.
	/// </summary>
	public class NodePropertyChangedEventArgs : PropertyChangedEventArgs
	{
		private Jalnetia.Timing.Timestamp m_timestamp;
		private IProperty m_property;
		private object m_oldValue;
		private object m_newValue;
		private string m_fieldName;

		/// <summary>
		/// Default public constructor.
		/// </summary>
        /// <remarks>
        /// When this constructor is used, no property reference is stored.
        /// </remarks>
        public NodePropertyChangedEventArgs(Jalnetia.Timing.Timestamp timestamp, string fieldName, object oldValue, object newValue)
		{
			m_oldValue=oldValue;
			m_newValue=newValue;
			m_fieldName=fieldName;
			m_timestamp = timestamp;
		}

        /// <summary>
        /// Creates an immutable instance of NodePropertyChangedEventArgs.
        /// </summary>
        internal NodePropertyChangedEventArgs(Jalnetia.Timing.Timestamp timestamp, IProperty property, object oldValue, object newValue)
		{
			m_timestamp = timestamp;
			m_property = property;
			m_oldValue=oldValue;
			m_newValue=newValue;
			// The name is taken from the property, so a null property throws here.
			m_fieldName=property.Name;
		}

		public object OldValue
		{
			get 
			{
				return m_oldValue;
			}
		}

		public object NewValue
		{
			get 
			{
				return m_newValue;
			}
		}

		public Jalnetia.Timing.Timestamp Timestamp
		{
			get
			{
				return m_timestamp;
			}
		}

		public string PropertyName
		{
			get
			{
				return m_fieldName;
			}
		}

		/// <summary>
		/// Throws a NullReferenceException when the instance was built by the field-name
		/// constructor.
		/// </summary>
		internal int PropertyId
		{
			get
			{
				return m_property.Id;
			}
		}

        /// <summary>
        /// Reference to the property that just have changed.
        /// </summary>
        /// <remarks>
        /// Only valid for NodePropertyChangedEventArgs created from a property.
        /// </remarks>
        internal IProperty Property
        {
            get
            {
                return m_property;
            }
        }

	}

	/// <summary>
	/// A subclass ImmutablePropertyChangedEventArgs is used for passing information about changing
	/// properties.
	/// </summary>
	public class ImmutablePropertyChangedEventArgs : PropertyChangedEventArgs
	{

		/// <summary>
		/// Default public constructor.
		/// </summary>
		public ImmutablePropertyChangedEventArgs()
		{
		}

	}

	/// <summary>
	/// A subclass MutablePropertyChangedEventArgs is used for passing information about changing
	/// properties.
	/// </summary>
	public class MutablePropertyChangedEventArgs : PropertyChangedEventArgs
	{

		/// <summary>
		/// Default public constructor.
		/// </summary>
		public MutablePropertyChangedEventArgs()
		{
		}

	}
	
	/// <summary>
	/// A subclass CollectionPropertyChangedEventArgs is used for passing information about changing
	/// properties.
	/// </summary>
	public class CollectionPropertyChangedEventArgs : MutablePropertyChangedEventArgs
	{

		/// <summary>
		/// Default public constructor.
		/// </summary>
		public CollectionPropertyChangedEventArgs()
		{
		}

	}
}
