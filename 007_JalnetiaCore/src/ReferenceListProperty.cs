using System.Collections.Generic;

namespace Jalnetia.Core
{
	/// <summary>
	/// A node property holding a list of References. Each reference put in links its target to
	/// the owner and each one taken out unlinks it, before the change is told.
	/// </summary>
	public class ReferenceListProperty : SimpleListProperty<Reference>, IReferenceProperty
	{
		/// <param name="owner">Node holding the property.</param>
		/// <param name="name">Name of the node property that returns this container.</param>
		public ReferenceListProperty(Node owner, string name)
			: base(owner, name)
		{
		}

		/// <summary>
		/// A copy of references that belongs to no node and links nothing.
		/// </summary>
		public ReferenceListProperty(IEnumerable<Reference> references)
			: base(references)
		{
		}

		protected override void InsertItem(int index, Reference newItem)
		{
			Node.AddParent(Owner, Id, newItem);
			base.InsertItem(index, newItem);
		}

		protected override void SetItem(int index, Reference newItem)
		{
			Node.RemoveParent(Owner, Id, this[index]);
			Node.AddParent(Owner, Id, newItem);
			base.SetItem(index, newItem);
		}

		protected override void RemoveItem(int index)
		{
			Node.RemoveParent(Owner, Id, this[index]);
			base.RemoveItem(index);
		}

		protected override void ClearItems()
		{
			foreach (Reference r in this)
			{
				Node.RemoveParent(Owner, Id, r);
			}
			base.ClearItems();
		}

		protected override void ListChanged(object sender, PropertyChangedEventArgs e)
		{
			Owner.ReferenceListPropertyChanged(this);
		}
	}
}
