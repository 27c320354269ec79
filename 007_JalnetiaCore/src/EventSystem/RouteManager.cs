using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Collections.Generic;
using log4net;

namespace Jalnetia.Core.EventSystem
{
	/// <summary>
	/// ObjectField is an internal used structure to keep track of individual fields.
	/// </summary>
	internal class ObjectField
	{
		private  object m_object;
		private  string m_field;

		/// <summary>
		/// An internal use constructor that indexes an object together with field name.
		/// This structure is used as a key in the routing tables to list default
		/// handlers for events from a specific object+field.
		/// </summary>
		public ObjectField(object o, string f)
		{
			m_object=o;
			m_field=f;
		}

		public override int GetHashCode()
		{
			// The object is hashed by its own GetHashCode, while Equals compares it by reference.
			// Two equal keys still always produce the same hash.
			return m_object.GetHashCode()+m_field.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if(obj == null || this.GetType() != obj.GetType())
				return false;
			
			ObjectField c=(ObjectField)obj;

			// This is a reference comparison, so two distinct but value-equal objects are
			// different keys.
			if (m_object != c.m_object)
				return false;

			if (!m_field.Equals(c.m_field))
				return false;

			return true;
		}

	}



    /// <summary>
    /// RouteManager is the jalnetia event router.
    /// </summary>
    /// <remarks>
    /// The RouteManager keeps track of event-to-method and event-to-event routers
    /// between objects.
    /// </remarks>
	public class RouteManager
	{
        /// <summary>
        /// ILog for this class.
        /// </summary>
        private ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private Dictionary<ObjectField,List<RouteInfo>> m_routes =
			new Dictionary<ObjectField,List<RouteInfo>>();

		public RouteManager()
		{
		}

		public void AddRoute(object source, string sourceField, object target, string targetField)
		{
			if(source == null)
				throw new ArgumentNullException("source");

			if(target == null)
				throw new ArgumentNullException("target");

			Route newRoute=new Route(source,sourceField,target,targetField);
			AddRoute(newRoute);
		}

		public void AddRoute(Route route)
		{
			if(route==null)
				throw new ArgumentNullException("route");

			// One lock guards both the reflection-based hookup and the routing table, so
			// concurrent adds cannot lose list entries.
			lock(this)
			{
				Type st=route.SourceObject.GetType();

				// GetEvent returns null for an unknown event name, and the next use of ei then
				// throws a NullReferenceException.
				EventInfo ei=st.GetEvent(route.SourceField);
				RouteInfo ri=new RouteInfo(this,route);
				Type eventHandlerType=ei.EventHandlerType;

				MethodInfo mi=eventHandlerType.GetMethod("Invoke");
				ParameterInfo[] pis=mi.GetParameters();

				// The dynamic method takes the RouteInfo as its first argument and then every
				// parameter of the delegate's Invoke. Example: EventHandler gives (RouteInfo,
				// object, EventArgs).
				Type[] types=new Type[1+pis.Length];
				types[0]=typeof(RouteInfo);

				for(int i=0;i<pis.Length;i++)
					types[i+1]=pis[i].ParameterType;

				DynamicMethod dm=new DynamicMethod("",typeof(void),
					types,typeof(RouteInfo));
			
				ILGenerator il=dm.GetILGenerator();

				// Only the first three arguments are loaded. This matches
				// GeneralEventHandler(sender, e) on a RouteInfo instance, and it assumes a
				// two-parameter delegate signature.
				il.Emit(OpCodes.Ldarg_0);
				il.Emit(OpCodes.Ldarg_1);
				il.Emit(OpCodes.Ldarg_2);
				il.Emit(OpCodes.Call,typeof(RouteManager.RouteInfo).
					GetMethod("GeneralEventHandler"));
				il.Emit(OpCodes.Ret);

				// Binding to ri closes over arg 0, so the resulting delegate has exactly the
				// event's handler signature.
				Delegate del=dm.CreateDelegate(eventHandlerType,ri);

				ei.AddEventHandler(route.SourceObject,del);
				ri.Handler=del;

				// Add to the local routing table used for quick removal
				ObjectField of=new ObjectField(route.SourceObject,route.SourceField);

				if(!m_routes.ContainsKey(of))
				{
					m_routes.Add(of, new List<RouteInfo>());
				}

				List<RouteInfo> l=m_routes[of];
				l.Add(ri);
			}

		}

		public void RemoveRoute(object source, string sourceField, object target, string targetField)
		{
			if(source == null)
				throw new ArgumentNullException("source");

			if(target == null)
				throw new ArgumentNullException("target");
			
			Route newRoute=new Route(source,sourceField,target,targetField);

			RemoveRoute(newRoute);
		}

		public void RemoveRoute(Route route)
		{
			if(route==null)
				throw new ArgumentNullException("route");

			lock(this)
			{
				ObjectField of=new ObjectField(route.SourceObject,route.SourceField);

                List<RouteInfo> l;
				
				// A missing key or a null list means the route is not registered, so the method
				// returns silently.
				if(!m_routes.TryGetValue(of, out l) || l==null)
					return; // nope!

				for(int i=0;i<l.Count;i++)
				{
					// The first entry for an equal route is removed, and the handler that
					// AddRoute attached for it is detached from the source event.
					if(l[i].Route.Equals(route))
					{
						route.SourceObject.GetType().GetEvent(route.SourceField).RemoveEventHandler(route.SourceObject,l[i].Handler);
						l.RemoveAt(i);
						return;
					}
				}
			}
		}

		private class RouteInfo
		{
			private RouteManager m_rm;
			private Route m_route;

			public RouteInfo(RouteManager rm, Route r)
			{
				m_rm=rm;
				m_route=r;
			}

			public Route Route
			{
				get
				{
					return m_route;
				}
			}

			/// <summary>
			/// The handler attached to the source event, kept so RemoveRoute can detach it.
			/// </summary>
			public Delegate Handler;

			public void GeneralEventHandler(object sender, EventArgs e)
			{
				// If the target is not a Node, node is null and the GetType call throws.
				Node node = m_route.TargetObject as Node;
				// TargetField names a public method that takes no argument or the event's
				// arguments, or a node property that takes the value a RouteEvent carries, if it carries one.
				MethodInfo mi=node.GetType().GetMethod(m_route.TargetField,new Type[0]);

				if(mi!=null)
				{
					mi.Invoke(node,null);
					return;
				}

				mi=node.GetType().GetMethod(m_route.TargetField,new Type[]{e.GetType()});

				if(mi!=null)
				{
					mi.Invoke(node,new object[]{e});
					return;
				}

				if(e is RouteEvent && ((RouteEvent)e).Value!=null && node.GetPropertyInfoByName(m_route.TargetField,true)!=null)
				{
					node.SetPropertyByName(m_route.TargetField,((RouteEvent)e).Value);
					return;
				}

                m_rm.logger.Error("Unable to deliver event. No such method or property");
			}

		}

	}
}
