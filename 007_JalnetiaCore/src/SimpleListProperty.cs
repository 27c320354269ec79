using System.Collections.Generic;
using Jalnetia.Timing;

namespace Jalnetia.Core
{
	/// <summary>
	/// A node property holding a list of values of type T. Each change of the list raises
	/// PropertyChanged and tells the owning node, which raises its property changed event under
	/// the property's name.
	/// </summary>
	public class SimpleListProperty<T> : ListValue<T>, ISimpleProperty, ITimestamped
	{
		private Node m_owner;
		private string m_name;

		/// <param name="owner">Node holding the property.</param>
		/// <param name="name">Name of the node property that returns this container.</param>
		public SimpleListProperty(Node owner, string name)
		{
			m_owner = owner;
			m_name = name;
			PropertyChanged += ListChanged;
		}

		/// <summary>
		/// A copy of items that belongs to no node, as Node.GetPropertyValueByName hands out.
		/// </summary>
		public SimpleListProperty(IEnumerable<T> items)
		{
			AddRange(items);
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

		protected virtual void ListChanged(object sender, PropertyChangedEventArgs e)
		{
			m_owner.PropertyChanged(this);
		}
	}
}
