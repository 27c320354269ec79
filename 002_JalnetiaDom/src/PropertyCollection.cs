/*
 * Stores a node's properties keyed by name, and GetOrCreate adds an Unspecified property on first
 * use. Each insert, replace, remove or clear refreshes the collection's timestamp.
 */
using System.Collections.ObjectModel;
using Jalnetia.Timing;

namespace Jalnetia.Dom
{
	public class PropertyCollection : KeyedCollection<string, Property>, ITimestamped
	{
		public PropertyCollection()
		{		
		}
		
		public Property GetOrCreate(string name)
		{
			if (Contains(name))
			{
				return this[name];
			}
			
			Property p = new Property(name, PropertyType.Unspecified);
			Add(p);
			return p;
		}
	
		public Timestamp Timestamp
		{
			get
			{
				return timestamp;
			}
		}
		
		protected void UpdateTimestamp()
		{
			timestamp = new Timestamp();
		}
		
		/// <summary>
		/// The key is read when a property is added. Renaming a Property later does not re-key it,
		/// and adding a second property with the same name throws.
		/// </summary>
		protected override string GetKeyForItem(Property item)
		{
			return item.Name;
		}

		protected override void InsertItem(int index, Property newItem)
		{
			base.InsertItem(index, newItem);
			UpdateTimestamp();
		}

		protected override void SetItem(int index, Property newItem)
		{			
			base.SetItem(index, newItem);
			UpdateTimestamp();
		}

		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
			UpdateTimestamp();
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			UpdateTimestamp();
		}
		
		Timestamp timestamp = new Timestamp();		
	}
}
