/*
 * Holds runtime instances, each stamped with a Timestamp that is replaced whenever the instance
 * changes. SceneGraphInstance keeps every node in a flat Nodes list. A separate root node, not in
 * that list, names the top-level nodes through its "Children" reference list. The methods for
 * adding, deleting, copying and setting root children keep these references and the timestamp in
 * step. Lookups scan Nodes linearly, and the path searches walk property references depth first
 * from the root.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Jalnetia.Timing;
using Jalnetia.Core;

namespace Jalnetia.Dom {
    public abstract class Instance : DomObject, ITimestamped {
        /// <summary>
        /// UpdateTimestamp swaps in a new Timestamp object rather than changing this one, so a
        /// stamp captured earlier still refers to the older value.
        /// </summary>
        private Timestamp timestamp = new Timestamp();

        public Timestamp Timestamp {
            get {
                return timestamp;
            }
        }

        protected void UpdateTimestamp() {
            timestamp = new Timestamp();
        }
    }

    public class SceneGraphInstance : Instance {
        private NodeInstance m_rootNode;

        public NodeInstance RootNode {
            get {
                return m_rootNode;
            }
        }

        private NodeInstanceCollection m_nodes = new NodeInstanceCollection();

        public SceneGraphInstance() {
            // The root node is created here and never added to Nodes, so searches over Nodes do
            // not see it.
            m_rootNode = new NodeInstance("Jalnetia.Core.RootNode");
            m_rootNode.Properties.Add(new Property("Children", PropertyType.ReferenceList));
        }

        public NodeInstanceCollection Nodes {
            get {
                return m_nodes;
            }
        }        

        public void AddNode(NodeInstance node) {
            if (node == null) {
                throw new ArgumentNullException("node");
            }

            // Duplicates are detected by reference, not by Id or Name, so two distinct nodes with
            // equal Ids are both accepted.
            foreach (NodeInstance ni in Nodes) {
                if ((object)ni == (object)node) {
                    throw new ArgumentException(Properties.Resources.NodeAlreadyInSceneGraph);
                }
            }
            Nodes.Add(node);
            UpdateTimestamp();
        }

        /// <summary>
        /// Removes a node instance from the scene graph.
        /// </summary>
        public void DeleteNode(NodeInstance node) {
            if (node == null) {
                throw new ArgumentNullException("node");
            }
            // The extra slot holds the root node. It is not in Nodes, but its Children list may
            // refer to the node being deleted.
            NodeInstance[] brothers = new NodeInstance[Nodes.Count + 1];
            // copy nodes to a brother node-instance list.
            Nodes.CopyTo(brothers, 0);
            // add the root node also.
            brothers[Nodes.Count] = m_rootNode;
            // search all properties in all nodes
            foreach (NodeInstance b in brothers) {
                foreach (Property p in b.Properties) {
                    // search all PropertyValue items
                    PropertyValue pv = p.Value;
                    // Walks backwards so that RemoveAt does not shift entries still to be checked.
                    // Every matching entry is removed, not just the first.
                    for (int i = pv.Count - 1; i >= 0; i--) {
                        NodeInstance ni;
                        if (pv.TryGetNodeInstanceAt(i, out ni) && ni != null) {
                            if ((object)ni == (object)node) {
                                pv.RemoveAt(i);
                            }
                        }
                    }
                }
            }
            // remove node
            Nodes.Remove(node);
            // The timestamp is renewed even when the node was not in Nodes, since references to it
            // may still have been removed.
            UpdateTimestamp();
        }

        /// <summary>
        /// Splits the trailing digits off an id. "box12" gives "box" and 12, "box" gives "box" and
        /// 1, and "42" gives an empty base and 42.
        /// </summary>
        private static void SplitId(string id, out string baseName, out int num) {
            int i = id.Length - 1;
            for (; i >= 0; i--) {
                if (!char.IsNumber(id[i])) {
                    break;
                }
            }
            baseName = id.Substring(0, i+1);
            if (i < id.Length - 1) {
                string sn = id.Substring(i + 1);
                num = int.Parse(sn);
            } else {
                num = 1;
            }
        }

        public NodeInstance CopyNode(NodeInstance ni) {
            NodeInstance cni = (NodeInstance)ni.Clone();
            // The copy gets a new Id only when the original has one. The search starts at the
            // original's number and counts up until no node uses that base plus number. Copying
            // "box12" while "box12" and "box13" exist gives "box14", and copying "box" gives
            // "box1" if that is free. An empty Id stays empty, and the copy is added to Nodes but
            // not made a root child.
            if (cni.Id.Length > 0) {
                string baseName;
                int num = 2;
                SplitId(cni.Id, out baseName, out num);
                while (GetNodeInstanceById(baseName + num) != null) {
                    num++;
                }
                cni.Id = baseName + num;
            }
            AddNode(cni);
            return cni;
        }

        /// <summary>
        /// Returns a snapshot array; RootChildren, by contrast, reads the Children list lazily on
        /// each enumeration.
        /// </summary>
        public NodeInstance[] GetRootChildren() {
            PropertyValue prop = m_rootNode.Properties["Children"].Value;
            List<NodeInstance> list = new List<NodeInstance>();
            foreach (NodeInstance child in RootChildren) {
                list.Add(child);
            }
            return list.ToArray();
        }

        public IEnumerable<NodeInstance> RootChildren {
            get {
                PropertyValue pv = m_rootNode.Properties["Children"].Value;
                for (int i = 0; i < pv.Count; i++) {
                    object val = pv[i];
                    // A ReferenceInstance yields its target and a direct NodeInstance yields
                    // itself; any other value in the list is skipped.
                    if (val is ReferenceInstance) {
                        yield return (val as ReferenceInstance).TargetInstance;
                    } else if (val is NodeInstance) {
                        yield return val as NodeInstance;
                    }
                }
            }
        }
        /// <summary>
        /// Makes the node a top-level child or removes it. Adding a node already present, or
        /// removing a node not present, does nothing.
        /// </summary>
        public void SetAsRootChild(NodeInstance node, bool asRoot) {
            PropertyValue pv = m_rootNode.Properties["Children"].Value;
            for (int i = 0; i < pv.Count; i++) {
                NodeInstance child;

                // Only the first matching entry is handled. When asRoot is false, that entry is
                // removed and the method returns.
                if (pv.TryGetNodeInstanceAt(i, out child)) {
                    if ((object)child == (object)node) {
                        if (asRoot) {
                            return;
                        } else {
                            pv.RemoveAt(i);
                            UpdateTimestamp();
                            return;
                        }
                    }
                }
            }
            // Reaching here means the node was not found, so a removal has nothing to do and the
            // timestamp stays unchanged.
            if (!asRoot)
                return;
            // New root children are appended as ReferenceInstance entries pointing at the node, so
            // they come last in RootChildren order.
            pv.Add(
                new ReferenceInstance(
                    ReferenceInstance.SourceType.Instance,
                    node,
                    new string[] { 
                        "scene", 
                        "visual" }));
            UpdateTimestamp();
        }


        public NodeInstance FindNodeByPath(string path) {
            // Resolution starts from a one-element list holding the root node, so paths are read
            // from the root down.
            List<NodeInstance> rootChildren = new List<NodeInstance>(1);
            rootChildren.Add(m_rootNode);
            return NodePathResolver.ResolvePath(this, rootChildren, new NodePath(path));
        }

        public NodeInstance GetNodeInstanceById(string id) {
            // The first match wins. The root node is not searched, and null is returned when no
            // node has this Id.
            foreach(NodeInstance ni in Nodes) {
                if (ni.Id == id) {
                    return ni;
                }
            }
            return null;
        }

        public bool DoesNodeNameExist(string aName) {
            foreach (NodeInstance ni in Nodes) {
                if (ni.Name == aName) {
                    return true;
                }
            }
            return false;
        }

        public IEnumerable<NodeInstance> NodesByName(string name) {
            foreach (NodeInstance n in Nodes) {
                if (name == n.Name) {
                    yield return n;
                }
            }
        }

        /// <summary>
        /// Match succeeds on a hit anywhere in the name unless the pattern is anchored with ^ and
        /// $.
        /// </summary>
        public IEnumerable<NodeInstance> NodesByNameRegEx(System.Text.RegularExpressions.Regex re) {
            foreach (NodeInstance n in Nodes) {
                System.Text.RegularExpressions.Match m = re.Match(n.Name);
                if (m.Success) {
                    yield return n;
                }
            }
        }

        
        /// <summary>
        /// Searches from a stack that holds only the root. A maxPaths of zero or less means no
        /// limit.
        /// </summary>
        public List<NodeInstancePath> FindAllAbolutePathsToNode(NodeInstance ni, int maxPaths) {
            List<NodeInstancePath> res = new List<NodeInstancePath>();
            Stack<NodeInstance> currentPath = new Stack<NodeInstance>();
            currentPath.Push(RootNode);            
            FindAllAbolutePathsToNode(ni, maxPaths, res, currentPath, false);
            return res;
        }

        public List<NodeInstancePath> FindAllAbolutePathsToNodeOfType(Stack<NodeInstance> startPath, string nodeTypeString) {
            List<NodeInstancePath> res = new List<NodeInstancePath>();
            // This NodeInstance is built only to carry the type string. In type-only mode, nodes
            // are compared by Type rather than by reference.
            NodeInstance ni = new NodeInstance(nodeTypeString);
            // The caller's stack is pushed and popped during the search and ends as it began. Its
            // contents form the start of every returned path.
            FindAllAbolutePathsToNode(ni, -1, res, startPath, true);
            return res;
        }

        public List<NodeInstancePath> FindAllAbolutePathsToNodeOfType(string nodeTypeString) {
            Stack<NodeInstance> startPath = new Stack<NodeInstance>();
            startPath.Push(RootNode);
            return FindAllAbolutePathsToNodeOfType(startPath, nodeTypeString);
        }

        public List<NodeInstancePath> FindAllAbolutePathsToNode(NodeInstance ni) {
            return FindAllAbolutePathsToNode(ni, -1);
        }


        private void FindAllAbolutePathsToNode(NodeInstance ni, int maxPaths, List<NodeInstancePath> np, Stack<NodeInstance> currentPath, bool checkTypeOnly) {
            // The limit is checked on entry, so once enough paths are found every remaining branch
            // returns at once.
            if (maxPaths > 0 && np.Count >= maxPaths) {
                return;
            }
            NodeInstance node = currentPath.Peek();
            // A match ends the branch, so nodes of the same type beneath a matching node are not
            // reported. The start node itself can match.
            if (checkTypeOnly && node.Type == ni.Type) {
                BuildAndAddNodeInstancePath(np, currentPath);
                return;
            }
            if ((object)node == (object)ni) {
                BuildAndAddNodeInstancePath(np, currentPath);
                return;
            }
            // Check properties
            foreach (Property property in node.Properties) {
                for (int i = 0; i < property.Value.Count; i++) {
                    NodeInstance tg;
                    // Only values that TryGetSceneNodeInstanceAt reports as scene nodes are
                    // followed. A node reachable by several routes is reported once per route.
                    if (property.Value.TryGetSceneNodeInstanceAt(i, out tg)) {
                        currentPath.Push(tg);
                        FindAllAbolutePathsToNode(ni, maxPaths, np, currentPath, checkTypeOnly);
                        currentPath.Pop();
                    }
                }
            }
        }

        private static void BuildAndAddNodeInstancePath(
            List<NodeInstancePath> np, Stack<NodeInstance> currentPath) {
            List<NodeInstance> nodePath = new List<NodeInstance>();
            // Stack enumeration runs from top to bottom, so inserting each node at index 0 gives
            // root-first order. For example, pushes of Root, A, B give the path Root, A, B.
            foreach (NodeInstance n in currentPath) {
                nodePath.Insert(0, n);
            }
            np.Add(
                new NodeInstancePath(nodePath));
        }
    }
}
