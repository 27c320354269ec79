// Node.cs

using System;
using System.Collections;
using System.Reflection;
using System.Diagnostics;

using Jalnetia.Math;
using Jalnetia.Graphics;

using Jalnetia.Configuration;
using Jalnetia.Dag;

namespace Jalnetia.Core.Rendering
{
    /// <summary>
    /// The Node class captures the state of a Dag node in the RenderGraph process-communication subsystem.
    /// </summary>
    // This is internal as this is lower level than the nodes made available in the scripting system
    internal class Node : DagNode, IComparable
    {
        #region Constructors
		public Node()
        {
        }

        /// <summary>
        /// Lightweight copy used for diffs (see CreateRight): it has handle and type only, no
        /// children and no VisualAge.
        /// </summary>
        public Node(Handle nodeID, Type type)
        {
            // used for diffs.  Doesn't capture enough info to really do anything interesting.
            m_type = type;

            //nodes are not really reference counted in this case.  Instead, they are only allowed
            //to live as long as the OTNode that holds them.
            //we copy the handle here since we need to couple the lifetimes anyway
            m_componentID = new Handle(nodeID.ID);
        }

        /// <summary>
        /// Captures a live scene node: a copy of its handle, its runtime type and, for visuals, its
        /// VisualAge, which the rendering side can use to see whether it changed.
        /// </summary>
        public Node(INode core)
            : base(core)
        {
            m_componentID = new Handle(core.Handle.ID);
            m_type = core.GetType();

            Visuals.IVisual visual = core as Visuals.IVisual;
            if (visual != null)
            {
                m_visualAge = visual.VisualAge;
            }
        }

        /// <summary>
        /// Only the resource handle is kept; the Node does not hold the resource loaded. The handle
        /// comes from the resource service, not from the resource itself.
        /// </summary>
        public Node(Resource core)
            : base(core)
        {
            //in this case, the only thing we need to capture is the handle of the resource (since we
            //have already told the resource service to hold the resource).
            //note that this constructor is only concerned with the resource itself, and not its
            //components, which might be active or preload resources that will be sent separately.
            //only the handle of the resource is needed (in case we want to lookup it up in the
            //resource service.  the raw pointer is not needed, since we are not using our resource references
            //to keep the resources loaded.)
            ResourceService resourceService = ResourceService.Instance;
            Handle resourceHandle = resourceService.GetResourceHandle(core);
            m_componentID = resourceHandle;
            m_type = core.GetType();
        }
        #endregion Constructors

        #region Fields
        private uint m_visualAge;
        protected Handle m_componentID;
        protected Type m_type;
        #endregion Fields

        #region Node static functions
        /// <summary>
        /// Collects the visual, non-null references in node.Properties under the field
        /// "Properties". Nothing is added when none qualify, so empty property lists leave no
        /// field.
        /// </summary>
        private static void AddPropertiesChildren(Jalnetia.Core.Node node, ArrayList childrenList)
        {
            Jalnetia.Core.ReferenceListProperty referenceList = node.Properties;
            System.Collections.Generic.List<INode> entry = new System.Collections.Generic.List<INode>();
            for (int i = 0; i < referenceList.Count; i++)
            {
                if (null != referenceList[i] &&
                    referenceList[i].IsVisual() &&
                    !referenceList[i].IsNull())
                {
                    entry.Add((INode)RenderGraphSynchronizer.Deref(referenceList[i]));
                }
            }
            if (entry.Count > 0)
            {
                childrenList.Add(new Pair("Properties", entry));
            }
        }
        /// <summary>
        /// Returns (field name, value) pairs for the visual references of l. Known node types are
        /// listed by hand; any other type falls back to reflection over ReferenceProperties. Order
        /// of the tests matters: the overlay types are checked before GroupNode, so they get their
        /// materials as well as their Children.
        /// </summary>
        private static ArrayList getChildren(Jalnetia.Core.Node l)
        {
            ArrayList children = new ArrayList();

            if (l is Visuals.TextureNode)
            {
                Visuals.TextureNode tNode = l as Visuals.TextureNode;

                ImageResource imageResource = (tNode).ActiveResource;

                if (imageResource != null) children.Add(new Pair("ActiveResource", imageResource));

                // process properties
                AddPropertiesChildren(l, children);
            }
            else if (l is Visuals.MeshNode)
            {
                Visuals.MeshNode mNode = l as Visuals.MeshNode;

                MeshResource meshResource = (mNode.ActiveResource);

                if (meshResource != null) children.Add(new Pair("ActiveResource", meshResource));

                // process properties
                AddPropertiesChildren(l, children);
            }
            else if (l is Visuals.ShapeNode)
            {
                Visuals.ShapeNode shapeNode = l as Visuals.ShapeNode;
                if (shapeNode.Material.Value != null && !shapeNode.Material.Value.IsNull())
                {
                    children.Add(new Pair("Material", RenderGraphSynchronizer.Deref(shapeNode.Material.Value)));
                }
                if (shapeNode.Geometry.Value != null && !shapeNode.Geometry.Value.IsNull())
                {
                    children.Add(new Pair("Geometry", RenderGraphSynchronizer.Deref(shapeNode.Geometry.Value)));
                }

                // process properties
                AddPropertiesChildren(l, children);
            }
            else if (l is Visuals.MaterialNode)
            {
                Visuals.MaterialNode materialNode = l as Visuals.MaterialNode;

                // No null check on Value here, unlike the other material references, so
                // DiffuseTexture.Value is assumed to be set.
                if (!materialNode.DiffuseTexture.Value.IsNull())
                {
                    children.Add(new Pair("DiffuseTexture", RenderGraphSynchronizer.Deref(materialNode.DiffuseTexture.Value)));
                }

                // process properties
                AddPropertiesChildren(l, children);
            }
            else if (l is Visuals.MultiMaterialNode)
            {
                Visuals.MultiMaterialNode multiMaterialNode = l as Visuals.MultiMaterialNode;

                System.Collections.Generic.List<INode> entry = new System.Collections.Generic.List<INode>();
                foreach (Reference r in multiMaterialNode.SubMaterials)
                {
                    if (null != r && r.IsVisual() && !r.IsNull())
                    {
                        entry.Add((INode)RenderGraphSynchronizer.Deref(r));
                    }
                }
                // Unlike AddPropertiesChildren, SubMaterials and Children are added even when
                // empty, so the field always appears for these types.
                children.Add(new Pair("SubMaterials", entry));

                // process properties
                AddPropertiesChildren(l, children);
            }
            else if (l is Visuals.GLSLMaterialNode)
            {
                Visuals.GLSLMaterialNode glslMaterialNode = l as Visuals.GLSLMaterialNode;

                Reference vertexShader = glslMaterialNode.VertexShader.Value;
                if (!vertexShader.IsNull() && vertexShader.IsVisual())
                {
                    children.Add(new Pair("VertexShader", RenderGraphSynchronizer.Deref(vertexShader)));
                }

                Reference tmpHandle = glslMaterialNode.FragmentShader.Value;
                if (!tmpHandle.IsNull() && tmpHandle.IsVisual())
                {
                    children.Add(new Pair("FragmentShader", RenderGraphSynchronizer.Deref(tmpHandle.Target)));
                }

                Reference primitiveShader = glslMaterialNode.PrimitiveShader.Value;
                if (!primitiveShader.IsNull() && primitiveShader.IsVisual())
                {
                    children.Add(new Pair("PrimitiveShader", RenderGraphSynchronizer.Deref(primitiveShader)));
                }

                // process properties
                AddPropertiesChildren(l, children);
            }
            else if (l is Visuals.StaticShaderNode)
            {
                Visuals.StaticShaderNode shaderNode = l as Visuals.StaticShaderNode;

                // don't really care if it has a passs or a pass library or whatever if it doesn't
                // have an active pass
                // (it's either not ready, or if it is a pass library, it decided not to supply any passes)
                TextResource shaderResource = (shaderNode.ActiveResource);

                if (shaderResource != null) children.Add(new Pair("ActiveResource", shaderResource));

                // process properties
                AddPropertiesChildren(l, children);
            }
            else if (l is Core.Overlay.TriggerBarNode)
            {
                Core.Overlay.TriggerBarNode triggerBarNode = l as Core.Overlay.TriggerBarNode;

                if (triggerBarNode.Material.Value != null && !triggerBarNode.Material.Value.IsNull())
                {
                    children.Add(new Pair("Material", RenderGraphSynchronizer.Deref(triggerBarNode.Material.Value)));
                }
                if (triggerBarNode.ButtonMaterial.Value != null && !triggerBarNode.ButtonMaterial.Value.IsNull())
                {
                    children.Add(new Pair("ButtonMaterial", RenderGraphSynchronizer.Deref(triggerBarNode.ButtonMaterial.Value)));
                }
                if (triggerBarNode.ButtonMouseoverMaterial.Value != null && !triggerBarNode.ButtonMouseoverMaterial.Value.IsNull())
                {
                    children.Add(new Pair("ButtonMouseoverMaterial", RenderGraphSynchronizer.Deref(triggerBarNode.ButtonMouseoverMaterial.Value)));
                }
                if (triggerBarNode.ButtonMousedownMaterial.Value != null && !triggerBarNode.ButtonMousedownMaterial.Value.IsNull())
                {
                    children.Add(new Pair("ButtonMousedownMaterial", RenderGraphSynchronizer.Deref(triggerBarNode.ButtonMousedownMaterial.Value)));
                }

                System.Collections.Generic.List<INode> entry = new System.Collections.Generic.List<INode>();
                foreach (Reference r in (l as GroupNode).Children)
                {
                    if (null != r && r.IsVisual() && !r.IsNull())
                    {
                        entry.Add((INode)RenderGraphSynchronizer.Deref(r));
                    }
                }
                children.Add(new Pair("Children", entry));

                // process properties
                AddPropertiesChildren(l, children);
            }
            else if (l is Core.Overlay.ButtonNode)
            {
                Core.Overlay.ButtonNode triggerBarButtonNode = l as Core.Overlay.ButtonNode;

                if (triggerBarButtonNode.MousedownMaterial.Value != null && !triggerBarButtonNode.MousedownMaterial.Value.IsNull())
                {
                    children.Add(new Pair("MousedownMaterial", RenderGraphSynchronizer.Deref(triggerBarButtonNode.MousedownMaterial.Value)));
                }
                if (triggerBarButtonNode.MouseoverMaterial.Value != null && !triggerBarButtonNode.MouseoverMaterial.Value.IsNull())
                {
                    children.Add(new Pair("MouseoverMaterial", RenderGraphSynchronizer.Deref(triggerBarButtonNode.MouseoverMaterial.Value)));
                }
                if (triggerBarButtonNode.DisabledMaterial.Value != null && !triggerBarButtonNode.DisabledMaterial.Value.IsNull())
                {
                    children.Add(new Pair("DisabledMaterial", RenderGraphSynchronizer.Deref(triggerBarButtonNode.DisabledMaterial.Value)));
                }
                if (triggerBarButtonNode.Material.Value != null && !triggerBarButtonNode.Material.Value.IsNull())
                {
                    children.Add(new Pair("Material", RenderGraphSynchronizer.Deref(triggerBarButtonNode.Material.Value)));
                }

                System.Collections.Generic.List<INode> entry = new System.Collections.Generic.List<INode>();
                foreach (Reference r in (l as GroupNode).Children)
                {
                    if (null != r && r.IsVisual() && !r.IsNull())
                    {
                        entry.Add((INode)RenderGraphSynchronizer.Deref(r));
                    }
                }
                children.Add(new Pair("Children", entry));

                // process properties
                AddPropertiesChildren(l, children);
            }
            else if (l is Core.Overlay.WidgetNode)
            {
                Core.Overlay.WidgetNode widgetNode = l as Core.Overlay.WidgetNode;
                if (widgetNode.Material.Value != null && !widgetNode.Material.Value.IsNull())
                {
                    children.Add(new Pair("Material", RenderGraphSynchronizer.Deref(widgetNode.Material.Value)));
                }
                if (widgetNode.DisabledMaterial.Value != null && !widgetNode.DisabledMaterial.Value.IsNull())
                {
                    children.Add(new Pair("DisabledMaterial", RenderGraphSynchronizer.Deref(widgetNode.DisabledMaterial.Value)));
                }
                if (widgetNode.MouseoverMaterial.Value != null && !widgetNode.MouseoverMaterial.Value.IsNull())
                {
                    children.Add(new Pair("MouseoverMaterial", RenderGraphSynchronizer.Deref(widgetNode.MouseoverMaterial.Value)));
                }

                System.Collections.Generic.List<INode> entry = new System.Collections.Generic.List<INode>();
                foreach (Reference r in (l as GroupNode).Children)
                {
                    if (null != r && r.IsVisual() && !r.IsNull())
                    {
                        entry.Add((INode)RenderGraphSynchronizer.Deref(r));
                    }
                }
                children.Add(new Pair("Children", entry));

                // process properties
                AddPropertiesChildren(l, children);
            }
            else if (l is GroupNode)
            {
                System.Collections.Generic.List<INode> entry = new System.Collections.Generic.List<INode>();
                foreach (Reference r in (l as GroupNode).Children)
                {
                    if (null != r && r.IsVisual() && !r.IsNull())
                    {
                        entry.Add((INode)RenderGraphSynchronizer.Deref(r));
                    }
                }
                children.Add(new Pair("Children", entry));

                // process properties
                AddPropertiesChildren(l, children);
            }
            else if (l is ViewportNode)
            {
                ViewportNode viewportNode = l as ViewportNode;

                // Checks the property object, not its Value, for null before reading Value.
                if (viewportNode.BackgroundImageMaterial != null && !viewportNode.BackgroundImageMaterial.Value.IsNull())
                {
                    children.Add(new Pair("BackgroundImageMaterial", RenderGraphSynchronizer.Deref(viewportNode.BackgroundImageMaterial.Value)));
                }

                // process properties
                AddPropertiesChildren(l, children);
            }
            else
            {
                // get all referenced dag nodes
                // this, better than maintaining the above code by hand!

                System.Collections.Generic.IEnumerable<string> referenceFields = l.ReferenceProperties;
                // Only properties declared as Reference, ReferenceListProperty or
                // ReferenceProperty are followed; other types listed in ReferenceProperties are
                // skipped.
                foreach (string referenceProperty in referenceFields)
                {
                    PropertyInfo propInfo = l.GetType().GetProperty(referenceProperty);
                    if (propInfo.PropertyType == typeof(Reference))
                    {
                        Reference reference = (Reference)propInfo.GetValue(l, null);
                        if (reference != null && reference.IsVisual() && !reference.IsNull())
                        {
                            children.Add(new Pair(referenceProperty, RenderGraphSynchronizer.Deref(reference)));
                        }
                    }
                    else if (propInfo.PropertyType == typeof(ReferenceListProperty))
                    {
                        ReferenceListProperty referenceList = (ReferenceListProperty)propInfo.GetValue(l, null);
                        System.Collections.Generic.List<INode> entry = new System.Collections.Generic.List<INode>();
                        for (int i = 0; i < referenceList.Count; i++)
                        {
                            if (null != referenceList[i] && referenceList[i].IsVisual() && !referenceList[i].IsNull())
                            {
                                entry.Add((INode)RenderGraphSynchronizer.Deref(referenceList[i]));
                            }
                        }
                        if (entry.Count > 0)
                        {
                            children.Add(new Pair(referenceProperty, entry));
                        }
                    }
                    else if (propInfo.PropertyType == typeof(ReferenceProperty))
                    {
                        ReferenceProperty referenceProp = (ReferenceProperty)propInfo.GetValue(l, null);
                        if (null != referenceProp && null != referenceProp.Value &&
                            referenceProp.Value.IsVisual() && !referenceProp.Value.IsNull())
                        {
                            children.Add(new Pair(referenceProperty, RenderGraphSynchronizer.Deref(referenceProp.Value)));
                        }
                    }
                }
            }
            return children;
        }

        /// <summary>
        /// Entry point for one snapshot: a fresh dictionary per call means nodes are shared only
        /// within one build, never across snapshots.
        /// </summary>
        public static Node BuildDag(object root)
        {
            // ObjectPtrComparer keys the map by object identity, so two distinct scene objects
            // that compare equal by value still get separate Nodes.
            System.Collections.Generic.Dictionary<object, DagNode> objectDictionary =
                new System.Collections.Generic.Dictionary<object, DagNode>(new ObjectPtrComparer());

            // This is the dictionary for objectPointer to dagNodes
            return BuildDag(root, objectDictionary);
        }

        /// <summary>
        /// Each source object gets exactly one Node per build; a node reached through several
        /// parents is reused, so the snapshot is a graph, not a tree, and a cycle stops at the node
        /// already recorded.
        /// </summary>
        private static Node BuildDag(object root, System.Collections.Generic.Dictionary<object,DagNode> objdict)
        {
            if (root == null) throw new ArgumentNullException("root");

            // The following few lines ensure that the same Node object is associated with an INode (root)---
            // this is done by using the objdict (dictionary between actual and Dag objects constructed),
            if (objdict.ContainsKey(root)) return (Node)objdict[root];

            // Handle case of INode or Resource
            Node dagnode;
            if (root is INode)
            {
                dagnode = new Node(root as INode);
            }
            else
            {
                dagnode = new Node(root as Resource);
            }
            // The node is registered before its children are walked, so a child that points back
            // to this root finds it in objdict instead of recursing again.
            objdict.Add(root, dagnode);

            if (root is INode)
            {
                // create the children---symbol between parent and child is "auto-generated"
                Jalnetia.Core.Node node = (Jalnetia.Core.Node)root; // Cast as an internal Core node in order to gain access to all its fields

                //If this node is a visibility node and it's visible set to false, skip it
                Jalnetia.Core.Node visNode;
                // A hidden node returns null, and callers drop null children, so the whole branch
                // below it is left out. The node is recorded as null in objdict, so any later
                // reference to the same object in this build is dropped as well.
                if (node.TryGetExtendedPropertyByType(typeof(VisibilityNode), out visNode))
                {
                    VisibilityNode vis = visNode as VisibilityNode;
                    if (!(bool)vis.Visible)
                    {
                        objdict[root] = null;
                        return null;
                    }
                }

                ICollection children = getChildren(node);
                System.Diagnostics.Trace.Assert(null != children);
                foreach (Pair p in children)
                {
                    System.Diagnostics.Trace.Assert(null != p);
                    System.Diagnostics.Trace.Assert(null != p.first);

                    string fieldName = p.first as string;
                    if (p.second != null)
                    {
                        // A child entry is either a list of nodes (Children, SubMaterials,
                        // Properties) or a single INode or Resource; any other value type is
                        // ignored.
                        if (p.second is System.Collections.IList)
                        {
                            System.Collections.IList childNodes = p.second as System.Collections.IList;
                            System.Diagnostics.Trace.Assert(null != childNodes);

                            // Elements are cast to INode by foreach, so a list holding anything
                            // other than INode would throw here.
                            foreach (INode t in childNodes)
                            {
                                if (t != null)
                                {
                                    System.Diagnostics.Trace.Assert(null != t);
                                    Node c = BuildDag(t, objdict);
                                    if (null != c) dagnode.AddChild(fieldName, c);
                                }
                            }
                        }
                        else if (p.second is INode)
                        {
                            Node c = BuildDag(p.second as INode, objdict);
                            if (null != c) dagnode.AddChild(fieldName, c);
                        }
                        else if (p.second is Resource)
                        {
                            Node c = BuildDag(p.second as Resource, objdict);
                            if (null != c) dagnode.AddChild(fieldName, c);
                        }
                    }
                }
            }
            return dagnode;
        }
        #endregion Node static functions

        #region Properties
        /// <summary>
        /// Gets the CoreNode of this instance.
        /// </summary>
        public Jalnetia.Core.INode CoreNode
        {
            get { return this.Core as Jalnetia.Core.INode; }
        }

        /// <summary>
        /// Gets the CoreResource or this instance.
        /// </summary>
        public Jalnetia.Core.Resource CoreResource
        {
            get { return this.Core as Jalnetia.Core.Resource; }
        }

        /// <summary>
        /// Gets the Handle of this instance.
        /// </summary>
        public Handle Handle
        {
            get { return m_componentID; }
        }

        /// <summary>
        /// Gets the Type of this instance.
        /// </summary>
        public Type Type
        {
            get { return m_type; }
        }

        /// <summary>
        /// Gets or sets the VisualAge of this instance.
        /// </summary>
        public uint VisualAge
        {
            get { return m_visualAge; }
            set { m_visualAge = value; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Compares this instance to the specified object for equality.
        /// </summary>
        /// <param name="n">The Node to use in the comparison.</param>
        /// <returns><see langword="true"/> if the specified object
        /// matches this instance; otherwise, <see langword="false"/>
        /// </returns>
        public override bool Equals(Object n)
        {
            // Equality and hashing use only the handle, so Nodes built from the same scene object
            // in two snapshots compare equal; that is what lets successive snapshots be matched.
            if (n == null) return false;
            return Handle.Equals(((Node)n).Handle);
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            return Handle.GetHashCode();
        }

        /// <summary>
        /// Compares this instance to the specified object for placement order.
        /// </summary>
        /// <param name="obj">The object to compare with this instance.</param>
        /// <returns>Returns a value indicating the placement order of
        /// this instance and the specified object.</returns>
        public int CompareTo(Object obj)
        {
            // A non-Node argument throws InvalidCastException at the cast; only null reaches the
            // ArgumentException.
            Node compareNode = (Node)obj;

            if (compareNode != null)
            {
                // Ordering is by handle ID, consistent with Equals, so sorted child lists line up
                // between snapshots.
                return Handle.ID.CompareTo(compareNode.Handle.ID);
            }
            throw new ArgumentException("object is not a Node");
        }

        /// <summary>
        /// Trace this instance.
        /// </summary>
        public override void Trace()
        {
            System.Diagnostics.Trace.WriteLine("Node type=" + m_type + " id=" + m_componentID.ID);

            // Children are grouped per field name; each group maps child Node to a value, and only
            // the keys are traced.
            for (int i = 0; i < GetChildrenFields().Count; i++)
            {
                string fieldName = (string)GetChildrenFields().GetKey(i);
                SortedList fieldChildren = (SortedList)GetChildrenFields().GetByIndex(i);

                System.Diagnostics.Trace.Indent();
                System.Diagnostics.Trace.WriteLine("<" + fieldName + "> =");
                System.Diagnostics.Trace.WriteLine("[");
                System.Diagnostics.Trace.Indent();
                foreach (DictionaryEntry child in fieldChildren)
                {
                    Node n = child.Key as Node;
                    n.Trace();
                }
                System.Diagnostics.Trace.Unindent();
                System.Diagnostics.Trace.WriteLine("]");
                System.Diagnostics.Trace.Unindent();
            }
        }

        /// <summary>
        /// Produces a childless copy that shares Core and keeps the handle and type, but resets
        /// VisualAge to 0.
        /// </summary>
        public override DagNode CreateRight()
        {
            Node n = new Node(this.Handle, this.Type);
            n.SetCore(Core);
            return n;
        }
        #endregion Methods
    }
}
