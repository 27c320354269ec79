using Jalnetia.Timing;

namespace Jalnetia.Core
{
	/// <summary>
	/// A node property holding one value of type T. Each set stamps the time, raises
	/// PropertyChanged and tells the owning node, which raises its property changed event under
	/// the property's name.
	/// </summary>
	public class SimpleProperty<T> : MutableValue, ISingleProperty<T>, ISimpleProperty, ITimestamped
	{
		private Node m_owner;
		private string m_name;
		private T m_value;

		/// <summary>
		/// The value starts as default(T); the owner sets its own start value.
		/// </summary>
		/// <param name="owner">Node holding the property.</param>
		/// <param name="name">Name of the node property that returns this container.</param>
		public SimpleProperty(Node owner, string name)
		{
			m_owner = owner;
			m_name = name;
		}

		/// <summary>
		/// Starts with value, without telling anyone: the owner is still being built.
		/// </summary>
		protected SimpleProperty(Node owner, string name, T value)
			: this(owner, name)
		{
			m_value = value;
		}

		public string Name
		{
			get { return m_name; }
		}

		/// <summary>
		/// Looked up in the owner's type when asked, since the owner is still being built when
		/// its containers are.
		/// </summary>
		public int Id
		{
			get { return m_owner.GetPropertyInfoByName(m_name, true).Id; }
		}

		protected Node Owner
		{
			get { return m_owner; }
		}

		public T Value
		{
			get { return m_value; }
			set { SetValue(value); }
		}

		object ISingleProperty.Value
		{
			get { return m_value; }
			set { SetValue((T)value); }
		}

		protected virtual void SetValue(T value)
		{
			m_value = value;
			m_timestamp = new Timestamp();
			OnPropertyChanged(new PropertyChangedEventArgs());
			if (m_owner != null)
			{
				m_owner.PropertyChanged(this);
			}
		}

		public override void Assign(IMutableValue source)
		{
			Value = ((SimpleProperty<T>)source).Value;
		}

		public static implicit operator T(SimpleProperty<T> property)
		{
			return property.Value;
		}
	}
}
