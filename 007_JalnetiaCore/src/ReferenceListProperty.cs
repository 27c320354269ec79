using System.Collections.Generic;

namespace Jalnetia.Core
{
	/// <summary>
	/// A node property holding a list of References. Each reference put in links its target to
	/// the owner and each one taken out unlinks it, after the list has changed.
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
			base.InsertItem(index, newItem);
			Node.AddParent(Owner, Id, newItem);
		}

		protected override void SetItem(int index, Reference newItem)
		{
			Reference oldItem = this[index];
			base.SetItem(index, newItem);
			Node.RemoveParent(Owner, Id, oldItem);
			Node.AddParent(Owner, Id, newItem);
		}

		protected override void RemoveItem(int index)
		{
			Reference oldItem = this[index];
			base.RemoveItem(index);
			Node.RemoveParent(Owner, Id, oldItem);
		}

		protected override void ClearItems()
		{
			List<Reference> oldItems = new List<Reference>(this);
			base.ClearItems();
			foreach (Reference r in oldItems)
			{
				Node.RemoveParent(Owner, Id, r);
			}
		}

		protected override void ListChanged(object sender, PropertyChangedEventArgs e)
		{
			Owner.ReferenceListPropertyChanged(this);
		}
	}
}
