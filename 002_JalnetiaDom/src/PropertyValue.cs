/*
 * Ordered list of a property's elements, which may be simple values, NodeInstance children or
 * ReferenceInstance links. It tracks the Property objects that own it and refreshes its timestamp
 * on every list change. The accessors turn an element into a node, following references to their
 * TargetInstance.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Jalnetia.Timing;

namespace Jalnetia.Dom
{
	public class PropertyValue : Collection<object>, ITimestamped
	{
		internal void AddOwner(Property p)
		{
			owners.Add(p);
		}
		internal void RemoveOwner(Property p)
		{
			owners.Remove(p);
		}
		
		List<Property> owners = new List<Property>();
		
		#region Constructors
		
		public PropertyValue()
		{
		}
		
		/// <summary>
		/// Wraps the given list instead of copying it, so changes made directly to that list bypass
		/// the timestamp.
		/// </summary>
		public PropertyValue(IList<object> list) : base(list)
		{
		}
		
		// constructor that is only visible to DOM
		internal PropertyValue(Property p)
		{
			AddOwner(p);
		}

		// constructor that is only visible to DOM
		internal PropertyValue(Property p, IList<object> list) : base(list)
		{
			AddOwner(p);
		}
		
		#endregion Constructors
		
		#region PropertyValue accessors
		
		/// <summary>
		/// Returns true for any reference, even one whose TargetInstance is still null; an index
		/// outside the list throws.
		/// </summary>
		public bool TryGetNodeInstanceAt(int index, out NodeInstance n)
		{
			object o = this[index];
			
			if (o is NodeInstance)
			{
				n = o as NodeInstance;
				return true;
			}
			else if (o is ReferenceInstance)
			{
				n = (o as ReferenceInstance).TargetInstance;
				return true;
			}
			
			n = null;
			return false;
		}
		
		/// <summary>
		/// Follows a reference only when it carries the scene tag; other references give false.
		/// </summary>
		public bool TryGetSceneNodeInstanceAt(int index, out NodeInstance n)
		{
			object val = this[index];
			
			if (val is NodeInstance)
			{
				n = val as NodeInstance;
				return true;
			}
			else if (val is ReferenceInstance)
			{
				ReferenceInstance ri = (ReferenceInstance) val;
				
				if (ri.IsTypeScene())
				{
					n = ri.TargetInstance;
					return true;
				}
				else
				{
					n = null;
					return false;
				}
			}
			else
			{
				n = null;
				return false;
			}
		}
		
		#endregion PropertyValue accessors
		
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

		protected override void InsertItem(int index, object newItem)
		{
			base.InsertItem (index, newItem);
			UpdateTimestamp();
		}

		protected override void SetItem(int index, object newItem)
		{
			base.SetItem (index, newItem);
			UpdateTimestamp();
		}

		protected override void RemoveItem(int index)
		{
			base.RemoveItem (index);
			UpdateTimestamp();
		}

		protected override void ClearItems()
		{
			base.ClearItems ();
			UpdateTimestamp();
		}
		
		/// <summary>
		/// Compares elements pairwise in order with object.Equals; owners and timestamps are
		/// ignored.
		/// </summary>
		public override bool Equals(object obj)
		{
			PropertyValue pv = obj as PropertyValue;
			
			if (pv == null)
			{
				return false;
			}
			
			if (Count != pv.Count)
			{
				return false;
			}
			
			for (int i = 0; i < Count; ++i)
			{
				if (!object.Equals(this[i], pv[i]))
				{
					return false;
				}
			}
			
			return true;
		}
		
		Timestamp timestamp = new Timestamp();
	}
}
