using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Jalnetia.Graphics;

namespace Jalnetia.Core
{
	/// <summary>
	/// <B>Abstract</B> Base class of all resources.
	/// </summary>
	public abstract class Resource
	{
		#region Construction and Destruction

		/// <summary>
		/// Releases the resource.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose helper method.
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			// The base class only marks itself disposed; it holds nothing to release.
			if (!disposed)
			{
				disposed = true;
			}
		}


		/// <summary>
		/// Destructor.
		/// </summary>
		~Resource()
		{
			Dispose(false);
		}
		#endregion

		#region Member
		/// <summary>
		/// Indicates the object has been disposed.
		/// </summary>
		private bool disposed = false;
		#endregion
	}

	/// <summary>
	/// Representation of an arbitrary mesh.
	/// </summary>
	public class MeshResource : Resource
	{
		#region Construction and Destruction
		/// <summary>
		/// default constructor.
		/// </summary>
		public MeshResource()
		{
		}

		/// <summary>
		/// constructor specifying file stream
		/// </summary>
		/// <param name="s">stream to read</param>
		public MeshResource(Stream s)
		{
			if (s == null)
			{
				throw new ArgumentNullException("s");
			}

			// read the data
			if (s.Length > Int32.MaxValue)
			{
				throw new NotSupportedException("Mesh file too large");
			}
			int streamLength = (int)s.Length;
			byte[] streamData = new byte[streamLength];
			// A single Read call may return fewer bytes than requested; its return value is not
			// checked. The caller's stream is closed afterwards.
			s.Read(streamData, 0, streamLength);
			s.Close();

			m_data = streamData;
			// The stored length is not updated when MemoryFile is set later.
			m_dataLength = streamLength;
		}
		#endregion

		#region Members
		/// <summary>
		/// Mesh resource file length.
		/// </summary>
		internal int MemoryFileLength
		{
			get{ return m_dataLength;}
		}

		/// <summary>
		/// Mesh resource in memory file.
		/// </summary>
		public byte[] MemoryFile
		{
			get{ return m_data;}
			set{ m_data = value;}
		}
		private byte[] m_data;		// the entirety of a mesh file, as a binary blob

		private int m_dataLength;
		#endregion 
	}

	/// <summary>
	/// Finite Orbit Wiring.
	/// </summary>
	public class OrbitCrossGeometryResource : MeshResource
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public OrbitCrossGeometryResource():base( Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalnetia.Core.OrbitCrossMesh.eog") )
		{
		}
	}

	/// <summary>
	/// Infinite Orbit Wiring.
	/// </summary>
	public class OrbitCross2GeometryResource : MeshResource
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public OrbitCross2GeometryResource():base( Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalnetia.Core.OrbitCrossMesh2.eog") )
		{
		}
	}

	/// <summary>
	/// Dome geometry.
	/// </summary>
	public class DomeGeometryResource : MeshResource
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public DomeGeometryResource():base( Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalnetia.Core.Dome.eog") )
		{
		}
	}

	/// <summary>
	/// Base class of property values holders.
	/// </summary>
	public class PropertyManager
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public PropertyManager()
		{
		}
	}

	/// <summary>
	/// Host dummy. Instance needs one for instance that don't actually listen to
	/// the events. So we use this as a dummy.
	/// </summary>
	internal class DummyHost : IPropertyManagerHost
	{
		/// <summary>
		/// Bogus handler.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		public void PropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
		{
		}
	}

	/// <summary>
	/// Management of jalnetia node properties.
	/// 
	/// <B>Node Properties</B>
	/// 
	/// Every node object in Jalnetia has "node properties".
	/// Node properties are data fields with added features:
	/// 
	/// 1) Validation (nodes are responsible for this themselves)
	/// Value ranges and validation are handled in each node proper.
	/// 
	/// 2) Configurability
	/// Configurable properties can be set in Configuration: See Jalnetia.Configuration
	/// for formats.
	/// 
	/// <B>NotManagedNodeProperties</B>
	/// 
	/// NotManagedNodeProperties are C#-standard node properties that do not wish
	/// to be managed by the property manager (e.g. do not support configurability
	/// or validation), but still support the 'standard' property way
	/// of data access.
	/// </summary>
	public class NodePropertyManager : PropertyManager
	{
		/// <summary>
		/// The specific type is extracted by 'GetType' on an instance.
		/// 
		/// Hashtable of instances. The instances contain the property cache-dictionary of a given
		/// node instance. If the 'empty instance' is specified instead,
		/// load/cache all managed properties in an anonymous cache dictionary searchable
		/// by specific node type, declaring node type and property name.
		///
		/// Specific node type dictionary: This is a dictionary of the specific node types
		/// that may request property value from this cache.
		/// 
		/// Declaring node type dictionary: This is the class type on which the property is defined.
		///
		/// Property dictionary: This is a property cache that keeps references to objects that wrap the values.
		/// </summary>
		public NodePropertyManager()
		{
		}

		/// <summary>
		/// Register properties.
		/// </summary>
		/// <param name="instance">The node with properties.</param>
		public void Register(IPropertyManagerHost instance)
		{
			// Properties are cached by the runtime type of the instance, not by the type that
			// declares them.
			System.Type specificType = instance.GetType();

			// The instance has to be a Node, otherwise the cast throws InvalidCastException.
			IEnumerable<NodePropertyInfo> props = ((Node)instance).StandardProperties(true);

			foreach (NodePropertyInfo property in props)
			{
				Register(specificType, property);
			}
		}

		/// <summary>
		/// Unregister the properties of an instance.
		/// </summary>
		/// <param name="instance">The node with properties.</param>
		public void Unregister(IPropertyManagerHost instance)
		{
			lock (m_lock)
			{
				if (PropertyCache.ContainsKey(instance) == false)
				{
					return;
				}

				PropertyCache.Remove(instance);
			}
		}

		/// <summary>
		/// Register a Node's property.
		/// </summary>
		/// <param name="specificType">Specific type of node (instance).</param>
		/// <param name="property">The property of an instance.</param>
		public void Register(System.Type specificType, NodePropertyInfo property)
		{
			if (property == null)
			{
				throw new ArgumentNullException("property");
			}

			lock (m_lock)
			{
				System.Type declaringType = property.Member.DeclaringType;
				string propertyName = property.PropertyName;
				System.Type memberType = property.Member.PropertyType;


				// Registration is idempotent; a property already cached under NoInstance is left
				// as it is.
				if (IsRegistered(specificType, declaringType, propertyName))
				{
					return;
				}

				if (property.IsManaged==false)
				{
					// Non-managed properties are not registered by our cache
					// hence no registration sequence is needed
					return;
				}

				// Reference, simple and sub-surface spec properties never enter the value cache,
				// so GetValue and SetValue throw "not registered" for them.
				if (typeof(IReferenceProperty).IsAssignableFrom(memberType) ||
					typeof(ISimpleProperty).IsAssignableFrom(memberType) ||
					typeof(TargetSubSurfacesSpec).IsAssignableFrom(memberType))
				{
					// reference properties and SimpleProperties are not kept in our values
					// cache by design, so skip
					return;
				}

				if (!ValueType.IsValidValueType(memberType))
				{
					string fullMemberName = declaringType.FullName + "." + property.PropertyName;
					throw new InvalidValueTypeException(String.Format("Property: {0}, Value type: {1}", fullMemberName, memberType.FullName));
				}

				object defaultValue;
				// configured properties need to be special handled here
				// (populate with own value to override default values)
				if (Node.IsConfigurableProperty(declaringType, propertyName)
					&& (memberType != typeof(Reference))
					&& (memberType != typeof(ListValue<Reference>)))
				{
					// Where a name occurs only once in the type hierarchy, the configuration key
					// leaves out the declaring type, e.g. "Ns.Cube.Size". Otherwise the declaring
					// type is appended, e.g. "Ns.Cube.Size (Box)".
					if (IsUniquePropertyName(specificType, propertyName))
					{
						defaultValue = GetConfiguredDefaultValue(specificType, null, propertyName, property.DefaultValue);
					}
					else
					{
						defaultValue = GetConfiguredDefaultValue(specificType, declaringType, propertyName, property.DefaultValue);
					}
				}
				else
				{
					defaultValue = property.DefaultValue;
				}

				// Shared defaults live under the NoInstance key. Per-node values are added lazily
				// by GetValue and SetValue.
				CacheManagedProperty(NoInstance, specificType, declaringType, propertyName, defaultValue);
			}
		}

		/// <summary>
		/// Check if registered.
		/// </summary>
		public bool IsRegistered(System.Type specificType, System.Type declaringType, string propertyName)
		{
			return IsRegistered(NodePropertyManager.NoInstance, specificType, declaringType, propertyName);
		}

		/// <summary>
		/// Check if registered.
		/// </summary>
		public bool IsRegistered(IPropertyManagerHost instance, System.Type specificType, System.Type declaringType, string propertyName)
		{
			bool isRegistered;

			lock (m_lock)
			{
				isRegistered = PropertyCache.ContainsKey(instance)
					&& PropertyCache[instance].ContainsKey(specificType)
					&& PropertyCache[instance][specificType].ContainsKey(declaringType)
					&& PropertyCache[instance][specificType][declaringType].ContainsKey(propertyName);
			}
			return isRegistered;
		}

		/// <summary>
		/// Get the value of a property.
		/// </summary>
		/// <param name="instance">The node.</param>
		/// <param name="methodBase">Reflection method base identifying the property.</param>
		/// <returns>The value.</returns>
		public object GetValue(IPropertyManagerHost instance, MethodBase methodBase)
		{
			if (instance == null)
			{
				throw new ArgumentNullException("instance");
			}

			object getValue;

			lock (m_lock)
			{

				System.Type specificType = instance.GetType();
				System.Type declaringType = methodBase.DeclaringType;
				string propertyName = GetPropertyName(methodBase);

				// Looking up the member type throws before the registration check if the property
				// info cannot be found.
				System.Type memberType = Node.GetPropertyInfoByName(declaringType, propertyName, false).Member.PropertyType;

				if (!IsRegistered(specificType, declaringType, propertyName))
				{
					throw new InvalidOperationException(string.Format("Property is not registered: {0}.{1}", declaringType.FullName, propertyName));
				}

				// immutable values are kept in first instance once created, to save memory
				if (!IsRegistered(instance, specificType, declaringType, propertyName))
				{
					// node doesn't have their own value yet, use instance's

					if (ValueType.IsImmutableValue(memberType))
					{
						getValue = PropertyCache[NoInstance][specificType][declaringType][propertyName].Value;
					}
					else
					{
						// The new per-node entry starts from a copy of the default value held
						// under NoInstance.
						object nodeValue = ValueType.GetDefaultValue(memberType);
						ValueType.Assign(nodeValue, PropertyCache[NoInstance][specificType][declaringType][propertyName].Value);
						CacheManagedProperty(instance, specificType, declaringType, propertyName, nodeValue);
						getValue = PropertyCache[instance][specificType][declaringType][propertyName].Value;
					}
				}
				else
				{
					getValue = PropertyCache[instance][specificType][declaringType][propertyName].Value;
				}
			}
			return getValue;
		}


		/// <summary>
		/// Setting the value of a node's property.
		/// </summary>
		/// <param name="instance">The node.</param>
		/// <param name="methodBase">Reflection method base identifying the property.</param>
		/// <param name="value">Value to set.</param>
		public void SetValue(IPropertyManagerHost instance, MethodBase methodBase, object value)
		{
			if (instance == null)
			{
				throw new ArgumentNullException("instance");
			}

			lock (m_lock)
			{
				System.Type specificType = instance.GetType();
				System.Type declaringType = methodBase.DeclaringType;

				string propertyName = GetPropertyName(methodBase);

				System.Type memberType = Node.GetPropertyInfoByName(declaringType, propertyName, false).Member.PropertyType;

				if (IsRegistered(specificType, declaringType, propertyName) == false)
				{
					throw new InvalidOperationException(String.Format("Property is not registered: {0}.{1}", declaringType.FullName, propertyName));
				}

				// The per-node entry is created first, so the assignment below always has a target
				// and the change is not applied to the shared default.
				if (IsRegistered(instance, specificType, declaringType, propertyName) == false)
				{
					// Creates new value
					CacheManagedProperty(instance, specificType, declaringType, propertyName, ValueType.GetDefaultValue(memberType));
				}

				// setting the value of a node's property.
				PropertyCache[instance][specificType][declaringType][propertyName].Value = value;
			}
		}

		/// <summary>
		/// Get the configured default value.
		/// </summary>
		/// <param name="specificType">Specific type or property (runtime instance).</param>
		/// <param name="declaringType">Designed type of property.</param>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="defaultValue">Default value to use, if no configuration exists.</param>
		/// <returns>value.</returns>
		public static object GetConfiguredDefaultValue(System.Type specificType, System.Type declaringType, string propertyName, object defaultValue)
		{
			if (specificType == null)
			{
				throw new ArgumentNullException("specificType");
			}

			string configurationKey;

			if (declaringType != null)
			{
				// Format "Full.Type.Name.Property (DeclaringTypeName)"; the declaring type is
				// given by its short name only.
				configurationKey = String.Format("{0}.{1} ({2})", specificType.FullName, propertyName, declaringType.Name);
			}
			else
			{
				configurationKey = String.Format("{0}.{1}", specificType.FullName, propertyName);
			}

			Configuration.ConfigurationEntity ce = Configuration.ConfigurationManager.Instance.GetEntity(typeof(Configuration.GeneralConfigurationEntity));
			return Configuration.ConfigurationManager.Instance.GetValue(configurationKey, defaultValue, ce);
		}

		#region Members

		
		private NodePropertyManager._PropertyCache PropertyCache
		{
			get { return m_propertyCache; }
		}

		/// <summary>
		/// Caches the value of a property of a node.
		/// </summary>
		/// <param name="instance">Instance of node, or NoInstance for the values shared between
		/// instances.</param>
		/// <param name="specificType">Type of node. The type must be exact.</param>
		/// <param name="declaringType">The class that is actually declaring the property.</param>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="defaultValue">Type-specific default value (empty list, zero etc. value)</param>
		private void CacheManagedProperty(IPropertyManagerHost instance, System.Type specificType, System.Type declaringType, string propertyName, object defaultValue)
		{
			if (PropertyCache.ContainsKey(instance) == false)
			{
				PropertyCache.Add(instance, new SpecificTypeDictionary());
			}

			if (PropertyCache[instance].ContainsKey(specificType) == false)
			{
				PropertyCache[instance].Add(specificType, new DeclaringTypeDictionary());
			}

			if (PropertyCache[instance][specificType].ContainsKey(declaringType) == false)
			{
				PropertyCache[instance][specificType].Add(declaringType, new PropertyDictionary());
			}

			if (PropertyCache[instance][specificType][declaringType].ContainsKey(propertyName) == false)
			{
				PropertyCache[instance][specificType][declaringType].Add(propertyName, new ManagedProperty(instance, defaultValue));
			}
		}

		private static string GetPropertyName(MethodBase methodBase)
		{
			return GetPropertyName(methodBase.Name);
		}

		private static string GetPropertyName(PropertyInfo propertyInfo)
		{
			return GetPropertyName(propertyInfo.Name);
		}

		/// <summary>
		/// Strips an accessor prefix, e.g. "get_Size" gives "Size". A name without a prefix is
		/// returned unchanged.
		/// </summary>
		private static string GetPropertyName(string propertyName)
		{
			System.Text.RegularExpressions.Match match = s_propRegex.Match(propertyName);
			if (match.Success)
			{
				return match.Groups[1].Value;
			}
			return propertyName;
		}

		private static System.Text.RegularExpressions.Regex s_propRegex = new System.Text.RegularExpressions.Regex("(?:set_|get_)(.*)");
		
		public static IPropertyManagerHost NoInstance
		{
			get
			{
				return s_noInstance;
			}
		}

		/// <summary>
		/// The shared dummy host marks the default-value slot and ignores change events.
		/// </summary>
		private static IPropertyManagerHost s_noInstance = new DummyHost();

		/// <summary>
		/// Returns true if the property name defined in the given type hierarchy
		/// exists only once. If it exists multiple times, individual configurability should
		/// be used.
		/// </summary>
		private bool IsUniquePropertyName(System.Type specificType, string propertyName)
		{
			int occurences = 0;
			foreach (NodePropertyInfo property in Node.StandardProperties(specificType, true))
			{
				if (propertyName == property.PropertyName)
				{
					occurences++;
				}

				if (occurences > 1)
				{
					foreach (NodePropertyInfo property2 in Node.StandardProperties(specificType, true))
					{
						System.Diagnostics.Trace.WriteLine(property2.PropertyName);
					}
					return false;
				}
			}
			return true;
		}

		private _PropertyCache m_propertyCache = new _PropertyCache();
		private object m_lock = new object();
		
		#endregion

		#region Helper Classes
		protected class ManagedProperty
		{
			public ManagedProperty(IPropertyManagerHost host, object value)
			{
				m_host = host;
				m_value = value;

				// Change events are subscribed only for per-node mutable values, so the shared
				// defaults raise no node events. A null value throws NullReferenceException here.
				if ((m_host != NodePropertyManager.NoInstance) && ValueType.IsMutableValue(value.GetType()))
				{
					((IPropertyChanged)this.Value).PropertyChanged += m_host.PropertyChangedEventHandler;
				}
			}

			public object Value
			{
				get
				{
					return m_value;
				}
				set
				{
					if (value == null)
					{
						throw new ArgumentNullException("value");
					}

					// Every set stamps the time, even when the value is equal to the old one.
					Timestamp = new Timing.Timestamp();

					// An immutable value replaces the reference and notifies the host directly. A
					// mutable value is copied into the existing object, which keeps the
					// subscription made in the constructor and lets the object raise its own
					// event.
					if (ValueType.IsImmutableValue(value.GetType()))
					{
						// immutable values are set by reference
						m_value = value;
						m_host.PropertyChangedEventHandler(this, new PropertyChangedEventArgs());
					}
					else
					{
						ValueType.Assign(m_value, value);
					}
				}
			}

			public Timing.Timestamp Timestamp
			{
				get { return m_timestamp; }
				set { m_timestamp = value; }
			}

			private object m_value;
			private IPropertyManagerHost m_host;
			Timing.Timestamp m_timestamp = new Timing.Timestamp();
		}

		private class PropertyDictionary : Dictionary<string, ManagedProperty>
		{
		}

		private class DeclaringTypeDictionary : Dictionary<System.Type, PropertyDictionary>
		{
		}

		private class SpecificTypeDictionary : Dictionary<System.Type, DeclaringTypeDictionary>
		{
		}

		/// <summary>
		/// Keyed by instance, then specific type, then declaring type, then property name.
		/// </summary>
		private class _PropertyCache : Dictionary<object, SpecificTypeDictionary>
		{
		}
		#endregion

		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	}
}
