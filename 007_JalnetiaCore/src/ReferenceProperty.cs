namespace Jalnetia.Core
{
	/// <summary>
	/// A node property holding one Reference, Reference.Null at first. Setting it unlinks the old
	/// target from the owner and links the new one.
	/// </summary>
	public class ReferenceProperty : SimpleProperty<Reference>, IReferenceProperty
	{
		/// <param name="owner">Node holding the property.</param>
		/// <param name="name">Name of the node property that returns this container.</param>
		public ReferenceProperty(Node owner, string name)
			: base(owner, name, Reference.Null)
		{
		}

		protected override void SetValue(Reference value)
		{
			Reference oldValue = Value;
			base.SetValue(value);
			Node.RemoveParent(Owner, Id, oldValue);
			Node.AddParent(Owner, Id, value);
		}

		public static explicit operator Node(ReferenceProperty property)
		{
			return (Node)property.Value;
		}

		void IReferenceProperty.Add(Reference r)
		{
			Value = r;
		}
	}
}
