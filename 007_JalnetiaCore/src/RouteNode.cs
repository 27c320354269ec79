using System;

using Jalnetia.Core.EventSystem;
using Jalnetia.Timing;

namespace Jalnetia.Core
{
    /// <summary>
    /// The RouteNode is used in conjunction with <see cref="Jalnetia.Core.EventSystem.RouteManager"/> to send
    /// events along sourceNode.sourceEvent, targetNode.target channels.
    /// </summary>
    [Node(DefaultReferenceTypes="scene")]
    public class RouteNode : Node
    {
        /// <summary>
        /// The route currently held by the route manager for this node's scene, or null.
        /// </summary>
        private EventSystem.Route m_registeredRoute;

        /// <summary>
        /// Creates an instance of RouteNode.
        /// </summary>
        public RouteNode()
        {                        
            InitProperties();
        }

        /// <summary>
        /// Creates an instance of RouteNode with a given name.
        /// </summary>
        /// <param name="name">The name given to this node.</param>
        public RouteNode(string name) : base(name)
        {
            InitProperties();

        }

        private void InitProperties()
        {
            m_sourceNode = new ReferenceProperty(this, "SourceNode");
            m_targetNode = new ReferenceProperty(this, "TargetNode");
        }

        private ReferenceProperty m_sourceNode;
        private string m_sourceEvent = "";
              
        private ReferenceProperty m_targetNode;
        private string m_target = "";

        /// <summary>
        /// Reference to a property of Object subtype on which an event will be called.
        /// </summary>
        [Property]
        public ReferenceProperty SourceNode
        {
            get
            {
                return m_sourceNode;
            }
        }

        /// <summary>
        /// Name of event on sourceNode. If you are routing a custom event, this method must public on sourceNode 
        /// and must have the following signature:
        /// public void MyEvent(EventArgs e);
        /// </summary>
        [Property]
        public string SourceEvent
        {
            get
            {
                return m_sourceEvent;
            }
            set
            {
                m_sourceEvent = value;
                OnPropertyChanged("SourceEvent");
            }
        }

        /// <summary>
        /// Reference property to a property of Object subtype that will be operated on.
        /// </summary>
        [Property]
        public ReferenceProperty TargetNode
        {
            get
            {
                return m_targetNode;
            }
        }

        /// <summary>
        /// Name of property to be operated on. If you are routing a custom value, the method must accept an argument that is the same type as the sourceEvent event.
        /// The property may also be set directly, as long as the event you are routing can be attached to a EventHandler&lt;RouteEvent&gt;.
        /// </summary>
        [Property]
        public string Target
        {
            get
            {
                return m_target;
            }
            set
            {
                m_target = value;
                OnPropertyChanged("Target");
            }
        }

        /// <summary>
        /// Base is not called; while running, any property change re-registers the route from the
        /// current values.
        /// </summary>
        protected override void OnPropertyChanged(NodePropertyChangedEventArgs e)
        {
            if (CurrentRunState == Jalnetia.RunStateSystem.RunState.Started)
            {
                RegisterRoute();
            }
        }
        
        
        private void UnregisterRoute()
        {
            if (m_registeredRoute != null)
            {                
                RouteManager manager = RoutingService.Instance.GetRouteManager(Scene);
                manager.RemoveRoute(m_registeredRoute);
                m_registeredRoute = null;
            }
        }

        /// <summary>
        /// Always removes the old route first; an empty reference or an empty event or target name
        /// leaves no route registered.
        /// </summary>
        private void RegisterRoute()
        {
            UnregisterRoute();

            if (m_sourceNode.Value.IsNull() || m_targetNode.Value.IsNull()) return;
            
            if (m_sourceEvent.Length == 0 || m_target.Length == 0)
                return;

            RouteManager manager = RoutingService.Instance.GetRouteManager(Scene);
            
            m_registeredRoute = new EventSystem.Route(m_sourceNode.Value.Target, m_sourceEvent, m_targetNode.Value.Target, m_target);
            manager.AddRoute(m_registeredRoute);
        }

        /// <summary>
        /// The base result is ignored and the route is registered regardless.
        /// </summary>
        protected override bool OnStart()
        {
            base.OnStart();
            RegisterRoute();
            return true;
        }

        /// <summary>
        /// Route is removed before the base stop or pause, so it never outlives the running state.
        /// </summary>
        protected override bool OnStop()
        {
            UnregisterRoute();
            return base.OnStop();
        }

        protected override bool OnPause()
        {
            UnregisterRoute();
            return base.OnPause();
        }
    }
}
