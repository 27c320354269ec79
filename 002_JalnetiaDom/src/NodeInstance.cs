/*
 * Represents a typed, named node in a document tree whose data is held in named properties. The
 * type can be given as a name string, a reflection Type or a TypeDefinition, and SetSourceType
 * keeps exactly one of these active while m_type mirrors its name. Child nodes, references and
 * simple values live in PropertyValue lists reached through PropertyCollection.GetOrCreate, with
 * "Children" and "Properties" used as conventional property names. Default values and validation
 * consult NodeReflection and Node, so they depend on the node's type being resolvable. Setters
 * that change identity or type call UpdateTimestamp, and the type setters also clear the cached
 * derived name.
 */
using System;
using Jalnetia.Core.Reflection;
using Jalnetia.Core;

namespace Jalnetia.Dom
{
	public class NodeInstance : Instance, ICloneable, IValidate
	{
		/// <summary>
		/// Records which type field SetSourceType last filled; DerrivedName and GetTypeName switch
		/// on it to decide where the type name is read from.
		/// </summary>
		public enum TypeSource
		{
			String,
			Type,
			TypeDefinition
		}
		
		/// <summary>
		/// Cache for the type-based fallback of DerrivedName; null means not yet computed, and the
		/// Name setter and every type setter reset it.
		/// </summary>
		string m_derrivedName;
		
		string        m_name = "";
		string        m_type = "";
		/// <summary>
		/// Only the field matching m_typeSource is non-null after SetSourceType, which clears the
		/// other two; m_type holds the name of whichever source is set.
		/// </summary>
		TypeSource    m_typeSource;
		System.Type   m_typeType;
		TypeDefinition m_typeTypeDef;
		string        m_id = "";
		PropertyCollection m_properties = new PropertyCollection();
		Meta          m_meta;
		
		/// <summary>
		/// Private, and used by Clone, which then copies the type fields directly instead of going
		/// through SetSourceType.
		/// </summary>
		NodeInstance()
		{
		}
		
		public NodeInstance(string type, string name)
		{
			Name = name;
			Type = type;
		}
		
		// only type specified
		public NodeInstance(string type)
		{
			Type = type;
		}
		
		/// <summary>
		/// Only the definition's name is kept, as a String type source, so TypeTypeDefinition stays
		/// null and DerrivedName caches its result.
		/// </summary>
		public NodeInstance(TypeDefinition type)
		{
			if (type == null)
			{
				throw new System.ArgumentNullException("type");
			}
			
			Type = type.Name;
		}
		
		// name of node instance (may be blank if not set)
		public string Name
		{
			get 
			{
				return m_name; 
			}
			set 
			{ 
				m_name = value; 
				m_derrivedName = null;
				UpdateTimestamp();
			}
		}
		
		/// <summary>
		/// Falls back from the explicit Name to a label built from the type name, so an unnamed
		/// node still gets a readable name; an empty type name yields an empty string.
		/// </summary>
		public string DerrivedName
		{
			get
			{
				if (m_name != "")
				{
					return m_name;
				}
				
				if (m_derrivedName != null)
				{
					return m_derrivedName;
				}
				
				string typeName = "";
				
				switch (m_typeSource)
				{
				case TypeSource.String:
				{
					typeName = m_type;
					break;
				}
					
				
				case TypeSource.Type:
				{
					typeName = m_typeType.Name;
					break;
				}
					
				
				case TypeSource.TypeDefinition:
				{
					typeName = m_typeTypeDef.Name;
					break;
				}
					
				}
				
				if (typeName == "")
				{
					return "";
				}
				
				typeName = TypeResolver.StripNode(typeName);
				
				typeName = TypeResolver.ToShortName(typeName);
				
				// A TypeDefinition-based result is returned without being cached, so it is
				// recomputed on each read; String and Type results stay cached until Name or the
				// type changes.
				if (m_typeSource == TypeSource.TypeDefinition)
				{
					return typeName;
				}
				
				m_derrivedName = typeName;

				return m_derrivedName;
			}
		}
		
		// our type information - may simply be type name - may be a resolved reflection type
		void SetSourceType(TypeSource stt, object value)
		{
			m_type = "";
			m_typeType = null;
			m_typeTypeDef = null;
			m_typeSource = stt;
			
			switch (stt)
			{
			case TypeSource.String:
			{
				m_type = value as string;
				break;
			}
			case TypeSource.Type:
			{
				m_typeType = value as System.Type;
				m_type = m_typeType.FullName;
				break;
			}
			case TypeSource.TypeDefinition:
			{
				m_typeTypeDef = value as TypeDefinition;
				m_type = m_typeTypeDef.Name;
				break;
			}
			default:
			{
				break;
			}
			}
			
			// The derived name depends on the type, so the cache must be dropped here.
			m_derrivedName = null;
			
			UpdateTimestamp();
		}

		/// <summary>
		/// Assigning any of TypeType, TypeTypeDefinition or Type switches the source; for example,
		/// setting Type after TypeType makes TypeType return null again.
		/// </summary>
		public Type TypeType
		{
			get { return m_typeType; }
			set 
			{
				SetSourceType(TypeSource.Type, value);
			}
		}
		
		public TypeDefinition TypeTypeDefinition
		{
			get { return m_typeTypeDef; }
			set 
			{
				SetSourceType(TypeSource.TypeDefinition, value);			
			}
		}

		public string Type
		{
			get { return m_type; }
			set 
			{
				SetSourceType(TypeSource.String, value);				
			}
		}
		
		/// <summary>
		/// For a Type source this is FullName, which is the form TryGetPropertyNode compares
		/// against a reflection type's FullName.
		/// </summary>
		public string GetTypeName()
		{
			switch (m_typeSource)
			{
			case TypeSource.String:
			{
				return m_type;
			}
			case TypeSource.Type:
			{
				return m_typeType.FullName;
			}
			case TypeSource.TypeDefinition:
			{
				return m_typeTypeDef.Name;
			}
			default:
			{
				throw new System.NotSupportedException();
			}
			}
		}
		
		public string Id
		{
			get { return m_id; }
			set 
			{ 
				m_id = value; 
				UpdateTimestamp();
			}
		}
		
		public PropertyCollection Properties
		{
			get { return m_properties; }
		}
		
		public override string ToString()
		{
			return string.Format("NodeInstance(Type={0},Name={1},Id={2})",m_type,m_name,m_id);
		}
		
		public Meta Meta
		{
			get { return m_meta; }
			set { m_meta = value; }
		}

		/// <summary>
		/// Scans the "Properties" property from index 0 and returns the first node whose type name
		/// equals propertyType.FullName. With elements [A, B] where only B matches, i=0 fails the
		/// comparison and i=1 returns B. The scan ends at the first element that is not a node or
		/// an instance reference, so anything after a simple value is not examined.
		/// </summary>
		public bool TryGetPropertyNode(Type propertyType, out NodeInstance propertyNode)
		{
			int i = 0;
			propertyNode = null;

			while (TryGetTargetInstanceOfProperty("Properties", i, out propertyNode))
			{
				if (propertyNode.GetTypeName() == propertyType.FullName)
				{
					return true;
				}
				i++;
			}
			return false;
		}


		/// <summary>
		/// Same search as TryGetPropertyNode, but the match is removed by index; the out parameter
		/// still holds the removed node so the caller can reuse it.
		/// </summary>
		public bool TryRemovePropertyNode(Type propertyType, out NodeInstance removedPropertyNode)
		{
			int i = 0;
			removedPropertyNode = null;

			while (TryGetTargetInstanceOfProperty("Properties", i, out removedPropertyNode))
			{
				if (removedPropertyNode.GetTypeName() == propertyType.FullName)
				{
					RemoveAt("Properties", i);
					return true;
				}
				i++;
			}
			return false;
		}
			
		/// <summary>
		/// Insert and Add write straight into the PropertyValue, bypassing Property.AddElement's
		/// kind checks; a missing property is created as Unspecified.
		/// </summary>
		public void InsertChild(string propertyName, NodeInstance ni, int index)
		{
			this.Properties.GetOrCreate(propertyName).Value.Insert(index, ni);
		}

		public void InsertChild(string propertyName, ReferenceInstance ri, int index)
		{
			this.Properties.GetOrCreate(propertyName).Value.Insert(index, ri);
		}

		public void AddChild(string propertyName, NodeInstance ni)
		{
			this.Properties.GetOrCreate(propertyName).Value.Add(ni);
		}

		public void AddChild(string propertyName, ReferenceInstance ri)
		{
			this.Properties.GetOrCreate(propertyName).Value.Add(ri);
		}

		/// <summary>
		/// The overloads without a property name all use the "Children" property.
		/// </summary>
		public void AddChild(NodeInstance ni)
		{
			AddChild("Children", ni);
		}

		public void AddChild(ReferenceInstance ri)
		{
			AddChild("Children", ri);
		}

		public void InsertChild(NodeInstance ni, int index)
		{
			InsertChild("Children", ni, index);
		}

		public void InsertChild(ReferenceInstance ri, int index)
		{
			InsertChild("Children", ri, index);
		}
		
		/// <summary>
		/// Replaces the whole PropertyValue; the Property setter moves the owner registration from
		/// the old list to pv.
		/// </summary>
		public void SetPropertyValue(string propertyName, PropertyValue pv)
		{
			this.Properties.GetOrCreate(propertyName).Value = pv;
		}
		
		/// <summary>
		/// Unlike GetOrCreate this never adds a property; pv is null when the name is absent.
		/// </summary>
		public bool TryGetPropertyValue(string propertyName, out PropertyValue pv)
		{
			if (!this.Properties.Contains(propertyName))
			{
				pv = null;
				return false;
			}

			Property prop = this.Properties[propertyName];
			
			pv = prop.Value;
			return true;
		}

		
		public void AddSimpleValue(string propertyName, object value)
		{
			this.Properties.GetOrCreate(propertyName).Value.Add(value);
		}

		public void InsertSimpleValue(string propertyName, object value, int index)
		{
			this.Properties.GetOrCreate(propertyName).Value.Insert(index, value);
		}
		
		/// <summary>
		/// Builds a fresh one-element list rather than clearing the old one, so any other holder of
		/// the old PropertyValue keeps its contents.
		/// </summary>
		public void SetSimpleValue(string propertyName, object value)
		{
			PropertyValue pv = new PropertyValue();
			pv.Add(value);
			
			SetPropertyValue(propertyName, pv);
		}

		public void SetSimpleValueWithValidation(string propertyName, object value)
		{
				SetSimpleValueWithValidation(propertyName, value, null);
		}

		/// <summary>
		/// Applies the value first so validation sees it, then restores the saved PropertyValue and
		/// throws ArgumentException if validation fails. A property that did not exist before is
		/// created by GetOrCreate and remains, with its empty value, after a failure.
		/// </summary>
		public void SetSimpleValueWithValidation(string propertyName, object value, TypeResolver typeResolver)
		{
			Property prop = this.Properties.GetOrCreate(propertyName);
			PropertyValue savedValue = prop.Value;

			PropertyValue pv = new PropertyValue();
			pv.Add(value);

			prop.Value = pv;
			
			if (!this.ValidatePropertyValue(propertyName, typeResolver))
			{
				prop.Value = savedValue;
				throw new System.ArgumentException(string.Format("Failed to set property {0}.", propertyName));
			}


		}
		
		public object GetSimpleValue(string propertyName)
		{
			return GetSimpleValue(propertyName, 0);
		}
		
		/// <summary>
		/// Reads through GetOrCreate, so asking for an unknown name adds an empty property. With
		/// values [5, 7], index 1 gives 7 and index 2 throws ArgumentException.
		/// </summary>
		public object GetSimpleValue(string propertyName, int index)
		{
			PropertyValue pv = this.Properties.GetOrCreate(propertyName).Value;
			
			// An empty value falls back to the node type's declared DefaultValue, whatever the
			// index; this needs the node type to resolve, otherwise InvalidOperationException is
			// thrown.
			if (pv.Count == 0)
			{
				INodeType nt;
				if (NodeReflection.TryGetNodeInstanceNodeType(this, out nt))
				{
					return nt.GetProperty(propertyName).DefaultValue;
				}
				
				throw new System.InvalidOperationException("Failed to use node reflection to get default value of this property (node instance not resolved yet?)");
			}

			if (index >= pv.Count)
			{
				throw new System.ArgumentException("The index is out of range for this property", "index");
			}

			return pv[index];
		}
		
		/// <summary>
		/// The name indexer throws KeyNotFoundException for an unknown property, and an index
		/// outside the list throws from the collection.
		/// </summary>
		public void RemoveAt(string propertyName, int index)
		{
			Property p = this.Properties[propertyName];
			p.Value.RemoveAt(index);
		}
		
		/// <summary>
		/// Removes the first element equal to item; returns false when either the property or the
		/// item is missing.
		/// </summary>
		public bool Remove(string propertyName, object item)
		{
			if (TryGetPropertyValue(propertyName, out PropertyValue pv))
			{
				return pv.Remove(item);
			}
			
			return false;
		}
		
		public bool TryGetTargetInstanceOfProperty(string propertyName, out NodeInstance nodeInstance)
		{
			return TryGetTargetInstanceOfProperty(propertyName, 0, out nodeInstance);
		}
		
		/// <summary>
		/// Returns a node stored directly at index, or the TargetInstance of a reference whose
		/// source is an in-memory instance; a missing property, an index past the end or a simple
		/// value gives false.
		/// </summary>
		public bool TryGetTargetInstanceOfProperty(string propertyName, int index, out NodeInstance nodeInstance)
		{
			nodeInstance = null;
			
			if (TryGetPropertyValue(propertyName, out PropertyValue pv))
			{
				if (pv.Count > index)
				{
					if (pv[index] is ReferenceInstance)
					{
						ReferenceInstance referenceInstance = pv[index] as ReferenceInstance;

						if (referenceInstance.SourceTargetType == ReferenceInstance.SourceType.Id)
						{
							throw new System.NotImplementedException("Cannot resolve target node instance when source type of reference is of ID type");
						}
						else if (referenceInstance.SourceTargetType == ReferenceInstance.SourceType.Path)
						{
							throw new System.NotImplementedException("Cannot resolve target node instance when source type of reference is of Path type");
						}
						else if (referenceInstance.SourceTargetType == ReferenceInstance.SourceType.Instance)
						{
							nodeInstance = referenceInstance.TargetInstance;
							return true;
						}
					}
					else if (pv[index] is NodeInstance)
					{
						nodeInstance = pv[index] as NodeInstance;
						return true;
					}
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Adds a Property for each property the resolved node type declares but this node lacks,
		/// mapping NodePropertyType to PropertyType. Existing properties are left untouched, and
		/// nothing is added if the node type cannot be resolved.
		/// </summary>
		public void AddDefaultPropertyValues()
		{
			if (NodeReflection.TryGetNodeInstanceNodeType(this, out INodeType nt))
			{
				INodePropertyInfo[] props = nt.GetProperties();
				
				for (int i = 0; i < props.Length; ++i)
				{
					if (!TryGetPropertyValue(props[i].Name, out var pv))
					{
						PropertyType propertyValueType;

						switch (props[i].PropertyType)
						{
							case NodePropertyType.PropertyListReference: 	propertyValueType = PropertyType.ReferenceList; 	break;
							case NodePropertyType.PropertyReference: 	propertyValueType = PropertyType.ReferenceValue; 	break;
							case NodePropertyType.PropertySimple: 		propertyValueType = PropertyType.SimpleValue; 		break;
							case NodePropertyType.PropertyListSimple: 		propertyValueType = PropertyType.SimpleValueList; 	break;
							default: 								propertyValueType = PropertyType.Unspecified; 		break;
						}

						Property p = new Property(props[i].Name, propertyValueType);
						
						// Only single simple properties are seeded with a default; list and
						// reference properties start empty, as do simple ones whose default is
						// null.
						if (props[i].PropertyType == NodePropertyType.PropertySimple)
						{
							if (props[i].DefaultValue != null)
							{
								p.Value.Add(props[i].DefaultValue);
							}
						}
					
						 Properties.Add(p);				
					}
				}
			}
		}

		/// <summary>
		/// Copies name, id and each property into new Property and PropertyValue objects.
		/// ReferenceInstance elements are cloned, but nested NodeInstance children and simple
		/// values are added as the same objects, so child nodes are shared with the original.
		/// </summary>
		public object Clone()
		{
			NodeInstance c = new NodeInstance();
			
			c.Name = this.m_name;
			c.Id = this.m_id;
			
			foreach (Property p in this.m_properties)
			{
				Property c_p = new Property();
				
				c_p.Name = p.Name;
				c_p.PropertyValueType = p.PropertyValueType;
						
				foreach (object obj in p.Value)
				{
					if (obj is ReferenceInstance)
					{
						c_p.Value.Add((obj as ReferenceInstance).Clone());
					}
					else
					{
						c_p.Value.Add(obj);
					}
				}				
				
				c.Properties.Add(c_p);
	}
	
			// Type fields are copied directly rather than through a setter, so the clone keeps the
			// same source kind, including a Type or TypeDefinition, and its derived-name cache
			// starts empty.
			c.m_type = this.m_type;
			c.m_typeSource = this.m_typeSource;
			c.m_typeType = this.m_typeType;
			c.m_typeTypeDef = this.m_typeTypeDef;
			
			return c;
		}
		
		/// <summary>
		/// Looks the property up by indexer, so an unknown name throws KeyNotFoundException instead
		/// of returning false; no error list is collected.
		/// </summary>
		public bool ValidatePropertyValue(string propertyName)
		{
			Property p;
		
			p = this.m_properties[propertyName];
			
			return this.ValidatePropertyValue(p, null, null);
		}
		
		public bool ValidatePropertyValue(string propertyName, TypeResolver typeResolver)
		{
			Property p;
		
			p = this.m_properties[propertyName];
			
			return this.ValidatePropertyValue(p, null, typeResolver);
		}
		
		/// <summary>
		/// Returns false at the first failed check and, when errs is given, records the reason.
		/// Resolution through typeResolver can change this node's type before any check runs.
		/// </summary>
		bool ValidatePropertyValue(Property p, System.Collections.Generic.List<ValidationError> errs, TypeResolver typeResolver)
		{
			INodeType nt = null;
			
			if (typeResolver != null)
			{
				typeResolver.ResolveAndReplaceType(this);
			}
			
			// When the node type resolves, a property it does not declare fails validation.
			NodeReflection.TryGetNodeInstanceNodeType(this, out nt);
			
			if (nt != null)
			{
				try
				{
					nt.GetProperty(p.Name);
				}
				catch (PropertyNotFoundNodeException)
				{
					if (errs != null)
					{
						errs.Add(new ValidationError(this, ValidateTypes.PropertyValueType, string.Format("Property {0} is not available.", p.Name)));
					}
					
					return false;
				}
			}
			
			PropertyValue pv = p.Value;
			
			// Type and range checks apply only to single-element values on nodes with a reflection
			// Type, and they skip properties declared as Reference; lists and empty values pass.
			if (pv.Count == 1)
			{
				if (TypeType != null)
				{
					NodePropertyInfo npi = Node.GetPropertyInfoByName(TypeType, p.Name, true);
					
					if (npi.ContainerType == NodePropertyInfo.PropertyContainerType.SimpleProperty ||
					    npi.ContainerType == NodePropertyInfo.PropertyContainerType.NotContainer)
					{
						if (npi.GetPropertyType() != typeof (Reference))
						{
							if (!Node.GetPropertyValueType(TypeType, p.Name).IsAssignableFrom(pv[0].GetType()))
							{
								if (errs != null)
								{
									errs.Add(new ValidationError(this, ValidateTypes.PropertyValueType, string.Format("Value of property {0} is not correct type.", p.Name)));
								}
								
								return false;
							}
							
							if (!Node.StaticCheckPropertyValue(TypeType, p.Name, pv[0]))
							{
								if (errs != null)
								{
									errs.Add(new ValidationError(this, ValidateTypes.PropertyValueType, string.Format("Value of property {0} is not in range.", p.Name)));
								}
								
								return false;
							}					
						}
					}
				}
			}
			
			return true;
		}

		public ValidationResult Validate(ValidateTypes validateFlags)
		{
				return Validate (validateFlags, null);
		}

		/// <summary>
		/// Collects errors for every property rather than stopping at the first. Only the
		/// PropertyValueType flag is acted on, and only when TypeType is already set.
		/// </summary>
		public ValidationResult Validate(ValidateTypes validateFlags, TypeResolver typeResolver)
		{
			System.Collections.Generic.List<ValidationError> errs = new System.Collections.Generic.List<ValidationError>();
			
			if ((validateFlags & ValidateTypes.PropertyValueType) != 0)
			{
				if (TypeType != null)
				{
					foreach (Property p in m_properties)
					{	
		
						// resolve types and respective type properties first
						ValidatePropertyValue(p, errs, typeResolver);
					}
				}
			}
			
			return new ValidationResult(errs);
		}
	}	
}
