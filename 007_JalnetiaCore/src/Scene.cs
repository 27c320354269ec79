/*
 * Keeps the nodes of one scene graph, each under a handle it receives when attached, along with a
 * root node built in the constructor, a route manager, a list of exposed nodes and a list of using
 * strings. Nodes enter through AttachNode, either directly or through the CreateNode overloads,
 * which build a node, attach it and may store a reference to it in a reference property.
 * DeleteNode clears references in both directions before DetatchNode removes the node. Paths are
 * resolved part by part along scene references, lazily by WalkPath or eagerly by FindNodeByPath,
 * and GetNodePaths builds paths upward through scene parents. Validate checks that reference
 * targets share the scene, runs a topological sort over scene-child edges to detect cycles, and
 * hands any remaining flags to each node that implements IValidate.
 */
using System;
using System.Collections.Generic;
using Jalnetia.Math;
using Jalnetia.Core.EventSystem;
using Jalnetia.Configuration;
using Jalnetia.Deployment;
using Jalnetia.RunStateSystem;

namespace Jalnetia.Core
{
    /// <summary>
    /// Implementing IValidate lets a caller check reference membership, acyclicity and per-node
    /// rules for the whole scene through one Validate call.
    /// </summary>
    public class Scene : IValidate
    {
        /// <summary>
        /// Run-state object given to the constructor; CreateRoot reads it to add the root's
        /// run-state dependency, so it must be set before CreateRoot runs.
        /// </summary>
        private IRunState runStateParent;
        private RootNode m_rootNode;
        /// <summary>
        /// Each attached node keyed by the handle AttachNode generated for it; FindNodeByNodeId
        /// looks up here, the Nodes, CompositeNodes and OrphanNodes iterators enumerate it, and
        /// DetatchNode removes by the node's handle.
        /// </summary>
        private Dictionary<Handle, Node> m_nodes = new Dictionary<Handle, Node>();
        /// <summary>
        /// Receives the Route objects built by AddRoute and RemoveRoute after both ends are checked
        /// to belong to this scene.
        /// </summary>
        private RouteManager m_routeManager = new RouteManager();
        /// <summary>
        /// Nodes marked by ExposeNode; as a plain list it relies on ExposeNode checking Contains to
        /// stay free of duplicates, and DetatchNode also removes a node from it.
        /// </summary>
        private List<Node> m_exposedNodes = new List<Node>();
        /// <summary>
        /// Backing list for Using and UsingAddRange; being a List, it keeps insertion order and
        /// does not filter duplicates.
        /// </summary>
        private List<string> usingSet = new List<string>();
        /// <summary>
        /// Read under a lock by VisualAge and advanced by InternalIncrementVisualAge; it starts at
        /// 1.
        /// </summary>
        private uint m_visualAge = 1;

        public Scene(IRunState runStateParent)
        {
            // Assigned before CreateRoot because CreateRoot adds this object to the root's
            // RunStateDependencies.
            this.runStateParent = runStateParent;
            CreateRoot();

        }

        private void CreateRoot()
        {
            m_rootNode = new RootNode();
            // The root goes through the normal attach path, so it gets a handle in m_nodes like
            // any other node and appears in Nodes and FindNodeByNodeId.
            this.AttachNode(m_rootNode);
            
            m_rootNode.RunStateDependencies += runStateParent;
           
        }

        public RootNode Root
        {
            get { return m_rootNode; }
        }

        /// <summary>
        /// Attaching is idempotent for this scene: a node already here returns early without a
        /// second handle, and a node owned by another scene is rejected. Otherwise the node's scene
        /// is set first, then a new handle is generated from the current AppDomain, used as the
        /// dictionary key and written back to the node.
        /// </summary>
        public void AttachNode(Node node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (node.Scene == this)
            {
                //Allready attached, return.
                return;
            }

            if (node.Scene != null)
            {
                throw new InvalidSceneMemberException("Cannot attach node to Scene as it already attached to another scene.");
            }

            node.SetScene(this);

            Handle handle = Handle.GenerateNewHandle(AppDomain.CurrentDomain);
            m_nodes.Add(handle, node);
            node.SetHandle(handle);
        }

        /// <summary>
        /// Mirrors AttachNode: a node with no scene counts as already detached and is ignored, a
        /// node from another scene is rejected, and the root can never be detached. Removal drops
        /// the handle entry and any exposure, then clears the node's scene, so AttachNode will
        /// accept the node again afterwards.
        /// </summary>
        public void DetatchNode(Node node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (node.Scene == null)
                return; // detached already

            if (node.Scene != this)
            {
                throw new InvalidSceneMemberException("Cannot detach from scene, as it is not a member of that scene.");
            }

            if (node.Equals(m_rootNode))
            {
                throw new ArgumentException("Cannot detach Root");
            }

            m_nodes.Remove(node.Handle);
            m_exposedNodes.Remove(node);
            node.SetScene(null);
        }

        /// <summary>
        /// Builds a node from a type reference through TypeLoader, names it, attaches it and
        /// returns it. A type name not ending in Node gets that suffix appended while the assembly
        /// name is kept, so Transform resolves to TransformNode while TransformNode is used as
        /// given. The name is assigned even when null or empty, unlike the Type-based overload.
        /// </summary>
        public Node CreateNode(TypeReference typeRef, string name)
        {
            if (typeRef == null)
            {
                throw new ArgumentNullException("typeRef");
            }

            if (!typeRef.TypeName.EndsWith("Node"))
            {
                typeRef = new TypeReference(typeRef.TypeName + "Node", typeRef.AssemblyName);
            }

            // The cast throws InvalidCastException when the created instance is not a Node.
            Node node = (Node)TypeLoader.CreateInstance(typeRef);
            node.Name = name;

            this.AttachNode(node);
            return node;
        }

        /// <summary>
        /// The TypeReference built from the type name alone still goes through the Node-suffix rule
        /// of the overload above.
        /// </summary>
        public Node CreateNode(string typeName, string name)
        {
            return this.CreateNode(new TypeReference(typeName), name);
        }

        /// <summary>
        /// Creates and attaches a node, sets its Id when one is given, then stores a scene
        /// reference to the node in the given property. The visual flag picks
        /// Reference.CreateVisualScene over Reference.CreateScene. A single-valued property must
        /// currently hold a null reference or NodeException is thrown; any other property gets the
        /// reference appended through Add.
        /// </summary>
        public Node CreateNode(IReferenceProperty property, bool visual, TypeReference typeRef, string name, string id)
        {
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }
            Node node = this.CreateNode(typeRef, name);

            if (id != null || id == "")
            {
                node.Id = id;
            }

            Reference refVal;
            if (visual)
            {
                refVal = Reference.CreateVisualScene(node);
            }
            else
            {
                refVal = Reference.CreateScene(node);
            }

            ISingleProperty single;
            single = property as ISingleProperty;
            if (single != null)
            {
                // The cast assumes the single property holds a Reference; Reference.IsNull then
                // decides whether the slot is free to take the new one.
                Reference reference = (Reference)single.Value;
                if (Reference.IsNull(reference))
                {
                    single.Value = refVal;
                }
                else
                {
                    throw new NodeException(string.Format("Reference Property not empty"));
                }
            }
            else
            {
                property.Add(refVal);
            }
            return node;
        }

        /// <summary>
        /// Uses the type name as the node name as well, stores a visual scene reference and sets no
        /// Id.
        /// </summary>
        public Node CreateNode(IReferenceProperty property, string typeName)
        {
            return this.CreateNode(property, true, new TypeReference(typeName), typeName, null);
        }

        /// <summary>
        /// Defaults to a null name, which the Type overload treats as no name, and to a reference
        /// carrying only ReferenceType.Visual.
        /// </summary>
        public Node CreateNode(IReferenceProperty property, Type type)
        {
            return this.CreateNode(property, type, null, new ReferenceType[] { ReferenceType.Visual });
        }

        /// <summary>
        /// Same as the previous overload with a caller-chosen name; the reference still carries
        /// only ReferenceType.Visual.
        /// </summary>
        public Node CreateNode(IReferenceProperty property, Type type, string name)
        {
            return this.CreateNode(property, type, name, new ReferenceType[] { ReferenceType.Visual });
        }

        /// <summary>
        /// Type-based counterpart of the reference-storing overload: the node is built through
        /// Activator, wrapped in a NodeReferenceValue with exactly the given reference types, and
        /// stored with the same rule, an empty slot for single properties and Add for any other
        /// property. No Id is set here.
        /// </summary>
        public Node CreateNode(IReferenceProperty property, Type type, string name, params ReferenceType[] referenceTypes)
        {
            Node node = this.CreateNode(type, name);
            Reference refVal = new NodeReferenceValue(node, referenceTypes);
            ISingleProperty single = property as ISingleProperty;
            if (single != null)
            {
                Reference reference = (Reference)single.Value;
                if (Reference.IsNull(reference))
                {
                    single.Value = refVal;
                }
                else
                {
                    throw new NodeException(string.Format("Reference Property not empty"));
                }
            }
            else
            {
                property.Add(refVal);
            }
            return node;
        }

        /// <summary>
        /// Passes an empty name, which the next overload treats the same as no name.
        /// </summary>
        public Node CreateNode(Type type)
        {
            return this.CreateNode(type, "");
        }

        /// <summary>
        /// Activator.CreateInstance needs a public parameterless constructor on the type, and the
        /// cast throws when the type is not a Node. Name is written only when non-empty, so
        /// otherwise the node keeps whatever name its constructor gave it.
        /// </summary>
        public Node CreateNode(Type type, string name)
        {
            Node node = null;
            node = (Node)Activator.CreateInstance(type);
            if (name != null && name != "")
            {
                node.Name = name;
            }

            this.AttachNode(node);
            return node;
        }

        /// <summary>
        /// Removes a node after cutting its links in both directions: first each reference property
        /// listed in ReferenceProperties is reset through reflection, then every incoming link is
        /// cleared on its source node, and finally the node is detached from the scene.
        /// </summary>
        public void DeleteNode(Node node)
        {
            //try to find and remove references to this node
            foreach (var refProp in node.ReferenceProperties)
            {
                // Each name in ReferenceProperties must match a public property of the node's
                // runtime type; only the three property types Reference, ReferenceListProperty and
                // ReferenceProperty are handled below, and a property of any other type is left as
                // it is.
                var propInfo = node.GetType().GetProperty(refProp);

                //one-ref property
                if (propInfo.PropertyType == typeof(Reference))
                {
                    // A plain Reference property is set to Reference.Null only when it is not
                    // already null, which skips a redundant setter call.
                    Reference val = (Reference)propInfo.GetValue(node, null);
                    if (!val.IsNull())
                    {
                        propInfo.SetValue(node, Reference.Null, null);
                    }
                }
                else if (propInfo.PropertyType == typeof(ReferenceListProperty)) //n-ref
                {
                    // List properties are emptied in place with Clear rather than replaced.
                    var property = (ReferenceListProperty)propInfo.GetValue(node, null);
                    property.Clear();
                }
                else if (propInfo.PropertyType == typeof(ReferenceProperty)) //n-ref
                {
                    // A ReferenceProperty keeps its wrapper object; only its Value is reset.
                    var property = (ReferenceProperty)propInfo.GetValue(node, null);
                    if (!property.Value.IsNull())
                    {
                        property.Value = Reference.Null;
                    }
                }
            }
            
            //The rest of the references that points to us...
            while (true)
            {
                // A new enumerator is taken on each pass and only its first link is used, so
                // IncomingLinks is never enumerated across a change; the loop ends when no link is
                // left, which relies on the clearing below removing that link.
                IEnumerator<Link> incEnum = node.IncomingLinks.GetEnumerator();
                if (!incEnum.MoveNext())
                {
                    break;
                }

                Link incRs = incEnum.Current;
                // The link names the node that holds the reference and the property on it, which
                // is looked up by name and cast to a reference property.
                var srcNodeRefProp = (IReferenceProperty)incRs.SourceNode.GetPropertyByName(incRs.SourceProperty);

                // List-style properties drop the link's Target reference; any other property is
                // treated as single-valued and its value set to Reference.Null.
                if (srcNodeRefProp is IList<Reference>)
                {
                    ((IList<Reference>)srcNodeRefProp).Remove(incRs.Target);

                }
                else
                {
                    ((ISingleProperty)srcNodeRefProp).Value = Reference.Null;
                }
            }

            //finaly remove this node
            this.DetatchNode(node);
        }

        public void RemoveReference(Link l)
        {
        }

        public void AddReference(Node fromNode, string propertyName, Reference r)
        {
            if (fromNode == null)
            {
                throw new ArgumentNullException("fromNode");
            }

            if (r == null)
            {
                throw new ArgumentNullException("r");
            }

            if (fromNode.Scene != this)
            {
                throw new ArgumentException("fromNode is not member of this Graph.", "fromNode");
            }

            if (r.Target is Node && ((Node)r.Target).Scene != this)
            {
                throw new ArgumentException("target node is not member of this Graph.", "r");
            }

            throw new NotImplementedException("InsertReference not implemented");
        }

        public void InsertReference(Node fromNode, string propertyName, int index, Reference r)
        {
            if (fromNode == null)
            {
                throw new ArgumentNullException("fromNode");
            }

            if (r == null)
            {
                throw new ArgumentNullException("r");
            }

            if (fromNode.Scene != this)
            {
                throw new ArgumentException("fromNode is not member of this Graph.", "fromNode");
            }

            if (r.Target is Node && ((Node)r.Target).Scene != this)
            {
                throw new ArgumentException("target node is not member of this Graph.", "r");
            }

            throw new NotImplementedException("InsertReference not implemented");
        }

        /// <summary>
        /// After the null and membership checks, the named property is read by reflection. A
        /// property holding a Reference is overwritten and index is ignored; a
        /// ReferenceListProperty has its entry at index replaced; any other value, a null value
        /// included, throws NotSupportedException.
        /// </summary>
        public void ReplaceReference(Node fromNode, string propertyName, int index, Reference r)
        {
            if (fromNode == null)
            {
                throw new ArgumentNullException("fromNode");
            }

            if (r == null)
            {
                throw new ArgumentNullException("r");
            }

            if (fromNode.Scene != this)
            {
                throw new ArgumentException("fromNode is not member of this Graph.", "fromNode");
            }

            // A target that is not a Node skips the membership check.
            if (r.Target is Node && ((Node)r.Target).Scene != this)
            {
                throw new ArgumentException("target node is not member of this Graph.", "r");
            }

            // propertyName must name a public property on the runtime type of fromNode.
            System.Reflection.PropertyInfo propInfo = fromNode.GetType().GetProperty(propertyName);
            object value = propInfo.GetValue(fromNode, null);
            if (value is Reference)
            {
                //replace single reference
                propInfo.SetValue(fromNode, r, null);
            }
            else if (value is ReferenceListProperty)
            {
                //replace in list
                ReferenceListProperty refListProp = (ReferenceListProperty)value;
                refListProp[index] = r;
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// No scene checks apply here: the reference is built straight from the proxy and the given
        /// types.
        /// </summary>
        public Reference CreateReference(NodeProxy target, params ReferenceType[] refTypes)
        {
            return new NodeProxyReferenceValue(target, refTypes);
        }

        /// <summary>
        /// Picks the reference form from where the target lives: Reference.Null for a node in no
        /// scene, a direct NodeReferenceValue for a node in this scene, and otherwise a reference
        /// to a NodeProxy from NodeProxyManager. A scene-typed reference to a node in another scene
        /// throws SceneException, so only other reference types cross scene borders.
        /// </summary>
        public Reference CreateReference(Node target, params ReferenceType[] refTypes)
        {
            if (target.Scene == null)
            {
                //no need for reference
                return Reference.Null;
            }
            else if (target.Scene == this)
            {
                //Node is in same node, create normal lightweght reference
                return new NodeReferenceValue(target, refTypes);
            }
            else
            {
                //create NodeProxy
                Reference tmpRefVal = new NodeReferenceValue(target, refTypes);
                // The temporary NodeReferenceValue exists to test the requested types with IsScene
                // and then to serve as the type template for CreateWithSameTypes.
                if (tmpRefVal.IsScene())
                {
                    throw new SceneException("Cannot create scene reference to other scene.");
                }
                // The proxy comes from the shared NodeProxyManager instance for this target and
                // this scene rather than being built here.
                NodeProxy proxy = NodeProxyManager.Instance.GetOrCreateProxy(target, this);
                Reference result = Reference.CreateWithSameTypes(proxy, tmpRefVal);
                return result;
            }
        }

        /// <summary>
        /// Dispatch is on the runtime type, and a NodeProxy is unwrapped to its node first, so a
        /// proxy whose node lives in this scene yields a direct NodeReferenceValue. Any other
        /// IReferenceObject throws NotSupportedException.
        /// </summary>
        public Reference CreateReference(IReferenceObject target, params ReferenceType[] refTypes)
        {
            // Both branches call the Node overload and pass on the refTypes given to this
            // method.
            if (target is NodeProxy)
            {
                return CreateReference(((NodeProxy)target).GetNode(), refTypes);
            }
            else if (target is Node)
            {
                return CreateReference((Node)target, refTypes);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        public void RemoveReference(Node fromNode, string propertyName, int index)
        {
            if (fromNode == null)
            {
                throw new ArgumentNullException("fromNode");
            }

            throw new NotImplementedException("InsertReference not implemented");
        }

        /// <summary>
        /// Both ends must be non-null members of this scene; the property names are handed on
        /// unchecked in a new Route to the route manager.
        /// </summary>
        public void AddRoute(Node fromNode, string fromPropertyName, Node toNode, string toPropertyName)
        {
            if (fromNode == null)
            {
                throw new ArgumentNullException("fromNode");
            }

            if (toNode == null)
            {
                throw new ArgumentNullException("toNode");
            }

            if (fromNode.Scene != this)
            {
                throw new ArgumentException("fromNode is not member of this Graph.", "fromNode");
            }

            if (toNode.Scene != this)
            {
                throw new ArgumentException("toNode is not member of this Graph.", "toNode");
            }

            m_routeManager.AddRoute(new Route(fromNode, fromPropertyName, toNode, toPropertyName));
        }

        /// <summary>
        /// A new Route with the same four values is handed to the route manager, so removal depends
        /// on how RouteManager matches routes, not on object identity.
        /// </summary>
        public void RemoveRoute(Node fromNode, string fromPropertyName, Node toNode, string toPropertyName)
        {
            if (fromNode == null)
            {
                throw new ArgumentNullException("fromNode");
            }

            if (toNode == null)
            {
                throw new ArgumentNullException("toNode");
            }

            if (fromNode.Scene != this)
            {
                throw new ArgumentException("fromNode is not member of this Graph.", "fromNode");
            }

            if (toNode.Scene != this)
            {
                throw new ArgumentException("toNode is not member of this Graph.", "toNode");
            }

            m_routeManager.RemoveRoute(new Route(fromNode, fromPropertyName, toNode, toPropertyName));
        }

        /// <summary>
        /// Linear scan over all nodes comparing each node's Id with the given one; the first match
        /// in dictionary enumeration order is returned, and null when nothing matches.
        /// </summary>
        public Node FindNodeById(string id)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            foreach (Node node in m_nodes.Values)
            {
                if (node.Id.Equals(id))
                {
                    return node;
                }
            }

            return null;
        }

        [CLSCompliant(false)]
        public Node FindNodeByNodeId(Handle id)
        {
            Node result;
            if (m_nodes.TryGetValue(id, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Lazy iterator over m_nodes; attaching or detaching while a caller is still enumerating
        /// makes the dictionary enumerator throw InvalidOperationException.
        /// </summary>
        public IEnumerable<Node> Nodes
        {
            get
            {
                foreach (Node n in m_nodes.Values)
                {
                    yield return n;
                }
            }
        }

        /// <summary>
        /// Keeps only nodes that are CompositeNode instances, subclasses included.
        /// </summary>
        public IEnumerable<CompositeNode> CompositeNodes
        {
            get
            {
                foreach (Node n in m_nodes.Values)
                {
                    if (n is CompositeNode)
                    {
                        yield return n as CompositeNode;
                    }
                }
            }
        }

        /// <summary>
        /// Nodes for which HasSceneParent is false; TopologicalSort seeds its queue from these.
        /// </summary>
        public IEnumerable<Node> OrphanNodes
        {
            get
            {
                foreach (Node n in m_nodes.Values)
                {
                    if (!n.HasSceneParent())
                    {
                        yield return n;
                    }
                }
            }
        }

        /// <summary>
        /// Yields only the targets of the root's scene-typed references, skipping other reference
        /// types; a leading Name part of a path with no starting node is matched against these.
        /// </summary>
        public IEnumerable<Node> RootChildrenNodes
        {
            get
            {
                foreach (Reference r in m_rootNode.AllReferences)
                {
                    if (r.IsScene())
                    {
                        yield return (Node)r.Target;
                    }
                }
            }
        }

        /// <summary>
        /// The iterator wrapper means callers get an enumeration they cannot cast back to the list
        /// and change.
        /// </summary>
        public IEnumerable<Node> ExposedNodes
        {
            get
            {
                foreach (Node node in m_exposedNodes)
                {
                    yield return node;
                }
            }
        }

        /// <summary>
        /// Returns whether the node was already exposed before the call, so false means it was just
        /// added; either way it is exposed afterwards.
        /// </summary>
        public bool ExposeNode(Node node)
        {
            if (node.Scene != this)
            {
                throw new ArgumentException("Node do not belong to this scene", "node");
            }

            bool isExposed = m_exposedNodes.Contains(node);

            if (isExposed)
            {
                return true;
            }
            else
            {
                m_exposedNodes.Add(node);
                return false;
            }
        }

        /// <summary>
        /// Returns whether the node had been exposed; after the call it is not exposed in any case.
        /// </summary>
        public bool UnexposeNode(Node node)
        {
            if (node.Scene != this)
            {
                throw new ArgumentException("Node do not belong to this scene", "node");
            }

            bool isExposed = m_exposedNodes.Contains(node);
            m_exposedNodes.Remove(node);

            return isExposed;
        }

        /// <summary>
        /// Throws for a node of another scene instead of returning false.
        /// </summary>
        public bool IsNodeExposed(Node node)
        {
            if (node.Scene != this)
            {
                throw new ArgumentException("Node do not belong to this scene", "node");
            }

            return this.m_exposedNodes.Contains(node);
        }
        
        /// <summary>
        /// Returns the first scene-typed reference target of parent whose Name equals name, in the
        /// order AllReferences yields them, or null if none matches.
        /// </summary>
        private Node findSceneChildByName(Node parent, string name)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            foreach (Reference c in parent.AllReferences)
            {
                if (c.IsScene() && ((Node)c.Target).Name.Equals(name))
                {
                    return (Node)c.Target;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches only the direct scene children of the root, which is where a Name part resolves
        /// when the walk has no current node.
        /// </summary>
        private Node findRootByName(string name)
        {
            foreach (Node root in RootChildrenNodes)
            {
                if (root.Name.Equals(name))
                {
                    return root;
                }
            }

            return null;
        }

        /// <summary>
        /// Requires an absolute path and walks it with no starting node, returning every node
        /// visited, in order.
        /// </summary>
        public List<Node> NodeListFromAbsoluteNodePath(NodePath np)
        {
            if (np.Relative)
            {
                throw new ArgumentException("NodePath is not absolute");
            }

            return this.NodeListFromNodePath(np, null);
        }
        
        //Traverses a path but returns a list of nodes for each "step" of the path.
        public List<Node> NodeListFromNodePath(NodePath np, Node relativeNode)
        {
            IEnumerable<Node> walker = WalkPath(np, relativeNode);
            List<Node> result = new List<Node>();
            foreach (Node item in walker)
            {
                result.Add(item);
            }
            return result;
        }

        //Walks a path given by a relativeNode, returns a enumeraible so that we can step through it...
        public IEnumerable<Node> WalkPath(NodePath np)
        {
            if (np.Relative)
            {
                throw new ArgumentException("NodePath is not absolute");
            }

            return this.WalkPath(np, null);
        }

        /// <summary>
        /// Resolves a path part by part from relativeNode and yields each node reached. As an
        /// iterator it runs nothing until enumerated, and the nodes before a failing part have
        /// already been yielded when the exception arrives. Parent parts take the first or the
        /// first matching scene parent, Id searches the whole scene, Name searches scene children,
        /// and Property follows a scene reference in a single property or, with the following Index
        /// part, in a list.
        /// </summary>
        public IEnumerable<Node> WalkPath(NodePath np, Node relativeNode)
        {
            Node currentNode = relativeNode;
            NodePathPart[] parts = np.PathParts();
            for (int p = 0; p < parts.Length; p++)
            {
                NodePathPart part = parts[p];
                // The lookahead lets a list Property part consume the Index part that follows it.
                NodePathPart nextPart = (p + 1 < parts.Length) ? parts[p + 1] : null;

                switch (part.Type)
                {
                    case NodePathPart.PartType.AnyParent:
                        if (currentNode == null)
                        {
                            throw new NodeNotFoundNodePathException(np.ToString());
                        }

                        // AnyParent takes whichever scene parent SceneParents yields first, so a
                        // node with several parents always goes to that one.
                        IEnumerator<Node> enumerator = currentNode.SceneParents.GetEnumerator();
                        if (!enumerator.MoveNext())
                        {
                            throw new NodeNotFoundNodePathException(np.ToString());
                        }
                        currentNode = enumerator.Current;
                        yield return currentNode;
                        break;

                    case NodePathPart.PartType.NamedParent:
                        if (currentNode == null)
                        {
                            throw new NodeNotFoundNodePathException(np.ToString());
                        }

                        // The flag is needed because break only leaves the foreach; it tells
                        // whether any parent matched.
                        bool found = false;
                        foreach (Node parent in currentNode.SceneParents)
                        {
                            if (parent.Name.Equals(part.Value))
                            {
                                currentNode = parent;
                                yield return currentNode;
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            throw new NodeNotFoundNodePathException(np.ToString());
                        }

                        break;

                    case NodePathPart.PartType.Id:
                        // Id parts ignore the current node and search the whole scene, so an Id
                        // part can restart the walk anywhere.
                        currentNode = FindNodeById(part.Value);
                        if (currentNode == null)
                        {
                            throw new NodeNotFoundNodePathException(np.ToString());
                        }

                        yield return currentNode;

                        break;

                    case NodePathPart.PartType.Index:
                        // An Index part is valid only right after a list Property part, which
                        // skips it by advancing p; reaching one here means it stands on its own.
                        throw new SyntaxErrorNodePathException();

                    case NodePathPart.PartType.Name:
                        Node child;
                        if (currentNode == null)
                        {
                            // With no current node, a name is looked up among the root's scene
                            // children.
                            child = findRootByName(part.Value);
                        }
                        else
                        {
                            child = findSceneChildByName(currentNode, part.Value);
                        }

                        if (child == null)
                        {
                            throw new NodeNotFoundNodePathException(string.Format("Path path child named \"{0}\" not found in path \"{1}\"", part.Value, np.ToString()));
                        }

                        currentNode = child;

                        yield return currentNode;
                        break;

                    case NodePathPart.PartType.Property:
                        if (currentNode == null)
                        {
                            throw new SyntaxErrorNodePathException();
                        }

                        IProperty property;
                        try
                        {
                            // A missing property becomes a path syntax error, with the original
                            // exception kept as the inner one.
                            property = currentNode.GetPropertyByName(part.Value);
                        }
                        catch (PropertyNotFoundNodeException e)
                        {
                            throw new SyntaxErrorNodePathException("No such property", e);
                        }

                        if (property != null && property is ISingleProperty<Reference>)
                        {
                            Reference r = (property as ISingleProperty<Reference>).Value;
                            // Only non-null, scene-typed references can be followed; anything else
                            // counts as the node not being found.
                            if (r.IsNull() || !r.IsScene())
                            {
                                throw new NodeNotFoundNodePathException(np.ToString());
                            }

                            currentNode = (Node)r.Target;
                            yield return currentNode;
                        }
                        else if (property != null && property is IList<Reference>)
                        {
                            if (nextPart == null || nextPart.Type != NodePathPart.PartType.Index)
                            {
                                throw new SyntaxErrorNodePathException();
                            }

                            IList<Reference> rl = (property as IList<Reference>);
                            // The index text is parsed with the invariant culture, so a Property
                            // part followed by an Index part with value "2" reads rl[2];
                            // non-numeric text makes Int32.Parse throw FormatException.
                            Reference r = rl[Int32.Parse(nextPart.Value, System.Globalization.CultureInfo.InvariantCulture)];
                            if (r.IsNull() || !r.IsScene())
                            {
                                throw new NodeNotFoundNodePathException(np.ToString());
                            }

                            currentNode = (Node)r.Target;
                            yield return currentNode;
                            // Skips the consumed Index part, so together with the loop increment
                            // both parts are passed.
                            p++;
                        }
                        else
                        {
                            throw new SyntaxErrorNodePathException();
                        }

                        break;

                    case NodePathPart.PartType.Root:
                        // A Root part jumps to the scene root from anywhere in the path.
                        currentNode = m_rootNode;
                        yield return currentNode;
                        break;

                    default:
                        throw new System.ComponentModel.InvalidEnumArgumentException();
                }
            }
        }

        /// <summary>
        /// Follows the same rules as WalkPath but runs eagerly and returns only the final node. The
        /// two switch statements carry the same cases, so a change to path rules needs making in
        /// both.
        /// </summary>
        public Node FindNodeByPath(NodePath np, Node relativeNode)
        {
            Node currentNode = relativeNode;
            NodePathPart[] parts = np.PathParts();
            for (int p = 0; p < parts.Length; p++)
            {
                NodePathPart part = parts[p];
                NodePathPart nextPart = (p + 1 < parts.Length) ? parts[p + 1] : null;
                switch (part.Type)
                {
                    case NodePathPart.PartType.AnyParent:
                        if (currentNode == null)
                        {
                            throw new NodeNotFoundNodePathException(np.ToString());
                        }

                        IEnumerator<Node> enumerator = currentNode.SceneParents.GetEnumerator();
                        if (!enumerator.MoveNext())
                        {
                            throw new NodeNotFoundNodePathException(np.ToString());
                        }
                        currentNode = enumerator.Current;
                        break;

                    case NodePathPart.PartType.NamedParent:
                        if (currentNode == null)
                        {
                            throw new NodeNotFoundNodePathException(np.ToString());
                        }

                        bool found = false;
                        foreach (Node parent in currentNode.SceneParents)
                        {
                            if (parent.Name.Equals(part.Value))
                            {
                                currentNode = parent;
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            throw new NodeNotFoundNodePathException(np.ToString());
                        }

                        break;

                    case NodePathPart.PartType.Id:
                        currentNode = FindNodeById(part.Value);
                        if (currentNode == null)
                        {
                            throw new NodeNotFoundNodePathException(np.ToString());
                        }

                        break;

                    case NodePathPart.PartType.Index:
                        throw new SyntaxErrorNodePathException();

                    case NodePathPart.PartType.Name:
                        Node child;
                        if (currentNode == null)
                        {
                            child = findRootByName(part.Value);
                        }
                        else
                        {
                            child = findSceneChildByName(currentNode, part.Value);
                        }

                        if (child == null)
                        {
                            throw new NodeNotFoundNodePathException(string.Format("Path path child named \"{0}\" not found in path \"{1}\"", part.Value, np.ToString()));
                        }

                        currentNode = child;

                        break;

                    case NodePathPart.PartType.Property:
                        if (currentNode == null)
                        {
                            throw new SyntaxErrorNodePathException();
                        }

                        IProperty property;
                        try
                        {
                            property = currentNode.GetPropertyByName(part.Value);
                        }
                        catch (PropertyNotFoundNodeException e)
                        {
                            throw new SyntaxErrorNodePathException("No such property", e);
                        }

                        if (property != null && property is ISingleProperty<Reference>)
                        {
                            Reference r = (property as ISingleProperty<Reference>).Value;
                            if (r.IsNull() || !r.IsScene())
                            {
                                throw new NodeNotFoundNodePathException(np.ToString());
                            }

                            currentNode = (Node)r.Target;
                        }
                        else if (property != null && property is IList<Reference>)
                        {
                            if (nextPart == null || nextPart.Type != NodePathPart.PartType.Index)
                            {
                                throw new SyntaxErrorNodePathException();
                            }

                            IList<Reference> rl = (property as IList<Reference>);
                            Reference r = rl[Int32.Parse(nextPart.Value, System.Globalization.CultureInfo.InvariantCulture)];
                            if (r.IsNull() || !r.IsScene())
                            {
                                throw new NodeNotFoundNodePathException(np.ToString());
                            }

                            currentNode = (Node)r.Target;
                            // Consumes the Index part, as in WalkPath.
                            p++;
                        }
                        else
                        {
                            throw new SyntaxErrorNodePathException();
                        }

                        break;

                    case NodePathPart.PartType.Root:
                        currentNode = m_rootNode;
                        break;

                    default:
                        throw new System.ComponentModel.InvalidEnumArgumentException();
                }
            }
            // For a path with no parts the loop does not run and relativeNode comes back
            // unchanged, null included.
            return currentNode;
        }

        /// <summary>
        /// Parses the string into a NodePath and resolves it from relativeNode.
        /// </summary>
        public Node FindNodeByPath(string path, Node relativeNode)
        {
            return this.FindNodeByPath(new NodePath(path), relativeNode);
        }

        /// <summary>
        /// Goes through the NodePath overload below, which starts at Root.
        /// </summary>
        public Node FindNodeByPath(string path)
        {
            return this.FindNodeByPath(new NodePath(path));
        }

        public Node FindNodeByPath(NodePath np)
        {
            // Starting from the root rather than from null means a leading Name part goes through
            // findSceneChildByName on the root, which searches the same scene references as
            // findRootByName.
            return FindNodeByPath(np, Root);
        }

        /// <summary>
        /// Emits a Root part for the scene root and a Name part for every other node, so the nodes
        /// root, A, B give the parts Root, Name A, Name B.
        /// </summary>
        public NodePath NodePathFromNodelist(IEnumerable<Node> nodes)
        {
            List<NodePathPart> parts = new List<NodePathPart>();
            foreach (Node node in nodes)
            {
                if (node == m_rootNode)
                {
                    parts.Add(new NodePathPart(NodePathPart.PartType.Root));
                }
                else
                {
                    //HACK: always use name...
                    NodePathPart part = new NodePathPart(NodePathPart.PartType.Name, node.Name);
                    parts.Add(part);
                }
            }

            return new NodePath(parts.ToArray());
        }

        //Helper class for travel the tree while bulding NodePaths
        private class NodeTravelInfo
        {
            /// <summary>
            /// Stack of nodes from the start node up to the one being visited; GetNodePathsRaw
            /// pushes on entry and pops before returning, so one instance serves the whole
            /// recursion.
            /// </summary>
            public List<Node> CurrentPath = new List<Node>();
        }

        //Helper method to get all node paths that leads to a node
        public List<NodePath> GetNodePaths(Node node)
        {
            // Starts with an empty stack; the result holds one path for each chain of scene
            // parents from the node up to a node with no scene parent.
            return GetNodePathsRaw(node, new NodeTravelInfo());
        }

        //Recursive function that builds the NodePaths...
        private List<NodePath> GetNodePathsRaw(Node node, NodeTravelInfo travelInfo)
        {
            // When the node has no scene parents, the stack reversed runs from the topmost
            // ancestor down to the start node and becomes one path; for C under B under A, the
            // stack C, B, A gives the path A, B, C.
            travelInfo.CurrentPath.Add(node);

            List<NodePath> result = new List<NodePath>();

            // This enumerator only tests whether a parent exists; the loop below takes a new one
            // so it begins again at the first parent.
            IEnumerator<Node> sceneParents = node.SceneParents.GetEnumerator();

            if (!sceneParents.MoveNext())
            {
                List<Node> path = new List<Node>(travelInfo.CurrentPath);
                path.Reverse();
                result.Add(NodePathFromNodelist(path));
            }
            else
            {
                sceneParents = node.SceneParents.GetEnumerator();
                while (sceneParents.MoveNext())
                {
                    // A node reachable through several parents yields one path per route, and
                    // recursion depth grows with the number of ancestor levels; the scene parents
                    // have to be acyclic, which Validate with the Dag flag checks.
                    result.AddRange(GetNodePathsRaw(sceneParents.Current, travelInfo));
                }
            }
            // Popping before returning restores the stack for the caller's next parent.
            travelInfo.CurrentPath.RemoveAt(travelInfo.CurrentPath.Count - 1);
            return result;
        }

        /// <summary>
        /// Checks a proposed Id without storing anything: an empty Id is always accepted, and a
        /// non-empty one throws IdAlreadyExistsException when a different node in this scene
        /// already holds it, while a node setting its own current Id passes.
        /// </summary>
        internal void NodeIdChange(Node node, string newId)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (newId == null)
            {
                throw new ArgumentNullException("newId");
            }

            if (newId.Length == 0)
            {
                return;
            }

            Node existing = this.FindNodeById(newId);

            if (existing != null && existing != node)
            {
                throw new IdAlreadyExistsException(string.Format("Another node with Id {0} already existed when trying to change from old Id {1}. Multiple nodes with same Id is not allowed within a scene.", newId, node.Id));
            }
        }

        /// <summary>
        /// Hands out the live list typed as a collection, so callers can add or remove entries
        /// directly.
        /// </summary>
        public ICollection<string> Using
        {
            get
            {
                return this.usingSet;
            }
        }

        /// <summary>
        /// Appends in order without removing duplicates.
        /// </summary>
        public void UsingAddRange(IEnumerable<string> ul)
        {
            this.usingSet.AddRange(ul);
        }

        /// <summary>
        /// Writes the scene type and then each node's trace, one indent level deeper, in dictionary
        /// order rather than tree order.
        /// </summary>
        public void Trace()
        {
            // The doubled braces are format escapes that print one literal opening brace.
            System.Diagnostics.Trace.WriteLine(string.Format("Scene Type={0} {{", this.GetType().ToString()));
            System.Diagnostics.Trace.WriteLine("All Nodes (no order):");
            System.Diagnostics.Trace.Indent();
            foreach (Node n in Nodes)
            {
                n.Trace(true, false);
            }

            System.Diagnostics.Trace.Unindent();
            System.Diagnostics.Trace.WriteLine("}");
        }

        /// <summary>
        /// The path must contain exactly one dot: the text before it is a node path resolved from
        /// relativeNode and the text after it a property name, so "X.Color" sets Color on the node
        /// at X. Any further dot, such as one in a node name, makes the split give more than two
        /// parts and throws.
        /// </summary>
        public void SetProperty(Node relativeNode, string propertyPath, object value)
        {
            if (propertyPath == null)
            {
                throw new ArgumentNullException("propertyPath");
            }

            string[] parts = propertyPath.Split('.');
            if (parts.Length != 2)
            {
                throw new ArgumentException("Property path must include only one '.'");
            }

            NodePath path = new NodePath(parts[0]);
            Node n = FindNodeByPath(path, relativeNode);
            n.SetPropertyByName(parts[1], value);
        }

        public void SetProperty(string propertyPath, object value)
        {
            // Passes a null relative node, so resolution starts with no current node rather than
            // at Root as FindNodeByPath(string) does.
            this.SetProperty(null, propertyPath, value);
        }

        internal uint VisualAge
        {
            get
            {
                uint result;
                // The read happens under a lock on the scene object itself.
                lock (this)
                {
                    result = m_visualAge;
                }
                
                return result;
            }
        }

        // ONLY input modules can call this method as it's assumed visual age is incremented only once per frame
        internal void InternalIncrementVisualAge()
        {
            // uint arithmetic is unchecked by default, so the count goes back to 0 after its
            // maximum value.
            m_visualAge++;
        }

        /// <summary>
        /// Gets a proxy for a node, if needed this method will automaticly create a proxy.
        /// </summary>
        /// <param name="nodeInAnyScene">node to get proxy for (or just a node)</param>
        /// <returns></returns>
        public NodeProxy GetOrCreateProxy(Node nodeInAnyScene)
        {
            // This is the same NodeProxyManager call that CreateReference makes for cross-scene
            // targets, so both routes get proxies from one manager.
            return NodeProxyManager.Instance.GetOrCreateProxy(nodeInAnyScene, this);
        }

        /// <summary>
        /// Gets a proxy in a node from a nodepath. If the node is not preset in current scene a new proxy will automaticly be created.
        /// </summary>
        /// <param name="scene">scene to search for nodepath and create proxy in</param>
        /// <param name="nodepath">path in any scene.</param>
        /// <returns></returns>
        public NodeProxy GetOrCreateProxy(Scene scene, string nodepath)
        {
            // The path is resolved from the Root of the scene passed in, which may differ from
            // this one, while the proxy is requested for this scene.
            Node node = scene.FindNodeByPath(nodepath);
            return GetOrCreateProxy(node);
        }

        #region Advanced Stuff


        /// <summary>
        /// Postmultiply the world/model/local transform matrix with an input matrix
        /// </summary>
        /// <param name="matrix">Input matrix to be post multiplied to the world matrix</param>
        /// <returns>input matrix times world matrix</returns>
        private static Matrix4 PostMultiplyWithModelMatrix(Matrix4 matrix, Node node)
        {
            // Only nodes implementing ITransform contribute; any other node passes the matrix
            // through unchanged.
            ITransform itr = node as ITransform;
            if (itr != null)
            {
                // The accumulated matrix stays on the left and the node's transform goes on the
                // right.
                return matrix * itr.Transform.ToMatrix4();
            }
            else
            {
                return matrix;
            }
        }

        /// <summary>
        /// Create a world matrix from an enumeration of nodes.
        /// </summary>
        public static Matrix4 WorldMatrixFromNodePath(IEnumerable<Node> nodeList)
        {
            if (nodeList == null)
            {
                throw new ArgumentNullException("nodeList");
            }
            // Starting from identity makes an empty sequence give Identity; for nodes root, A, B
            // this builds Identity times TA times TB, skipping nodes without a transform, so the
            // order of the sequence matters.
            Matrix4 currentMatrix = Matrix4.Identity;

            foreach (Node node in nodeList)
            {
                currentMatrix = PostMultiplyWithModelMatrix(currentMatrix, node);
            }
            return currentMatrix;
        }

        /// <summary>
        ///     Create inverse world matrix from node path.
        /// </summary>
        /// <param name="nodeList">enumeration of node from.</param>
        /// <returns>world matrix</returns>
        public static Matrix4 InverseWorldMatrixFromNodePath(IEnumerable<Node> nodeList)
        {
            if (nodeList == null)
            {
                throw new ArgumentNullException("nodeList");
            }
            
            // Inverts the composed world matrix; how a singular matrix is handled is up to
            // Matrix4.Inverse.
            return Matrix4.Inverse(WorldMatrixFromNodePath(nodeList));
        }

        #endregion

                #region IValidate Members

        /// <summary>
        /// Runs the reference and cycle checks on the scene itself, then, when flags other than Dag
        /// remain, asks each node that implements IValidate to validate with them and merges their
        /// errors into one result.
        /// </summary>
        public ValidationResult Validate(ValidateTypes validateFlags)
        {
            ValidationResult result = new ValidationResult();

            if ((validateFlags & ValidateTypes.ReferenceProperties) != 0)
            {
                ValidateReferences(result);
            }

            if ((validateFlags & ValidateTypes.Dag) != 0)
            {
                bool hasCycles;
                TopologicalSort(out hasCycles);
                if (hasCycles)
                {
                    result.AddValidationError(new ValidationError(this, ValidateTypes.Dag, "Scene has Cycles"));
                }

                // Dag is cleared so nodes are not asked for it; subtracting is correct because the
                // bit is known to be set inside this branch. ReferenceProperties is not cleared,
                // so nodes still receive it.
                validateFlags = (ValidateTypes)(validateFlags - ValidateTypes.Dag);
            }

            //if nothing left to do then exit...
            if (validateFlags == 0)
            {
                // Returns early when nothing beyond Dag was requested, skipping the per-node pass.
                return result;
            }


            foreach (Node node in Nodes)
            {
                IValidate v = node as IValidate;

                if (v != null)
                {
                    ValidationResult vr = v.Validate(validateFlags);

                    // Only results from nodes that failed are merged; their errors are copied one
                    // by one.
                    if (!vr.Valid)
                    {
                        //Propegate error..
                        foreach (ValidationError e in vr.ValidationErrorCollection)
                        {
                            result.AddValidationError(e);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Adds one error per reference whose target is a Node in another scene or in none; targets
        /// that are not Node instances are not checked.
        /// </summary>
        private void ValidateReferences(ValidationResult vr)
        {
            Node refTargetNode;

            foreach (Node n in Nodes)
            {
                foreach (Reference r in n.AllReferences)
                {
                    if (r.Target is Node)
                    {
                        refTargetNode = (Node)r.Target;

                        if (refTargetNode != null)
                        {
                            if (refTargetNode.Scene != this)
                            {
                                vr.AddValidationError(new ValidationError(
                                    this,
                                    ValidateTypes.ReferenceProperties,
                                    string.Format("Reference target node {0} from node {1} is not in same scene.",
                                        refTargetNode.Name,
                                        n.Name)));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Directed edge with value equality on both endpoints, so a newly built instance finds the
        /// stored edge in NodeEdges' dictionaries.
        /// </summary>
        private class NodeEdge
        {
            public NodeEdge(Node from, Node to)
            {
                this.from = from;
                this.to = to;
            }

            public Node From
            {
                get
                {
                    return this.from;
                }
            }

            public Node To
            {
                get
                {
                    return this.to;
                }
            }

            public override bool Equals(Object obj)
            {
                NodeEdge e = (NodeEdge)obj;

                return this.from == e.from && this.to == e.to;
            }

            public override int GetHashCode()
            {
                // XOR of the endpoint hashes gives A-to-B and B-to-A the same hash code, while
                // Equals still tells them apart.
                return this.from.GetHashCode() ^ this.to.GetHashCode();
            }

            private Node from;
            private Node to;
        }

        //Toposort from wikipedia
        private class NodeEdges
        {
            /// <summary>
            /// The keys form the edge set; the stored value is always true.
            /// </summary>
            private Dictionary<NodeEdge, bool> m_edges = new Dictionary<NodeEdge, bool>();
            /// <summary>
            /// Children per source node; AddEdge and RemoveEdge keep it in step with m_edges and
            /// m_inEdges.
            /// </summary>
            private Dictionary<Node, List<Node>> m_outEdges = new Dictionary<Node, List<Node>>();
            /// <summary>
            /// Parents per target node; EdgesToCount reads it to see when a node has lost its last
            /// incoming edge.
            /// </summary>
            private Dictionary<Node, List<Node>> m_inEdges = new Dictionary<Node, List<Node>>();

            public int EdgesCount()
            {
                return this.m_edges.Keys.Count;
            }

            /// <summary>
            /// Returns zero for a node never seen as a source.
            /// </summary>
            public int EdgesFromCount(Node from)
            {
                if (!this.m_outEdges.ContainsKey(from))
                {
                    return 0;
                }

                return this.m_outEdges[from].Count;
            }

            /// <summary>
            /// Returns zero for a node never seen as a target, such as an orphan.
            /// </summary>
            public int EdgesToCount(Node to)
            {
                if (!this.m_inEdges.ContainsKey(to))
                {
                    return 0;
                }

                return this.m_inEdges[to].Count;
            }

            /// <summary>
            /// Yields NodeEdge instances built on the fly rather than the stored keys.
            /// </summary>
            public IEnumerable<NodeEdge> EdgesFrom(Node from)
            {
                if (!this.m_outEdges.ContainsKey(from))
                {
                    yield break;
                }

                List<Node> nodeList = this.m_outEdges[from];

                foreach (Node toNode in nodeList)
                {
                    yield return new NodeEdge(from, toNode);
                }
            }

            /// <summary>
            /// Adds an empty child list for an unknown node so an enumerator can always be
            /// returned; that creates a dictionary entry but no edge.
            /// </summary>
            public IEnumerator<Node> NodesFromEnumerator(Node from)
            {
                if (!this.m_outEdges.ContainsKey(from))
                {
                    this.m_outEdges.Add(from, new List<Node>());
                }

                return this.m_outEdges[from].GetEnumerator();
            }

            public IEnumerable<NodeEdge> Edges
            {
                get
                {
                    foreach (NodeEdge edge in this.m_edges.Keys)
                    {
                        yield return edge;
                    }
                }
            }

            /// <summary>
            /// A duplicate edge is ignored, so a child referenced twice by the same parent adds one
            /// edge and one incoming count.
            /// </summary>
            public void AddEdge(NodeEdge edge)
            {
                if (!this.m_edges.ContainsKey(edge))
                {
                    this.m_edges.Add(edge, true);
                    Node outNode = edge.From;
                    Node inNode = edge.To;

                    if (!this.m_outEdges.ContainsKey(outNode))
                    {
                        this.m_outEdges.Add(outNode, new List<Node>());
                    }

                    this.m_outEdges[outNode].Add(inNode);

                    if (!this.m_inEdges.ContainsKey(inNode))
                    {
                        this.m_inEdges.Add(inNode, new List<Node>());
                    }

                    this.m_inEdges[inNode].Add(outNode);
                }
            }

            /// <summary>
            /// Expects both endpoints to be present in the adjacency maps; the indexers throw
            /// KeyNotFoundException for an unknown source or target.
            /// </summary>
            public void RemoveEdge(NodeEdge edge)
            {
                this.m_edges.Remove(edge);
                this.m_outEdges[edge.From].Remove(edge.To);
                this.m_inEdges[edge.To].Remove(edge.From);
            }

            private bool ContainsEdge(NodeEdge edge)
            {
                return this.m_edges.ContainsKey(edge);
            }
        }

        /// <summary>
        /// Kahn-style sort over parent-to-scene-child edges: orphans seed the queue, each dequeued
        /// node is appended to the output and its outgoing edges removed, and a child joins the
        /// queue once no incoming edges remain. For A with children B and C and B with child C, A
        /// goes first, removing A-B frees B but removing A-C leaves B-C, so C follows only after B.
        /// </summary>
        private List<Node> TopologicalSort(out bool hasCycles)
        {
            NodeEdges edges = new NodeEdges();

            //Build edges from sceneChildren...
            foreach (Node n in Nodes)
            {
                foreach (Node m in n.SceneChildren)
                {
                    NodeEdge edge = new NodeEdge(n, m);
                    edges.AddEdge(edge);
                }
            }

            List<Node> L = new List<Node>();

            Queue<Node> S = new Queue<Node>();

            foreach (Node n in OrphanNodes)
            {
                S.Enqueue(n);
            }

            //Iterative version, to avoid stackoverflow in deep scenes...
            while (S.Count > 0)
            {
                Node n = S.Dequeue();

                L.Add(n);

                // Each pass takes the first child left in the list, because the edge just read is
                // removed before the next MoveNext.
                IEnumerator<Node> mEnum = edges.NodesFromEnumerator(n);
                while (mEnum != null && mEnum.MoveNext())
                {
                    Node m = mEnum.Current;

                    edges.RemoveEdge(new NodeEdge(n, m));

                    mEnum = edges.NodesFromEnumerator(n); //need to get it again our current pointer is invalidated...

                    // A child is queued only when its last incoming edge goes, so a node with
                    // several parents enters the queue once.
                    if (edges.EdgesToCount(m) == 0)
                    {
                        S.Enqueue(m);
                    }
                }
            }

            // Nodes on a cycle, and nodes reachable only through one, never reach zero incoming
            // edges, so their edges remain counted here.
            if (edges.EdgesCount() > 0)
            {
                hasCycles = true;
            }
            else
            {
                hasCycles = false;
            }

            // Validate reads just the cycle flag from this call and discards the ordered list.
            return L;
        }

        #endregion
    }
}
