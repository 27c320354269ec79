/*
 * Defines the abstract base for scene-graph nodes: each node exposes its data as reflected
 * properties, tracks the references it holds to other nodes and the references other nodes hold to
 * it, and carries a run state. Property metadata comes from a cached per-type
 * NodePropertiesDatabase, so lookups by name or id, value reads and writes, defaults, range checks
 * and the ToString and Trace dumps all go through reflection over that table. Adding or removing a
 * reference goes through AddParent and RemoveParent. These record the link in the target's parents
 * database, wire run-state dependencies for scene references and fire the Added and Removed hooks
 * on both nodes. The parent and child enumerations then filter those links by reference kind, and
 * the Notify*Parents methods send messages back up them. Run-state calls are delegated to a
 * MyRunStateImpl created during construction.
 */
#undef ENABLE_VERBOSE_NODECHANGE_MESSAGES
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;
using Jalnetia.Configuration;
using Jalnetia.Core.EventSystem;
using Jalnetia.RunStateSystem;
using Jalnetia.Timing;

namespace Jalnetia.Core {
/// <summary>
/// A base class for nodes in a visual scene graph.
/// </summary>
public abstract partial class Node : INode, IEventProducer, IRunState, IDisposable, IValidate, IPropertyManagerHost, IReferenceObject
{
    /// <summary>
    /// Set once Dispose has run, so a second Dispose call or a later finalizer run does nothing
    /// more.
    /// </summary>
    private bool disposed;
    /// <summary>
    /// Holds all property-changed subscriptions; AnyPropertyChangedEvent, the per-field handlers,
    /// OutEvents and OnPropertyChanged all forward to it.
    /// </summary>
    private EventProducer m_eventProducer;
    /// <summary>
    /// Backing list for the Properties property, created with the matching name "Properties";
    /// Validate expects every entry to be a property-kind reference.
    /// </summary>
    private ReferenceListProperty m_properties;
    /// <summary>
    /// Written only by SetScene; non-null means the node belongs to a scene graph, and while set
    /// the Id setter reports id changes to it.
    /// </summary>
    private Scene m_scenegraph;
    private string m_componentVendor;
    private string m_name;
    /// <summary>
    /// Starts as Handle.Null and changes only through SetHandle.
    /// </summary>
    private Handle m_componentID;
    /// <summary>
    /// Starts as the shared static manager, so every node registers with that one instance unless a
    /// subclass assigns PropertyManager.
    /// </summary>
    private NodePropertyManager m_propertyManager = s_propertyManager;
    /// <summary>
    /// Empty rather than null until an Id is assigned.
    /// </summary>
    private string m_id = "";

    [XmlAttribute]
    public string Vendor
    {
        set { m_componentVendor = value; }
        get { return m_componentVendor; }
    }

    #region Constructors & Destructors

    protected Node()
    {
        Initialize(null);
    }

    /// <param name="name">Node name.</param>
    protected Node(string name)
    {
        Initialize(name);
    }

    /// <summary>
    /// Shared by both constructors. The run-state implementation and the event producer are created
    /// first, and the node registers with its property manager before its name and Properties list
    /// are set up.
    /// </summary>
    private void Initialize(string name)
    {
        runStateImpl = new MyRunStateImpl(this);
        m_componentID = Handle.Null;
        m_eventProducer = new EventProducer(this);
        // Registration happens inside the base constructor, using whichever manager
        // m_propertyManager holds at that moment; Dispose(true) later unregisters from the manager
        // PropertyManager holds then.
        PropertyManager.Register(this);

        // Naming rules: a RootNode gets a null name even if one was passed, and any other node
        // keeps a non-empty passed name. Otherwise the name comes from the configured default for
        // this type, with GenerateNodeName's result passed as the last argument (a type called
        // GroupNode gives "Group").
        if (name != null && name.Length > 0 && (!(this is RootNode)))
        {
            m_name = name;
        }
        else if (this is RootNode)
        {
            m_name = null;
        }
        else
        {
            m_name = (string) NodePropertyManager.GetConfiguredDefaultValue(GetType(), null, "Name", GenerateNodeName());
        }

        m_properties = new ReferenceListProperty(this, "Properties");
        // Replaces the field initializer's Started with the configured default for this node type,
        // passing Started as the last argument. The field is written directly, so no run-state
        // transition runs here.
        desiredRunState = (RunState) NodePropertyManager.GetConfiguredDefaultValue(GetType(), null, "DesiredRunState", RunState.Started);
    }

    /// <summary>
    /// IDisposable destructor.
    /// </summary>
    public void Dispose()
    {
        // Runs the managed cleanup and then suppresses finalization, because the finalizer would
        // only set the disposed flag again.
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// IDisposable destructor.
    /// </summary>
    /// <param name="disposing">Is destructor called from IDisposable implementation.</param>
    protected virtual void Dispose(bool disposing)
    {
        // This guard makes Dispose idempotent.
        if (!this.disposed)
        {
            // Stopping and unregistering touch other objects, so they happen only on an explicit
            // Dispose and never from the finalizer.
            if (disposing)
            {
                // The node is stopped first, and only then removed from the property manager's
                // registrations.
                Stop();
                // Remove refence from PropertyManager, thus release memory.
                PropertyManager.Unregister(this);
            }

            disposed = true;
        }
    }

    /// <summary>
    /// Finalizer path passes false, so it only marks the node disposed.
    /// </summary>
    ~Node()
    {
        Dispose(false);
    }

    #endregion


    #region Properties (non-standard ones)

    #region Name

    /// <summary>
    /// Node name.
    /// </summary>
    [XmlAttribute]
    [PropertyAttribute(false, true)]
    public string Name
    {
        get
        {
            return m_name;
        }
        set
        {
            // Plain assignment: unlike Id, renaming neither notifies the scene nor raises a
            // property-changed event.
            m_name = value;
        }
    }
    #endregion Name

    #region Runtime ID

    /// <summary>
    /// Component ID.
    /// </summary>
    [CLSCompliant(false)]
    public Handle Handle
    {
        get { return this.m_componentID; }
    }

    /// <summary>
    /// Set component ID. This method only valid when the node is managed by runtime service.
    /// </summary>
    /// <param name="newID">New ID to be set.</param>
    internal void SetHandle(Handle newID)
    {
        // No checks are made; any handle, including Handle.Null, replaces the current one.
        this.m_componentID = newID;
    }

    #endregion

    #region Id
    /// <summary>
    /// Node Id.
    /// </summary>
    [PropertyAttribute]
    public string Id
    {
        set
        {

            // The scene is told before m_id changes, so during NodeIdChange this node's Id still
            // returns the old value, and value carries the new one.
            if (m_scenegraph != null)
            {
                m_scenegraph.NodeIdChange(this, value);
            }

            m_id = value;
        }
        get { return m_id; }
    }
    #endregion

    #region Scene

    /// <summary>
    /// Scene containing this node.
    /// <para>
    /// A non-null Scene indicates this node is a part of a scene graph.
    /// </para>
    /// </summary>
    [XmlIgnore]
    public Scene Scene
    {
        get { return m_scenegraph; }
    }

    /// <summary>
    /// OnScene runs before the field is stored, so an override can compare Scene (the old value)
    /// with newScene. Passing null clears membership.
    /// </summary>
    internal void SetScene(Scene scene)
    {
        OnScene(scene);
        m_scenegraph = scene;
    }

    /// <summary>
    /// Template method for notification of scene membership changes for
    /// a node.  It is called before the new scene is stored.
    /// </summary>
    /// <param name="newScene"></param>
    protected virtual void OnScene(Scene newScene) { }
    #endregion

    #endregion

    #region Auxiliary Methods

    #region Scene membership

    /// <summary>
    /// Brings n into this node's scene. It does nothing when n is null, when this node has no
    /// scene, or when n is already in the same scene. If n belongs to a different scene it throws
    /// InvalidOperationException, so a node cannot be moved between scenes this way.
    /// </summary>
    protected void AttachToScene(Node n)
    {
        if (n == null)
        {
            return;
        }

        if (this.Scene == null)
        {
            return;
        }

        if (n.Scene == this.Scene)
        {
            return;
        }

        if (n.Scene != null)
        {
            throw new InvalidOperationException();
        }

        this.Scene.AttachNode(n);
    }


    #endregion

    #region Parents

    /// <summary>
    /// Records that parent holds reference r through the property with propertyId, and updates r's
    /// target. A null r, or one whose IsNull() is true, changes nothing. The link and scene checks
    /// are independent, so a reference of both kinds runs both blocks, the link block first.
    /// </summary>
    internal static void AddParent(Node parent, int propertyId, Reference r)
    {
        if (r == null)
        {
            return;
        }

        // Link side: the link is stored in the target's parents database before either hook fires,
        // so both hooks already see it in LinkParents. The target's hook runs before the parent's.
        if ((!r.IsNull()) && r.IsLink())
        {
            ((Node) r.Target).m_parentsDatabase.AddParent(parent, propertyId, r);
            ((Node) r.Target).OnLinkParentAdded(parent,parent.GetPropertyInfoById(propertyId,true).PropertyName, r);
            // The parent's hook receives only the property name and the reference, since it is the
            // node that holds them.
            parent.OnLinkChildAdded(parent.GetPropertyInfoById(propertyId, true).PropertyName, r);
        }

        // Scene side: the parent becomes a run-state dependency of the target, and the target
        // re-evaluates its current run state with a fresh Visited set before the hooks run.
        if ((!r.IsNull()) && r.IsScene())
        {
            ((IRunState)r.Target).RunStateDependencies += (IRunState)parent;
            ((IRunState)r.Target).RevaluateCurrentRunState(new Visited());
            ((Node)r.Target).OnSceneParentAdded(parent, parent.GetPropertyInfoById(propertyId, true).PropertyName, r);           
            parent.OnSceneChildAdded(parent.GetPropertyInfoById(propertyId, true).PropertyName, r);
        }
    }

    /// <summary>
    /// Mirror of AddParent with the same null handling and order. The link leaves the target's
    /// database, the parent stops being a run-state dependency, and the target re-evaluates before
    /// the Removed hooks run.
    /// </summary>
    internal static void RemoveParent(Node parent, int propertyId, Reference r)
    {
        if (r == null)
        {
            return;
        }

        if ((!r.IsNull()) && r.IsLink())
        {
            ((Node) r.Target).m_parentsDatabase.RemoveParent(parent, propertyId, r);
            ((Node) r.Target).OnLinkParentRemoved(parent,parent.GetPropertyInfoById(propertyId,true).PropertyName, r);
            parent.OnLinkChildRemoved(parent.GetPropertyInfoById(propertyId, true).PropertyName, r);
        }

        if ((!r.IsNull()) && r.IsScene())
        {
            ((IRunState)r.Target).RunStateDependencies -= (IRunState)parent;
            ((IRunState)r.Target).RevaluateCurrentRunState(new Visited());
            ((Node) r.Target).OnSceneParentRemoved(parent,parent.GetPropertyInfoById(propertyId,true).PropertyName, r);           
            parent.OnSceneChildRemoved(parent.GetPropertyInfoById(propertyId, true).PropertyName, r);
        }
    }

    #region OnParent and OnChild Events
    /// <summary>
    /// Empty hooks called from AddParent and RemoveParent. The Parent variants run on the
    /// referenced node and the Child variants on the node holding the reference, each given the
    /// holding property's name.
    /// </summary>
    protected virtual void OnLinkParentAdded(Node parentAdded,string propertyName, Reference r) { }
    protected virtual void OnLinkParentRemoved(Node parentRemoved,string propertyName, Reference r) { }

    protected virtual void OnLinkChildAdded(string propertyName,Reference r) { }
    protected virtual void OnLinkChildRemoved(string propertyName,Reference r) { }

    protected virtual void OnSceneParentAdded(Node parentAdded,string propertyName, Reference r) { }
    protected virtual void OnSceneParentRemoved(Node parentRemoved,string propertyName, Reference r) { }

    protected virtual void OnSceneChildAdded(string propertyName,Reference r) { }
    protected virtual void OnSceneChildRemoved(string propertyName,Reference r) { }
    #endregion
    #endregion

    #region Event handling

    /// <summary>
    /// Catch-all receiver; each of the four kind-specific handlers below forwards here unless it is
    /// overridden.
    /// </summary>
    protected virtual void OnNotify(string property, Reference r, object message) { }

    protected virtual void OnLinkNotify(string property, Reference r, object message)
    {
        OnNotify(property, r, message);
    }

    protected virtual void OnSceneNotify(string property, Reference r, object message)
    {
        OnNotify(property, r, message);
    }

    protected virtual void OnVisualNotify(string property, Reference r, object message)
    {
        OnNotify(property, r, message);
    }

    protected virtual void OnPropertyNotify(string property, Reference r, object message)
    {
        OnNotify(property, r, message);
    }
    #region Pass notification method

    /// <summary>
    /// Sends message to every holder of a link-kind reference to this node: for each such incoming
    /// link, the holder's OnLinkNotify gets the holding property's name and the reference. The
    /// three methods below do the same for scene, visual and property references, so a reference of
    /// several kinds is notified once by each matching method.
    /// </summary>
    protected void NotifyLinkParents(object message)
    {    
        foreach (Link l in m_parentsDatabase.AllReferences)
        {
            if (l.Target.IsLink())
            {
                // The handler runs on the holding node, not on this one, and the property name is
                // resolved from the link's stored property id through the holder's type hierarchy.
                l.SourceNode.OnLinkNotify(l.SourceNode.GetPropertyInfoById(l.SourcePropertyId,true).PropertyName,l.Target,message);
            }
            
        }
    }

    protected void NotifySceneParents(object message)
    {
        foreach (Link l in m_parentsDatabase.AllReferences)
        {
            if (l.Target.IsScene())
            {
                l.SourceNode.OnSceneNotify(l.SourceNode.GetPropertyInfoById(l.SourcePropertyId, true).PropertyName, l.Target, message);
            }
            
        }
    }

    protected void NotifyVisualParents(object message)
    {
        foreach(Link l in m_parentsDatabase.AllReferences)
        {            
            if (l.Target.IsVisual())
            {
                l.SourceNode.OnVisualNotify(l.SourceNode.GetPropertyInfoById(l.SourcePropertyId, true).PropertyName, l.Target, message);
            }
            
        }
    }

    protected void NotifyPropertyParents(object message)
    {
        foreach (Link l in m_parentsDatabase.AllReferences)
        {
            if (l.Target.IsProperty())
            {
                l.SourceNode.OnPropertyNotify(l.SourceNode.GetPropertyInfoById(l.SourcePropertyId, true).PropertyName, l.Target, message);
            }
            
        }
    }
    #endregion
    #endregion

    #region Structural Utility Methods

    /// <summary>
    /// Runs RemoveParent's bookkeeping for the reference currently stored in the given property,
    /// without changing the property itself. The value must be a plain Reference for the cast to
    /// succeed. With inherit false, only properties declared on the node's own runtime type are
    /// found.
    /// </summary>
    protected void RemoveReference(int propertyId)
    {
        PropertyInfo p = GetPropertyInfoById(propertyId, false).Member;
        Reference r = (Reference) (p.GetValue(this, null));
        RemoveParent(this, propertyId, r);
    }

    /// <summary>
    /// Same as the id overload, with the property found by name among the runtime type's own
    /// declared properties.
    /// </summary>
    protected void RemoveReference(string propertyName)
    {
        NodePropertyInfo npi = GetPropertyInfoByName(propertyName, false);
        PropertyInfo p = npi.Member;
        Reference r = (Reference) (p.GetValue(this, null));
        RemoveParent(this, npi.Id, r);
    }

    /// <summary>
    /// Counterpart of RemoveReference(string): reads the property's current Reference and runs
    /// AddParent's bookkeeping for it, again looking only at properties declared on the runtime
    /// type itself.
    /// </summary>
    protected void AddReference(string propertyName)
    {
        NodePropertyInfo npi = GetPropertyInfoByName(propertyName, false);
        PropertyInfo p = npi.Member;
        Reference r = (Reference) (p.GetValue(this, null));
        AddParent(this, npi.Id, r);
    }
    #endregion

    /// <summary>
    /// Returns at the first scene parent instead of walking them all.
    /// </summary>
    public bool HasSceneParent()
    {
        foreach (Node n in this.SceneParents)
        {
            return true;
        }

        return false;
    }

    public bool HasAnyIncomingLinkReference()
    {
        foreach(Link link in m_parentsDatabase.AllReferences)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Counts scene parents only; link, visual and property parents are not included. A node
    /// holding this one through two distinct scene references is counted once per reference.
    /// </summary>
    public int GetParentCount()
    {
        int numberParents = 0;
        foreach (Node n in SceneParents)
        {
            numberParents++;
        }

        return numberParents;
    }

    /// <summary>
    /// Returns true as soon as a second scene parent is seen, for example a node referenced by two
    /// groups, without walking the rest.
    /// </summary>
    public bool IsInstanced()
    {
        int nParents = 0;
        foreach (Node n in SceneParents)
        {
            nParents++;
            if (nParents > 1)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Lazy: each enumeration re-reads the parents database and yields the holder of every incoming
    /// link-kind reference, so the same holder can appear once per such reference. The Scene,
    /// Visual and Property variants below filter the same way by their kinds.
    /// </summary>
    public IEnumerable<Node> LinkParents
    {
        get
        {
            foreach (Link reference in m_parentsDatabase.AllReferences)
            {
                if (reference.Target.IsLink())
                {
                    yield return reference.SourceNode;
                }
            }
        }
    }
    public IEnumerable<Node> SceneParents
    {
        get
        {
            foreach (Link reference in m_parentsDatabase.AllReferences)
            {
                    if (reference.Target.IsScene())
                    {
                        yield return reference.SourceNode;
                    }
            }
        }
    }

    public IEnumerable<Node> VisualParents
    {
        get
        {
            foreach (Link reference in m_parentsDatabase.AllReferences)
            {
                    if (reference.Target.IsVisual())
                    {
                        yield return reference.SourceNode;
                    }
            }
        }
    }


    public IEnumerable<Node> PropertyParents
    {
        get
        {
            foreach (Link reference in m_parentsDatabase.AllReferences)
            {
                    if (reference.Target.IsProperty())
                    {
                        yield return reference.SourceNode;

                    }
            }
        }
    }

    /// <summary>
    /// Walks this node's own outgoing references through AllReferences and yields the targets of
    /// scene-kind ones; the Visual and ExtendedProperty variants filter by their kinds.
    /// </summary>
    public IEnumerable<Node> SceneChildren
    {
        get
        {
            foreach (Reference nodeRef in AllReferences)
            {
                    if (nodeRef.IsScene())
                    {
                        yield return (Node) nodeRef.Target;
                    }
            }
        }
    }
    public IEnumerable<Node> VisualChildren
    {
        get
        {
            foreach (Reference nodeRef in AllReferences)
            {
                    if (nodeRef.IsVisual())
                    {
                        yield return (Node)nodeRef.Target;
                    }
            }
        }
    }

    public IEnumerable<Node> ExtendedPropertyChildren
    {
        get
        {
            foreach (Reference nodeRef in AllReferences)
            {
                    if (nodeRef.IsProperty())
                    {
                        yield return (Node) nodeRef.Target;
                    }
            }
        }
    }

    /// <summary>
    /// Also matches subclasses and interface implementers, because IsAssignableFrom is tested
    /// against the target's runtime type.
    /// </summary>
    public IEnumerable<Node> ExtendedPropertiesByType(Type type)
    {
        foreach (Reference nodeRef in AllReferences)
        {
                if (nodeRef.IsProperty() &&
                    type.IsAssignableFrom(nodeRef.Target.GetType()))
                {
                    yield return (Node) nodeRef.Target;
                }
        }
    }

    /// <summary>
    /// Returns the first match in AllReferences order. When nothing matches, node stays null and
    /// the result is false.
    /// </summary>
    public bool TryGetExtendedPropertyByType(Type type, out Node node)
    {
        node = null;
        foreach (Node n in ExtendedPropertiesByType(type))
        {
            node = n;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Yields every incoming link regardless of kind, unlike the filtered parent enumerations.
    /// </summary>
    public IEnumerable<Link> IncomingLinks {
      get {
        foreach (Link l in m_parentsDatabase.AllReferences) {
          yield return l;
        }
      }
    }

    #region INode Members

    /// <summary>
    /// Subscriptions are stored in the event producer, and OnPropertyChanged dispatches them.
    /// </summary>
    public event EventHandler<NodePropertyChangedEventArgs> AnyPropertyChangedEvent
    {
        add { m_eventProducer.AnyPropertyChangedEvent += value; }
        remove { m_eventProducer.AnyPropertyChangedEvent -= value; }
    }

    public void AddPropertyChangedHandler(string fieldName, EventHandler<NodePropertyChangedEventArgs> pch)
    {
        m_eventProducer.AddPropertyChangedHandler(fieldName,pch);
    }

    public void RemovePropertyChangedHandler(string fieldName, EventHandler<NodePropertyChangedEventArgs> pch)
    {
        m_eventProducer.RemovePropertyChangedHandler(fieldName,pch);
    }
    public virtual IEnumerator<OutEventSpecification> OutEvents
    {
        get { return m_eventProducer.OutEvents; }
    }

    #endregion

    #region INode-defined Methods

    /// <summary>
    /// MemberFilter that accepts only properties whose declared type is exactly Reference,
    /// ReferenceProperty or ReferenceListProperty; the check is equality, so subclasses of those
    /// types do not match.
    /// </summary>
    private static bool ReferencePropertyCriteria(MemberInfo objMemberInfo, Object objSearch)
    {
        PropertyInfo pi = objMemberInfo as PropertyInfo;
        if (pi == null)
        {
            return false;
        }

        if (pi.PropertyType == typeof(Reference))
        {
            return true;
        }

        if (pi.PropertyType == typeof(ReferenceProperty))
        {
            return true;
        }

        if (pi.PropertyType == typeof(ReferenceListProperty))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// MemberFilter that decides which properties enter a NodePropertiesDatabase. It accepts the
    /// three reference types, any type implementing IProperty, and any other property that carries
    /// PropertyAttribute.
    /// </summary>
    private static bool NodePropertyCriteria(MemberInfo objMemberInfo, Object objSearch)
    {
        PropertyInfo pi = objMemberInfo as PropertyInfo;
        if (pi == null)
        {
            return false;
        }

        if (pi.PropertyType == typeof(Reference))
        {
            return true;
        }

        if (pi.PropertyType == typeof(ReferenceProperty))
        {
            return true;
        }

        if (pi.PropertyType == typeof(ReferenceListProperty))
        {
            return true;
        }

        if (typeof(IProperty).IsAssignableFrom(pi.PropertyType))
        {
            return true;
        }

        object[] attrs = pi.GetCustomAttributes(true);
        foreach (object attr in attrs)
        {
            if (attr is PropertyAttribute)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Shared default assigned to each node's m_propertyManager.
    /// </summary>
    static NodePropertyManager s_propertyManager = new NodePropertyManager();

    protected NodePropertyManager PropertyManager
    {
        get { return m_propertyManager; }
        set { m_propertyManager = value; }
    }

    /// <summary>
    /// Both overloads return the cached per-type table, building it and its base types' tables on
    /// first use.
    /// </summary>
    internal static NodePropertiesDatabase GetNodeProperties(Type nodeType)
    {
        return NodePropertiesDatabase.GetOrCreateTypeProperties(nodeType);
    }

    internal NodePropertiesDatabase GetNodeProperties()
    {
        return NodePropertiesDatabase.GetOrCreateTypeProperties(GetType());
    }

    /// <summary>
    /// With inherit true the lookup continues up the base types; with false only properties
    /// declared on the runtime type itself are found. A miss returns null.
    /// </summary>
    public NodePropertyInfo GetPropertyInfoById(int id, bool inherit)
    {
        return GetNodeProperties().GetPropertyInfoById(id, inherit);
    }

    public NodePropertyInfo GetPropertyInfoByName(string name, bool inherit)
    {
        return GetNodeProperties().GetPropertyInfoByName(name, inherit);
    }

    public IEnumerable<NodePropertyInfo> StandardProperties(bool inherit)
    {
        return GetNodeProperties().Properties(inherit);
    }

    public IEnumerable<string> StandardPropertyNames(bool inherit)
    {
        return GetNodeProperties().PropertyNames(inherit);
    }

    public static IEnumerable<string> StandardPropertyNames(Type type, bool inherit)
    {
        return GetNodeProperties(type).PropertyNames(inherit);
    }

    public static IEnumerable<NodePropertyInfo> StandardProperties(Type nodeType, bool inherit)
    {
        return GetNodeProperties(nodeType).Properties(inherit);
    }

    public static NodePropertyInfo GetPropertyInfoById(Type nodeType, int id, bool inherit)
    {
        return GetNodeProperties(nodeType).GetPropertyInfoById(id, inherit);
    }

    public static NodePropertyInfo GetPropertyInfoByName(Type nodeType, string name, bool inherit) 
    {
        return GetNodeProperties(nodeType).GetPropertyInfoByName(name, inherit);
    }

    /// <summary>
    /// Searches the whole hierarchy and returns the property object itself, not its value.
    /// PropertyNotFoundNodeException is thrown both for an unknown name and for a property whose
    /// value is not an IProperty.
    /// </summary>
    public IProperty GetPropertyByName(string name)
    {
        NodePropertyInfo npi = GetPropertyInfoByName(this.GetType(), name, true);
        if (npi == null)
        {
            throw new PropertyNotFoundNodeException(
                String.Format("No such property named {0}", name));
        }
        PropertyInfo pi = npi.Member;
        object o = pi.GetValue(this, null);
        IProperty p = o as IProperty;
        if (p == null)
        {
            throw new PropertyNotFoundNodeException(
                String.Format("Property named {0} is not IProperty.", name));
        }
        return p;
    }

    /// <summary>
    /// Unwraps property containers. A single-value property gives its Value. A list property gives
    /// a new object of the property's runtime type, built by passing the property to that type's
    /// constructor, so the caller gets a separate instance. Any other IProperty throws, and plain
    /// CLR properties return their value as it is.
    /// </summary>
    public object GetPropertyValueByName(string name)
    {
        NodePropertyInfo npi = GetPropertyInfoByName(this.GetType(), name, true);
        if (npi == null)
        {
            throw new PropertyNotFoundNodeException(
                String.Format("No such property named {0}", name));
        }
        PropertyInfo pi = npi.Member;
        object o = pi.GetValue(this, null);
        if (o is IProperty)
        {
            if (o is ISingleProperty)
            {
                return (o as ISingleProperty).Value;
            }

            if (o is IList)
            {
                return o.GetType().InvokeMember(null, System.Reflection.BindingFlags.CreateInstance, null, null, new object[] { o });
            }

            throw new System.InvalidOperationException("Unsupported Property type");
        }

        return o;
    }

    /// <summary>
    /// Indexes into a list-valued property: the value must implement IList, and an out-of-range
    /// index throws from the list's indexer.
    /// </summary>
    public object GetPropertyValueByName(string name, int index)
    {
        NodePropertyInfo npi = GetPropertyInfoByName(this.GetType(), name, true);
        if (npi == null)
        {
            throw new PropertyNotFoundNodeException(
                String.Format("No such property named {0}", name));
        }
        PropertyInfo pi = npi.Member;
        IList valueListProperty = (IList)pi.GetValue(this, null);
        return valueListProperty[index];
    }

    /// <summary>
    /// Reference properties report Reference; otherwise the result is the first generic argument of
    /// the runtime type, e.g. Visuals.Uniform for SimpleListProperty&lt;Visuals.Uniform&gt;. A
    /// non-generic, non-reference property has no generic argument, so the indexing throws.
    /// </summary>
    public static Type GetPropertyValueType(IProperty p)
    {
        if (p == null)
        {
            throw new ArgumentNullException("p");
        }
        if (p is IReferenceProperty)
        {
            return typeof(Reference);
        }
        return p.GetType().GetGenericArguments()[0];
    }

    /// <summary>
    /// Applies the same rule to the declared type, so no instance is needed; non-IProperty
    /// properties return their declared type, e.g. string for Name.
    /// </summary>
    public static Type GetPropertyValueType(Type nodeType, string propertyName)
    {
        NodePropertyInfo npi = GetPropertyInfoByName(nodeType, propertyName, true);
        if (npi == null)
        {
            throw new PropertyNotFoundNodeException(String.Format("No such property named {0}",propertyName));
        }
        Type t = npi.Member.PropertyType;
        if (typeof(IProperty).IsAssignableFrom(t))
        {
            if (typeof(IReferenceProperty).IsAssignableFrom(t))
            {
                return typeof(Reference);
            }
            return t.GetGenericArguments()[0];
        }
        return t;
    }


    public Type GetPropertyValueType(string propertyName)
    {
        return GetPropertyValueType(GetType(), propertyName);
    }


    protected object GetPropertyValue(MethodBase methodBase)
    {
        return PropertyManager.GetValue(this, methodBase);
    }

    protected void SetPropertyValue(MethodBase methodBase, object value)
    {
        PropertyManager.SetValue(this, methodBase, value);
    }

    /// <summary>
    /// Adapter for System.ComponentModel change events: sender and e are ignored, and a change is
    /// raised with an empty field name and null old and new values.
    /// </summary>
    public void PropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
    {
        OnPropertyChanged(new NodePropertyChangedEventArgs(new Timestamp(), "", null, null));
    }

    /// <summary>
    /// Resolution order: a DefaultValueAttribute on the property wins. Otherwise reference
    /// properties default to Reference.Null or an empty List&lt;Reference&gt;, and the two shader
    /// list types default to empty lists. Anything else is read from a newly constructed instance
    /// of nodeType.
    /// </summary>
    public static object GetPropertyDefaultValue(Type nodeType, string propertyName)
    {
        NodePropertyInfo npi = GetPropertyInfoByName(nodeType, propertyName, true);
        if (npi == null)
        {
            throw new PropertyNotFoundNodeException(String.Format("No such property named {0}",propertyName));
        }
        object[] attrs = Attribute.GetCustomAttributes(npi.Member, true);
        for (int i = 0; i < attrs.Length; i++)
        {
            if (attrs[i] is System.ComponentModel.DefaultValueAttribute)
            {
                System.ComponentModel.DefaultValueAttribute attr =
                  attrs[i] as System.ComponentModel.DefaultValueAttribute;
                return attr.Value;
            }
        }

        // If not default attribute, try instancing prototype object
        if (npi.Member.PropertyType == typeof(Reference))
        {
            return Reference.Null;
        }

        if (npi.Member.PropertyType == typeof(ReferenceListProperty))
        {
            return new List<Reference>();
        }

        if (npi.Member.PropertyType == typeof(ReferenceProperty))
        {
            return Reference.Null;
        }

        if (npi.Member.PropertyType == typeof(SimpleListProperty<Visuals.Uniform>))
        {
            return new List<Visuals.Uniform>();
        }

        if (npi.Member.PropertyType == typeof(SimpleListProperty<Visuals.GLSLAttribute>))
        {
            return new List<Visuals.GLSLAttribute>();
        }

        // Creates a full instance through nodeType's public parameterless constructor, so its
        // constructor runs, including property-manager registration. An abstract type, or one
        // without such a constructor, cannot be used here.
        Node proto = (Node)nodeType.Assembly.CreateInstance(nodeType.FullName);
        return proto.GetPropertyValueByName(propertyName);
    }

    /// <summary>
    /// This is an iterator, so both the attribute reads and the unknown-name exception are deferred
    /// until the result is first enumerated.
    /// </summary>
    public static IEnumerable<RangeInfoAttribute> PropertyRangeInfoAttributes(Type nodeType, string propertyName)
    {
        NodePropertyInfo npi = GetPropertyInfoByName(nodeType, propertyName, true);
        if (npi == null)
        {
            throw new PropertyNotFoundNodeException(String.Format("No such property named {0}",propertyName));
        }

        object[] attrs = Attribute.GetCustomAttributes(npi.Member, true);
        for (int i = 0; i < attrs.Length; i++)
        {
            if (attrs[i] is RangeInfoAttribute)
            {
                yield return (attrs[i] as RangeInfoAttribute);
            }
        }
    }

    /// <summary>
    /// Checks the type first, then each RangeInfoAttribute in order, and returns false at the first
    /// range that fails. value must be non-null because its runtime type is read. A type-compatible
    /// value with no range attributes passes. The unknown-name exception here is immediate, because
    /// the lookup is not inside an iterator.
    /// </summary>
    public static bool StaticCheckPropertyValue(Type nodeType, string propertyName, object value)
    {
        NodePropertyInfo npi = GetPropertyInfoByName(nodeType, propertyName, true);
        if (npi == null)
        {
            throw new PropertyNotFoundNodeException(String.Format("No such property named {0}",propertyName));
        }

        // Verify right type
        if (!npi.GetPropertyType().IsAssignableFrom(value.GetType()))
        {
            return false;
        }

        bool pass = true;
        foreach (RangeInfoAttribute rangeInfo in
          PropertyRangeInfoAttributes(nodeType, propertyName))
        {
            pass = pass && rangeInfo.CheckValue(value);
            if (!pass)
            {
                return false;
            }
        }
        return pass;
    }

    /// <summary>
    /// Determine whether the property is managed.
    /// </summary>
    /// <param name="nodeType">Node type.</param>
    /// <param name="propertyName">Name of the property to check.</param>
    /// <returns><b>true</b> is this is managed property,<b>false</b> otherwise.</returns>
    public static bool IsManagedProperty(Type nodeType, string propertyName)
    {
        NodePropertyInfo npi = GetPropertyInfoByName(nodeType, propertyName, true);
        if (npi == null)
        {
            throw new PropertyNotFoundNodeException(String.Format("No such property named {0}",propertyName));
        }

        return npi.IsManaged;
    }

    /// <summary>
    /// Check whether a property is configurable.
    /// </summary>
    /// <param name="nodeType">Node type.</param>
    /// <param name="propertyName">SPecify the name of property to check.</param>
    /// <returns><b>true</b> if this property is configurable,<b>false</b> otherwise.</returns>
    public static bool IsConfigurableProperty(Type nodeType, string propertyName)
    {
        NodePropertyInfo npi = GetPropertyInfoByName(nodeType, propertyName, true);
        if (npi == null)
        {
            throw new PropertyNotFoundNodeException(String.Format("No such property named {0}",propertyName));
        }
        // A missing PropertyAttribute counts as not configurable.
        PropertyAttribute propAttr = (PropertyAttribute) npi.GetAttribute(typeof(PropertyAttribute));
        if (propAttr != null && propAttr.IsConfigurable)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Names of non-reference properties across the whole hierarchy, in Properties(true) order:
    /// this type's own first, then each base type's.
    /// </summary>
    public IEnumerable<string> ValueProperties
    {
        get
        {
            foreach (NodePropertyInfo npi in this.StandardProperties(true))
            {
                if (Node.IsValueProperty(npi))
                {
                    yield return npi.PropertyName;
                }
            }
        }
    }

    public static IEnumerable<NodePropertyInfo> GetValueProperties(Type nodeType, bool inherit)
    {
        foreach (NodePropertyInfo npi in Node.GetNodeProperties(nodeType).Properties(inherit))
        {
          if (Node.IsValueProperty(npi))
          {
            yield return npi;
          }
        }
    }

    public IEnumerable<string> ReferenceProperties
    {
        get
        {
            foreach (NodePropertyInfo npi in this.StandardProperties(true))
            {
                if (Node.IsReferenceProperty(npi))
                {
                    yield return npi.PropertyName;
                }
            }
        }
    }

    public static IEnumerable<NodePropertyInfo> GetReferenceProperties(Type nodeType, bool inherit)
    {
        foreach (NodePropertyInfo npi in Node.GetNodeProperties(nodeType).Properties(inherit))
        {
          if (Node.IsReferenceProperty(npi))
          {
            yield return npi;
          }
        }
    }

    /// <summary>
    /// Classification is by equality of the declared type with the three reference types; a null
    /// npi throws ArgumentNullException.
    /// </summary>
    static public bool IsReferenceProperty(NodePropertyInfo npi)
    {
        if (npi == null)
        {
            throw new ArgumentNullException("npi");
        }
        PropertyInfo propInfo = npi.Member;
        if (propInfo.PropertyType == typeof(Reference) ||
            propInfo.PropertyType == typeof(ReferenceListProperty) ||
            propInfo.PropertyType == typeof(ReferenceProperty))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Complement of IsReferenceProperty, so any IProperty or PropertyAttribute-marked property
    /// that is not one of the three reference types counts as a value property.
    /// </summary>
    static public bool IsValueProperty(NodePropertyInfo npi) {
      return (!Node.IsReferenceProperty(npi));
    }

    /// <summary>
    /// Flattens every outgoing reference: a plain Reference property gives its value, a
    /// ReferenceListProperty gives its elements in index order, and a ReferenceProperty gives its
    /// Value. The Properties list is included, since it is a reference property too. Null
    /// references are yielded as stored, without filtering.
    /// </summary>
    public IEnumerable<Reference> AllReferences
    {
        get
        {
            foreach (string refprop in this.ReferenceProperties)
            {
                // The property is looked up again by name on the runtime type, rather than taken
                // from the stored NodePropertyInfo.
                PropertyInfo propInfo = this.GetType().GetProperty(refprop);
                if (propInfo.PropertyType == typeof(Reference))
                {
                    yield return (Reference)propInfo.GetValue(this, null);
                }
                else if (propInfo.PropertyType == typeof(ReferenceListProperty))
                {
                    ReferenceListProperty rl = (ReferenceListProperty)propInfo.GetValue(this, null);
                    for (int i = 0; i < rl.Count; i++)
                    {
                        yield return rl[i];
                    }
                }
                else if (propInfo.PropertyType == typeof(ReferenceProperty))
                {
                    yield return ((ReferenceProperty)propInfo.GetValue(this, null)).Value;
                }         
            }
        }
    }

    /// <summary>
    /// Same walk as AllReferences, but each reference is wrapped in a Link from this node that
    /// records the holding property by name.
    /// </summary>
    public IEnumerable<Link> OutgoingLinks
    {
        get
        {
            foreach (string refprop in this.ReferenceProperties)
            {
                PropertyInfo propInfo = this.GetType().GetProperty(refprop);
                if (propInfo.PropertyType == typeof(Reference))
                {
                    Reference r = (Reference)propInfo.GetValue(this, null);                    
                    yield return new Link(this, refprop, r);
                }
                else if (propInfo.PropertyType == typeof(ReferenceListProperty))
                {
                    ReferenceListProperty rl = (ReferenceListProperty)propInfo.GetValue(this, null);
                    for (int i = 0; i < rl.Count; i++)
                    {
                        yield return new Link(this, refprop, rl[i]);
                    }
                }
                else if (propInfo.PropertyType == typeof(ReferenceProperty))
                {
                    ReferenceProperty rp = (ReferenceProperty)propInfo.GetValue(this, null);
                    Reference r = rp.Value;
                    yield return new Link(this, refprop, r);
                }
            }
        }
    }    

    /// <summary>
    /// Single funnel for change notifications: every overload below ends here, so an override sees
    /// all of them before the event producer dispatches them.
    /// </summary>
    protected virtual void OnPropertyChanged(NodePropertyChangedEventArgs e)
    {
        m_eventProducer.OnPropertyChanged(e);
    }
    /// <summary>
    /// Name-based overloads stamp the event with a new Timestamp; the single-argument form passes
    /// null old and new values.
    /// </summary>
    protected void OnPropertyChanged(string fieldName, object oldValue, object newValue) {
      this.OnPropertyChanged(new NodePropertyChangedEventArgs(new Timestamp(), fieldName, oldValue, newValue));
    }
    protected void OnPropertyChanged(string fieldName) {
      this.OnPropertyChanged(new NodePropertyChangedEventArgs(new Timestamp(), fieldName, null, null));
    }
    internal void PropertyChanged(string fieldName) {
      OnPropertyChanged(fieldName);
    }
    /// <summary>
    /// Uses the list's own timestamp, so the list must implement ITimestamped. The event carries
    /// the list as the property object rather than a name.
    /// </summary>
    protected void OnReferenceListPropertyChanged(ReferenceListProperty rl) {
      ITimestamped ts = (ITimestamped)rl;
      this.OnPropertyChanged(new NodePropertyChangedEventArgs(ts.Timestamp, (IProperty)rl, null, null));
    }
    internal void ReferenceListPropertyChanged(ReferenceListProperty rl) {
      OnReferenceListPropertyChanged(rl);
    }
    /// <summary>
    /// Same rule for any property: it must implement ITimestamped, or the cast throws.
    /// </summary>
    internal void PropertyChanged(IProperty property) {
      ITimestamped tsProperty = (ITimestamped)property;
      this.OnPropertyChanged(new NodePropertyChangedEventArgs(tsProperty.Timestamp, property, null, null));
    }

    /// <summary>
    /// Reference list for extended properties. Validate flags any entry that is not a property-kind
    /// reference, and ExtendedPropertyChildren reaches these entries through AllReferences.
    /// </summary>
    [PropertyAttribute]
    public ReferenceListProperty Properties {
      get { return m_properties; }
    }

    #endregion

    /// <summary>
    /// Writes a property by name, choosing the approach from the property's container type.
    /// Containers are updated in place, so the existing property object is kept. A
    /// TargetInvocationException from a reflective setter is unwrapped below.
    /// </summary>
    public void SetPropertyByName(string propName, object value)
    {
        NodePropertyInfo npi = GetPropertyInfoByName(propName,true);
        if (npi == null)
        {
            throw new ArgumentException("No property with name " + propName);
        }

        NodePropertyInfo.PropertyContainerType ct = npi.ContainerType;

        try
        {
            switch (ct)
            {
                // Plain CLR property, assigned through reflection. An InvalidOperationException is
                // rethrown with the declaring type, the property type and the type of the value
                // (or "null").
                case (NodePropertyInfo.PropertyContainerType.NotContainer):
                    {
                        try
                        {
                            npi.Member.SetValue(this, value, null);
                        }
                        catch (InvalidOperationException ioe)
                        {
                            string strValue = (value != null) ? value.GetType().ToString() : "null";
                            throw new InvalidOperationException("Property " + GetType().FullName + "." + propName +
                                                                " (type=" + npi.Member.PropertyType + ") set failed with value of type " + strValue, ioe);
                        }
                        break;
                    }
                case (NodePropertyInfo.PropertyContainerType.SimpleProperty):
                    {
                        // The existing single-value container gets the new Value; no type
                        // conversion is done here.
                        object o = npi.Member.GetValue(this, null);
                        ISingleProperty simpleProperty = o as ISingleProperty;
                        simpleProperty.Value = value;
                        break;
                    }
                // Replaces the list contents: the list is cleared, then each element of value is
                // copied in order. value must be an IList.
                case (NodePropertyInfo.PropertyContainerType.SimpleListProperty):
                    {
                        object o = npi.Member.GetValue(this, null);
                        IList l = o as IList;
                        l.Clear();
                        IList il = value as IList;
                        for (int i = 0; i < il.Count; i++)
                        {
                            l.Add(il[i]);
                        }

                        break;
                    }
                // Accepts either a Reference or another ReferenceProperty, whose Value is copied
                // across; any other value throws.
                case (NodePropertyInfo.PropertyContainerType.ReferenceProperty):
                    {
                        if (value is Reference)
                        {
                            ReferenceProperty rp = (ReferenceProperty) npi.Member.GetValue(this, null);
                            rp.Value = value as Reference;

                        }
                        else if (value is ReferenceProperty)
                        {
                            ReferenceProperty destRef = (ReferenceProperty)npi.Member.GetValue(this, null);
                            ReferenceProperty srcRef = (ReferenceProperty) value;
                            destRef.Value = srcRef.Value;
                        }
                        else
                        {
                            throw new InvalidOperationException("Unsupported source value");
                        }
                        break;
                    }
                // A ReferenceListProperty value replaces the contents element by element, while a
                // single Reference leaves a one-element list: [a, b] set to r gives [r]. Any other
                // value leaves the list untouched.
                case (NodePropertyInfo.PropertyContainerType.ReferenceListProperty):
                    {
                        if (value is ReferenceListProperty)
                        {
                            ReferenceListProperty l = (ReferenceListProperty) npi.Member.GetValue(this, null);
                            l.Clear();
                            ReferenceListProperty rl = (ReferenceListProperty) value;
                            for (int i = 0; i < rl.Count; i++)
                            {
                                l.Add(rl[i]);
                            }
                        }
                        else if (value is Reference)
                        {
                            ReferenceListProperty l = (ReferenceListProperty)npi.Member.GetValue(this, null);
                            l.Clear();
                            l.Add((Reference)value);
                        }
                        break;
                    }
                // Any container type not handled above is rejected.
                default:
                    {
                        throw new NotSupportedException();
                    }
            }
        }
        catch (TargetInvocationException tie)
        {
            // Rethrows the inner exception, so callers see the setter's own exception type rather
            // than the reflection wrapper.
            throw tie.InnerException;
        }
    }

    public virtual Type NodeType
    {
        get { return this.GetType(); }
    }

    public virtual Node RealNode
    {
        get { return this; }
    }

    /// <summary>
    /// The node stays on the visitor's path while Apply runs and is popped afterwards, so the path
    /// includes this node during Apply.
    /// </summary>
    public virtual void Accept(NodeVisitor visitor)
    {
        visitor.PushOntoNodePath(this);
        visitor.Apply(this);
        visitor.PopFromNodePath();
    }

    /// <summary>
    /// Visits only the direct scene parents; whether the walk goes further up depends on what the
    /// visitor does in Apply.
    /// </summary>
    public void Ascend(NodeVisitor nv)
    {
        foreach (Node parent in SceneParents)
        {
            parent.Accept(nv);
        }
    }

    /// <summary>
    /// Visits only the direct scene children, each through its own Accept.
    /// </summary>
    public void Traverse(NodeVisitor nv)
    {
        foreach (Node child in SceneChildren)
        {
            child.Accept(nv);
        }
    }

    /// <summary>
    /// Produces output like "Type:T Name:N Id:I StandardProperties:{P:(v) Q:(w)}
    /// RefProperties:{R:(ref) L:{a,b}}". Value properties are read through GetPropertyValueByName,
    /// so list-valued ones are shown through a newly built object.
    /// </summary>
    public override string ToString()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.AppendFormat("Type:{0} Name:{1} Id:{2} StandardProperties:{{", this.GetType().ToString(), m_name, m_id);
        Node.NodePropertiesDatabase npd = GetNodeProperties();
        bool firstPass = true;
        foreach (NodePropertyInfo npi in npd.Properties(true))
        {
            PropertyInfo pi = npi.Member;
            // The first section skips the three reference types and writes each value property as
            // Name:(value).
            if (pi.PropertyType != typeof(Reference) && pi.PropertyType != typeof(ReferenceListProperty) && pi.PropertyType != typeof(ReferenceProperty))
            {
                if (firstPass == false)
                {
                    sb.Append(" ");
                }
                else
                {
                    firstPass = false;
                }
                sb.AppendFormat("{0}:({1})", npi.PropertyName, GetPropertyValueByName(npi.PropertyName));
            }
        }
        sb.Append("}");

        sb.Append(" RefProperties:{");
        firstPass = true;
        // Every property in the hierarchy passes through this loop, but only the three reference
        // types print anything.
        foreach (NodePropertyInfo npi in npd.Properties(true))
        {
            if (firstPass == false)
            {
                sb.Append(" ");
            }
            else
            {
                firstPass = false;
            }
            PropertyInfo pi = npi.Member;
            if (pi.PropertyType == typeof(Reference))
            {
                Reference r = (Reference)(npi.Member.GetValue(this, null));
                sb.AppendFormat("{0}:({1})", npi.PropertyName, r);
            }
            else if (pi.PropertyType == typeof(ReferenceListProperty))
            {
                sb.AppendFormat("{0}:{{", npi.PropertyName);
                ReferenceListProperty rl = (ReferenceListProperty)(npi.Member.GetValue(this, null));
                for (int i = 0; i < rl.Count; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(",");
                    }
                    sb.Append(rl[i].ToString());
                }
                sb.Append("}");

            }
            else if (pi.PropertyType == typeof(ReferenceProperty))
            {
                ReferenceProperty rp = (ReferenceProperty)(npi.Member.GetValue(this, null));
                Reference r = rp.Value;
                sb.AppendFormat("{0}:({1})", npi.PropertyName, r);
            }
        }
        sb.Append("}");
        return sb.ToString();
    }



    /// <summary>
    /// Joins the reference's kinds with commas and no spaces.
    /// </summary>
    private string ReferenceTypesToString(Reference r)
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        bool first = true;
        foreach (ReferenceType rt in r.Types)
        {
            if (first)
            {
                first = false;
            }
            else
            {
                sb.Append(",");
            }
            sb.Append(rt.ToString());
        }
        return sb.ToString();
    }

    /// <summary>
    /// Writes this node to System.Diagnostics.Trace: a header line, then optionally its value
    /// properties and its references, tracing each reference target recursively. A target keeps
    /// standardProperties and recurseChildren only when its reference is scene-kind, so a non-scene
    /// target prints just its header.
    /// </summary>
    public void Trace(bool standardProperties, bool recurseChildren)
    {
        // The header ends with "{" only when a body follows; the matching "}" is written at the
        // end.
        System.Diagnostics.Trace.WriteLine(string.Format("Node Type:{0} Name:{1} Id:{2} H:{3} {4}", GetType().ToString(), m_name, m_id, m_componentID.ID, ((standardProperties) || (recurseChildren)) ? "{" : ""));
        if (standardProperties)
        {
            System.Diagnostics.Trace.Indent();
            Node.NodePropertiesDatabase npd = GetNodeProperties();
            foreach (NodePropertyInfo npi in npd.Properties(true))
            {
                PropertyInfo pi = npi.Member;
                if (pi.PropertyType != typeof(Reference) && pi.PropertyType != typeof(ReferenceListProperty) && pi.PropertyType != typeof(ReferenceProperty))
                {
                    // List-typed value properties print a placeholder instead of their contents.
                    if (typeof(IList).IsAssignableFrom(pi.PropertyType))
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0}=(list not implemented)", npi.PropertyName));
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0}={1}", npi.PropertyName, GetPropertyValueByName(npi.PropertyName)));
                    }
                }
            }
            System.Diagnostics.Trace.Unindent();
        }
        if (recurseChildren)
        {
            System.Diagnostics.Trace.Indent();
            Node.NodePropertiesDatabase npd = GetNodeProperties();
            foreach (NodePropertyInfo npi in npd.Properties(true))
            {
                PropertyInfo pi = npi.Member;
                // Each reference property prints "<Name>" and a bracketed, indented block, with
                // "null" for a null reference.
                if (pi.PropertyType == typeof(Reference))
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("<{0}>", npi.PropertyName));
                    System.Diagnostics.Trace.WriteLine("[");
                    System.Diagnostics.Trace.Indent();
                    Reference r = (Reference)(npi.Member.GetValue(this, null));
                    if (r.IsNull())
                    {
                        System.Diagnostics.Trace.WriteLine("null");
                    }
                    else
                    {
                        // The kind list is written without a line break, so it lands on the same
                        // line as the target's header.
                        System.Diagnostics.Trace.Write("RefType=" + ReferenceTypesToString(r) + " ");
                        ((Node)r.Target).Trace(
                          	standardProperties && r.IsScene(),
                            recurseChildren && r.IsScene());
                    }
                    System.Diagnostics.Trace.Unindent();
                    System.Diagnostics.Trace.WriteLine("]");
                }
                else if (pi.PropertyType == typeof(ReferenceListProperty))
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("<{0}>", npi.PropertyName));
                    System.Diagnostics.Trace.WriteLine("[");
                    System.Diagnostics.Trace.Indent();
                    ReferenceListProperty rl = (ReferenceListProperty)(npi.Member.GetValue(this, null));
                    for (int i = 0; i < rl.Count; i++)
                    {
                        if (rl[i].IsNull())
                        {
                            System.Diagnostics.Trace.WriteLine("null");
                        }
                        else
                        {
                            System.Diagnostics.Trace.Write("RefType=" + ReferenceTypesToString(rl[i]) + " ");
                            ((Node)rl[i].Target).Trace(
                              	standardProperties && rl[i].IsScene(),
                                recurseChildren && rl[i].IsScene());
                        }
                    }
                    System.Diagnostics.Trace.Unindent();
                    System.Diagnostics.Trace.WriteLine("]");
                }
                else if (pi.PropertyType == typeof(ReferenceProperty))
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("<{0}>", npi.PropertyName));
                    System.Diagnostics.Trace.WriteLine("[");
                    System.Diagnostics.Trace.Indent();
                    ReferenceProperty rp = (ReferenceProperty)(npi.Member.GetValue(this, null));
                    Reference r = rp.Value;
                    if (r.IsNull())
                    {
                        System.Diagnostics.Trace.WriteLine("null");
                    }
                    else
                    {
                        System.Diagnostics.Trace.Write("RefType=" + ReferenceTypesToString(r) + " ");
                        ((Node)r.Target).Trace(
                          	standardProperties && r.IsScene(),
                            recurseChildren && r.IsScene());
                    }
                    System.Diagnostics.Trace.Unindent();
                    System.Diagnostics.Trace.WriteLine("]");
                }
            }
            System.Diagnostics.Trace.Unindent();
        }

        if (standardProperties || recurseChildren)
        {
            System.Diagnostics.Trace.WriteLine("}");
        }
    }

    /// <summary>
    /// Only ValidateTypes.ReferenceProperties is checked here: each entry of Properties that is not
    /// a property-kind reference adds one error naming its index. With that flag clear, no errors
    /// are added.
    /// </summary>
    public virtual ValidationResult Validate(ValidateTypes validateFlags)
    {
        ValidationResult res = new ValidationResult();
        if ((validateFlags & ValidateTypes.ReferenceProperties) != 0)
        {
            for (int i = 0; i < this.Properties.Count; i++)
            {
                Reference r = this.Properties[i];
                if (!r.IsProperty())
                {
                    res.AddValidationError(
                      new ValidationError(
                        this,
                        ValidateTypes.ReferenceProperties,
                        "Properties property contains a non property reference at index " + i + "."));
                }
            }
        }
        return res;
    }

    /// <summary>
    /// Strips a trailing "Node" only when something comes before it: GroupNode becomes Group, while
    /// a type named exactly Node keeps its name, because its length is not above 4.
    /// </summary>
    private string GenerateNodeName()
    {
        string nodeName = GetType().Name;
        if (((nodeName.Length > 4)) &&
            (nodeName.Substring(nodeName.Length - 4, 4) == "Node")
        )
        {
            nodeName = nodeName.Substring(0, nodeName.Length - 4);
        }

        return nodeName;
    }

    #endregion

    #region Message Processing

    /// <summary>
    /// Run-state members forward to runStateImpl, which calls back into OnStart, OnStop and OnPause
    /// and writes currentRunState and desiredRunState.
    /// </summary>
    public void Start()
    {
        runStateImpl.Start();
    }

    public void Stop()
    {
        runStateImpl.Stop();
    }

    public void Pause()
    {
        runStateImpl.Pause();
    }

    public void SetRunState(RunState runState)
    {
        runStateImpl.SetRunState(runState);
    }

    public bool TryStart()
    {
        return runStateImpl.TryStart();
    }

    public bool TryStop()
    {
        return runStateImpl.TryStop();
    }

    public bool TryPause()
    {
        return runStateImpl.TryPause();
    }

    public bool TrySetRunState(RunState runState)
    {
        return runStateImpl.TrySetRunState(runState);
    }

    /// <summary>
    /// Visited is passed straight through; AddParent and RemoveParent start each re-evaluation with
    /// a fresh one.
    /// </summary>
    public void RevaluateCurrentRunState(Visited vistited)
    {
        runStateImpl.RevaluateCurrentRunState(vistited);
    }

    public void ForceCurrentRunState(RunState runState, Visited vistited) {
      runStateImpl.ForceCurrentRunState(runState, vistited);
    }

    /// <summary>
    /// Read-only here; only MyRunStateImpl.SetCurrentRunState changes it. The DefaultValue matches
    /// the field's initial Stopped.
    /// </summary>
    [DefaultValue(typeof(RunState),"Stopped")]
    [PropertyAttribute(false, false)]
    public RunState CurrentRunState
    {
        get
        {
            return this.currentRunState;
        }
    }

    [PropertyAttribute(false, true)]
    [DefaultValue(typeof(RunState), "Started")]
    public RunState DesiredRunState
    {
        // Goes through TrySetRunState and ignores its result, so the backing field changes only if
        // the run-state implementation writes it back through SetDesiredRunState.
        set
        {
            TrySetRunState(value);
        }

        get
        {
            return this.desiredRunState;
        }
    }

    /// <summary>
    /// AddParent and RemoveParent change this with += and -=, which as a property read the current
    /// value, apply the operator and assign the result back through this setter.
    /// </summary>
    public RunStateDependencies RunStateDependencies
    {
        get
        {
            return runStateImpl.RunStateDependencies;
        }

        set
        {
            this.runStateImpl.RunStateDependencies = value;
        }
    }

    /// <summary>
    /// Raised by MyRunStateImpl after a transition: RunStateChanged first, then the event matching
    /// the new state.
    /// </summary>
    public event EventHandler<RunStateEventArgs> RunStateChanged;

    public event EventHandler<RunStateEventArgs> Started;

    public event EventHandler<RunStateEventArgs> Stopped;

    public event EventHandler<RunStateEventArgs> Paused;

    /// <summary>
    /// Overridable hooks called through MyRunStateImpl; the default true result is handed back to
    /// the run-state implementation.
    /// </summary>
    protected virtual bool OnStart()
    {
        return true;
    }

    protected virtual bool OnStop()
    {
        return true;
    }

    protected virtual bool OnPause()
    {
        return true;
    }

    #endregion
}
}
