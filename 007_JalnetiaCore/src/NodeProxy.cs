using System;
using System.Collections.Generic;
using System.Reflection;

namespace Jalnetia.Core
{
	/// <summary>
	/// Keeps track of proxys of one node.
	/// </summary>
	internal class NodeProxys
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="n">The node this represents its proxys.</param>
		public NodeProxys(Node n)
		{
			m_node = n;
		}

		/// <summary>
		/// Finds the proxy type given by the NodeAttribute of the node, or NodeProxy
		/// if none is given.
		/// </summary>
		private System.Type FindAssociateNodeProxyType(System.Type nodeType)
		{
			// By default, use a 'proxy' proxy which points to a node proxy object.
			System.Type assocProxyType = typeof(NodeProxy);

			// The proxy type is taken from the stored node's type; the nodeType argument is not
			// read.
			object[] attributes = m_node.GetType().GetCustomAttributes(true);

			foreach (object att in attributes)
			{
				if (att is NodeAttribute)
				{
					NodeAttribute na = att as NodeAttribute;
					
					if (na.NodeProxyType == null)
					{
						break;
					}

					assocProxyType = na.NodeProxyType;
					
					break;
				}
			}
			return assocProxyType;
		}

		private NodeProxy CreateProxy(Scene scene)
		{
			System.Type proxyType = FindAssociateNodeProxyType(m_node.GetType());
			NodeProxy proxy;
			if (proxyType == typeof(NodeProxy))
			{
				proxy = new NodeProxy();
			}
			else
			{
				// A custom proxy type needs a parameterless constructor and must derive from
				// NodeProxy, or the cast throws.
				proxy = (NodeProxy)Activator.CreateInstance(proxyType);
			}
			// Proxies are built empty and then bound, so custom proxy types need no constructor
			// taking a node and a scene.
			proxy.Initiate(m_node, scene);

			return proxy;
		}

		/// <summary>
		/// Returns one proxy per scene; later calls for the same scene get the same object back.
		/// </summary>
		public NodeProxy GetOrCreateProxy(Scene scene)
		{
			NodeProxy proxy;
			if (m_proxys.ContainsKey(scene))
			{
				proxy = m_proxys[scene];
			}
			else
			{
				proxy = CreateProxy(scene);
				m_proxys.Add(scene, proxy);
			}
			return proxy;
		}
		private Node m_node;
		private Dictionary<Scene, NodeProxy> m_proxys = new Dictionary<Scene, NodeProxy>();
	}

	/// <summary>
	/// Manages "reference" object factory. Reference objects work as proxy objects representing
	/// a node from a foreign Scene.
	/// </summary>
	public sealed class NodeProxyManager
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		private NodeProxyManager()
		{
		}

		/// <summary>
		/// Gets the singleton instance. 
		/// </summary>
		public static NodeProxyManager Instance
		{
			get
			{
				NodeProxyManager instance;

				// Creation is locked, so concurrent first calls still produce a single instance.
				lock (s_singletonLock)
				{
					if (s_instance == null)
					{
						// note, we are instantiating the private constructor
						// by accessing it from within this class
						s_instance = new NodeProxyManager();
					}
					instance = s_instance;
				}

				return instance;
			}
		}

		/// <summary>
		/// Indicates if there's already an singleton instance.
		/// </summary>
		public static bool IsInstanced
		{
			get
			{
				// Read without the lock, so it can briefly report false while another thread is
				// creating the instance.
				return !(s_instance == null);
			}
		}

		/// <summary>
		/// Creates or reuses old proxy for specified node.
		/// </summary>
		/// <param name="nodeInAnyScene">Node that needs a proxy, regardless of the scene.</param>
		/// <param name="scene">Scene for proxy, assumed that the parameter is NOT equal to the node's scene.</param>
		public NodeProxy GetOrCreateProxy(Node nodeInAnyScene, Scene scene)
		{
			NodeProxys proxys;
			// The dictionaries are not locked here, so callers must not use them from several
			// threads at once.
			if (m_proxyNodes.ContainsKey(nodeInAnyScene))
			{
				proxys = m_proxyNodes[nodeInAnyScene];
			}
			else
			{
				proxys = new NodeProxys(nodeInAnyScene);
				m_proxyNodes.Add(nodeInAnyScene, proxys);
			}
			return proxys.GetOrCreateProxy(scene);
		}

		/// <summary>
		/// Create a proxy, if there isn't one already (e.g. may give already a proxys that has been created first).
		/// </summary>
		/// <param name="nodeScene">The scene to search for node, given a node path.</param>
		/// <param name="nodePath">Node path of the node in nodeScene.</param>
		/// <param name="proxyScene">Scene where to proxy is create/reside.</param>
		/// <returns>New/existing node proxy.</returns>
		public NodeProxy GetOrCreateProxy(Scene nodeScene, string nodePath, Scene proxyScene)
		{
			// The path is resolved in nodeScene, and the proxy is then looked up or created for
			// proxyScene.
			Node n = nodeScene.FindNodeByPath(nodePath);
			return GetOrCreateProxy(n, proxyScene);
		}

		//
		// Members
		//

		/// <summary>
		/// stores the singleton instance.
		/// </summary>
		private static NodeProxyManager s_instance = null;

		/// <summary>
		/// A singleton lock.
		/// </summary>
		private static readonly Object s_singletonLock = new Object();

		/// <summary>
		/// Node of node, with proxy objects.
		/// </summary>
		private Dictionary<Node, NodeProxys> m_proxyNodes = new Dictionary<Node, NodeProxys>();
	}

	/// <summary>
	/// Proxy representing a node in a foreign scene.
	/// </summary>
	public class NodeProxy : INodeProxy, IReferenceObject
	{
		/// <summary>
		/// Invoke method by name, on node, and send parameters in loosely typed object array.
		/// </summary>
		/// <param name="method">The method.</param>
		/// <param name="args">The arguments.</param>
		/// <returns>Returned value.</returns>
		protected object Invoke(string method, params object[] args)
		{
			// The call is routed through Utils.InvokeMethod, which invokes the named method on the
			// proxied node.
			Utils.InvokeMethodDelegate cdeleg = new Utils.InvokeMethodDelegate(Utils.InvokeMethod);

			// get the return object when this method completes
			object o = cdeleg.Invoke(m_node, method, args);

			return o;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="proxyScene">Scene of the proxy.</param>
		internal NodeProxy(Node node, Scene proxyScene)
		{
			if(node == null)
			{
				throw new ArgumentNullException("node");
			}

			m_node = node;
			m_scene = proxyScene;
		}

		internal NodeProxy()
		{
		}

		internal void Initiate(Node node, Scene proxyScene)
		{
			if(node == null)
			{
				throw new ArgumentNullException("node");
			}

			m_node = node;
			m_scene = proxyScene;
		}

		/// <summary>
		/// Get the node in the original scene (Not where proxy is located).
		/// </summary>
		/// <returns>Node.</returns>
		internal Node GetNode()
		{
			return m_node;
		}

		/// <summary>
		/// Method for retrieving Scene if a design requires a Reference specify the Scene after which it is resolved.
		/// </summary>
		/// <returns>Specified Scene.</returns>
		public Scene GetProxyScene()
		{
			return m_scene;
		}

		/// <summary>
		/// The value of the proxied node's property.
		/// </summary>
		public object GetPropertyValueByName(string name)
		{
			return Invoke("GetPropertyValueByName", name);
		}

		/// <summary>
		/// Sets the proxied node's property.
		/// </summary>
		public void SetPropertyByName(string propName, object value)
		{
			Invoke("SetPropertyByName", propName, value);
		}

		/// <summary>
		/// Scene of the proxy.
		/// </summary>
		Scene INodeProxy.Scene
		{
			get
			{
				return m_scene;
			}
		}

		private Node m_node;
		private Scene m_scene;
	}
}
