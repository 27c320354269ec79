/*
 * Builds and caches, per node type, a table of the properties that type declares, giving each
 * property an integer id. Tables are created on demand through GetOrCreateTypeProperties under a
 * lock on the shared map. Building a type's table first builds its base type's, so ids continue
 * from the base type's last id and stay unique along an inheritance chain. Lookups by name or id
 * and property enumeration check the type's own table first and, when inherit is true, continue up
 * the base types.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Jalnetia.Core {
	public abstract partial class Node {
		/// <summary>
		/// Shared by all node types and guarded by locking on the dictionary itself.
		/// </summary>
		static Dictionary<Type, NodePropertiesDatabase> m_typePropertiesMap = new Dictionary<Type, NodePropertiesDatabase>();

		internal class NodePropertiesDatabase {
			Type m_type;
			int m_firstId;
			int m_lastId;
			Dictionary<string, NodePropertyInfo> m_nameMap = new Dictionary<string, NodePropertyInfo>();
			Dictionary<int, NodePropertyInfo> m_idMap = new Dictionary<int, NodePropertyInfo>();

			public NodePropertiesDatabase(Type nodeType) {
				m_type = nodeType;
				fill(nodeType);
			}

			/// <summary>
			/// The whole check-and-add runs under the lock. The constructor's recursive calls for
			/// base types re-enter the same lock on the same thread, which Monitor allows.
			/// </summary>
			public static NodePropertiesDatabase GetOrCreateTypeProperties(Type nodeType) {
				lock (m_typePropertiesMap) {
					NodePropertiesDatabase database;
					if (!m_typePropertiesMap.ContainsKey(nodeType)) {
						database = new NodePropertiesDatabase(nodeType);
						m_typePropertiesMap.Add(nodeType, database);
					} else {
						database = m_typePropertiesMap[nodeType];
					}
					return database;
				}
			}

			public int FirstId {
				get { return m_firstId; }
			}

			public int LastId {
				get { return m_lastId; }
			}

			/// <summary>
			/// Id numbering: if the base type's last id is 4, this type's properties get 5, 6, and
			/// so on, in the order FindMembers returns them. A type that declares none keeps
			/// m_lastId equal to its base's, so its subclasses continue from there. The chain ends
			/// at object, whose table is empty with m_lastId -1.
			/// </summary>
			void fill(Type thisType) {
				int baseLastId = -1;
				if (thisType.BaseType != null) {
					NodePropertiesDatabase baseDatabase = GetOrCreateTypeProperties(thisType.BaseType);
					baseLastId = baseDatabase.m_lastId;
				}
				m_firstId = baseLastId + 1;
				m_lastId = m_firstId - 1;

				// DeclaredOnly keeps inherited properties out of this table; they live in the base
				// types' tables.
				MemberInfo[] members = thisType.FindMembers(
					MemberTypes.Property,
					BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.Instance,
					new MemberFilter(NodePropertyCriteria), null);

				foreach (MemberInfo mi in members) {
					NodePropertyInfo npi = new NodePropertyInfo(mi.Name, ++m_lastId, (PropertyInfo)mi);
					InsertNodePropertyInfo(npi);
				}
			}

			/// <summary>
			/// Dictionary.Add throws on a duplicate name or id, so each name appears once per type.
			/// </summary>
			private void InsertNodePropertyInfo(NodePropertyInfo npi) {
				m_nameMap.Add(npi.PropertyName, npi);
				m_idMap.Add(npi.Id, npi);
			}

			/// <summary>
			/// Yields this type's own properties first, then each base type's, recursively.
			/// </summary>
			public IEnumerable<NodePropertyInfo> Properties(bool inherit) {
				foreach (NodePropertyInfo npi in m_idMap.Values) {
					yield return npi;
				}
				if (inherit) {
					if (m_type.BaseType != null && m_type != typeof(object)) {
						NodePropertiesDatabase baseDatabase = GetOrCreateTypeProperties(m_type.BaseType);
						foreach (NodePropertyInfo npi in baseDatabase.Properties(inherit)) {
							yield return npi;
						}
					}
				}
			}

			public IEnumerable<string> PropertyNames(bool inherit) {
				foreach (NodePropertyInfo npi in Properties(inherit)) {
					yield return npi.PropertyName;
				}
			}

			/// <summary>
			/// Because the type's own table is checked first, a name declared on a subclass hides
			/// the same name further up.
			/// </summary>
			public NodePropertyInfo GetPropertyInfoByName(string name, bool inherit) {
				if (m_nameMap.ContainsKey(name)) {
					return m_nameMap[name];
				} else if (inherit && m_type.BaseType != null) {
					NodePropertiesDatabase baseDatabase = GetOrCreateTypeProperties(m_type.BaseType);
					return baseDatabase.GetPropertyInfoByName(name, inherit);
				} else {
					return null;
				}
			}

			public NodePropertyInfo GetPropertyInfoById(int id, bool inherit) {
				if (m_idMap.ContainsKey(id)) {
					return m_idMap[id];
				} else if (inherit && m_type.BaseType != null) {
					NodePropertiesDatabase baseDatabase = GetOrCreateTypeProperties(m_type.BaseType);
					return baseDatabase.GetPropertyInfoById(id, inherit);
				} else {
					return null;
				}
			}
		}
	}
}
