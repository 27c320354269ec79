/*
 * Holds one named property of a node: its declared PropertyType and a PropertyValue list of
 * elements. The property registers itself as owner of its value list, and the Value setter moves
 * that registration when the list is swapped. Renaming, retyping or replacing the value refreshes
 * the property's own timestamp; edits to the elements change only the PropertyValue's timestamp.
 */
using System;
using Jalnetia.Timing;

namespace Jalnetia.Dom
{
	public class Property : ITimestamped
	{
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

		
		Timestamp timestamp = new Timestamp();
		
		string m_name;
		PropertyValue m_value;
		PropertyType  m_propValueType;
		
		public Property()
		{
			m_value = new PropertyValue(this);
		}
		
		public Property(PropertyType type)
		{
			m_propValueType = type;
			m_value = new PropertyValue(this);
		}
		
		public Property(string name, PropertyType type)
		{
			m_name = name;
			m_propValueType = type;
			m_value = new PropertyValue(this);
		}
		
		public string Name
		{
			get { return m_name; }
			set 
			{ 
				m_name = value; 
				UpdateTimestamp();
			}
		}
		
		public PropertyValue Value
		{
			get { return m_value; }
			set 
			{
				if (m_value != null)
				{
					m_value.RemoveOwner(this);
				}
				
				m_value = value; 
				
				m_value.AddOwner(this);
				
				UpdateTimestamp();
			}
		}
		
		public PropertyType PropertyValueType
		{
			get { return m_propValueType; }
			set 
			{ 
				m_propValueType = value; 
				UpdateTimestamp();
			}
		}
		
		/// <summary>
		/// True whenever a value object exists and the declared type is not a single-value kind.
		/// </summary>
		public bool IsListValue()
		{
			return m_propValueType != PropertyType.SimpleValue &&
			       m_propValueType != PropertyType.ReferenceValue &&
			       m_value != null;
		}
		
		/// <summary>
		/// Declared kinds answer directly. Unspecified is decided from the contents: it is true
		/// only if the list is non-empty and every element is a node or a reference, so [ri, "x"]
		/// gives false.
		/// </summary>
		public bool IsReferenceValue()
		{
			switch (m_propValueType)
			{
			case PropertyType.SimpleValue:
			case PropertyType.SimpleValueList:
			{
				return false;
			}
			case PropertyType.ReferenceValue:
			case PropertyType.ReferenceList:
			{
				return true;
			}
			case PropertyType.Unspecified:
			default:
			{
				// have to check each element
				if (m_value == null)
				{
					return false;
				}
				else
				{
					if (m_value.Count == 0)
					{
						return false;
					}
						
					for (int i = 0; i < m_value.Count; ++i)
					{
						if (!(m_value[i] is ReferenceInstance) && 
						    !(m_value[i] is NodeInstance))
						{
							return false;
						}
					}
						
					return true;
				}
			}
			}
		}
		
		/// <summary>
		/// Enforces the declared kind: single kinds accept one element of any sort, SimpleValueList
		/// rejects nodes and references, ReferenceList accepts only those, and Unspecified accepts
		/// anything. A kind not listed here adds nothing.
		/// </summary>
		public void AddElement(object val)
		{
			switch (m_propValueType)
			{
			case PropertyType.SimpleValue:
			{
				if (m_value.Count > 0)
				{
					throw new System.InvalidOperationException("Cannot add a value to single property that already has a value");
				}
					
				m_value.Add(val);
				break;
			}
			case PropertyType.ReferenceValue:
			{
				if (m_value.Count > 0)
				{
					throw new System.InvalidOperationException("Cannot add a value to single property that already has a value");
				}
				
				m_value.Add(val);
				break;
			}
			case PropertyType.Unspecified:
			{
				m_value.Add(val);
				break;
			}
			case PropertyType.SimpleValueList:
			{
				if (val is ReferenceInstance || 
				    val is NodeInstance)
				{
					throw new System.InvalidOperationException("Element is not of correct type.");
				}
				
				m_value.Add(val);
				break;
			}
			case PropertyType.ReferenceList:
			{
				if (val is ReferenceInstance || 
				    val is NodeInstance)
				{
					m_value.Add(val);
				}
				else
				{
					throw new System.InvalidOperationException("Element is not of correct type.");	
				}
				break;	
			}
			}
		}
	}
}
