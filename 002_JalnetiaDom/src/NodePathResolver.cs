/*
 * Turns textual NodePath values into NodeInstance targets inside a SceneGraphInstance, and turns
 * instance paths back into path strings. The public ResolvePath walks node properties directly and
 * supports only Root, Id, Name and Property steps. The graph-based route first mirrors the scene
 * as a QuickGraph BidirectionalGraph, with one DomVertex per node and one DomEdge per scene-node
 * entry tagged with its property name and index. Parent steps then follow in-edges and child steps
 * follow out-edges. ResolveAndReplacePathsToNodeInstance runs that graph in repeated passes,
 * binding path-based references and adding edges so later paths can pass through them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Globalization;

namespace Jalnetia.Dom
{
	public class NodePathResolver
	{
	    /// <summary>
	    /// Holds a name so it can serve as a Predicate. It compares the node's Name with
	    /// string.Equals, which is ordinal and case-sensitive.
	    /// </summary>
	    private class NameMatch
		{
		    private string name;

			public NameMatch(string name)
			{
			    this.name = name;
			}

			public bool Match(NodeInstance node)
			{
			    return node.Name.Equals(name);
			}
		}

		/// <summary>
		/// Same as NameMatch but compares DerrivedName, the name used in path parts;
		/// FindChildByName binds it into a Predicate.
		/// </summary>
		private class DerrivedNameMatch
		{
		    private string name;

			public DerrivedNameMatch(string name)
			{
			    this.name = name;
			}

			public bool Match(NodeInstance node)
			{
			    return node.DerrivedName.Equals(name);
			}
		}
	    /// <summary>
	    /// Root nodes are recognised by their type string and written as "/". Every other node adds
	    /// its DerrivedName, preceded by "/" only once the builder holds more than one character.
	    /// Example: [root, A, B] gives "/", then "/A" because the length is still 1, then "/A/B".
	    /// </summary>
	    public static string PathStringFromNodeInstancePath(IEnumerable<NodeInstance> path)
	    {
	        StringBuilder str = new StringBuilder();
	    
			    foreach(NodeInstance ni in path)
			    {
	            if (ni.Type == "Jalnetia.Core.RootNode")
					str.Append("/");
				else {
		            if (str.Length > 1) // no slash directly after root
					    str.Append("/");
				    str.Append( ni.DerrivedName );
			    }
			    }
	    
	        return str.ToString();
		}

		/// <summary>
		/// Each absolute instance path found by the scene graph, with maxPaths passed through, is
		/// written as a string and parsed back into a NodePath, keeping the same order.
		/// </summary>
		public static List<Jalnetia.Core.NodePath> FindAllAbolutePathsToNode(SceneGraphInstance sg, NodeInstance ni, int maxPaths)
		{
		    List<NodeInstancePath> paths = sg.FindAllAbolutePathsToNode(ni, maxPaths);
		    List<Jalnetia.Core.NodePath> npPaths = new List<Jalnetia.Core.NodePath>();
		    
		    foreach(NodeInstancePath path in paths)
		    {
		        string pathStr = PathStringFromNodeInstancePath(path);
		        npPaths.Add( new Jalnetia.Core.NodePath(pathStr) );
		    }
		    
		    return npPaths;
		}

		private static NodeInstance FindChildByName(NodeInstance node, string name)
		{
			DerrivedNameMatch match = new DerrivedNameMatch(name);
			return FindChild(node, new Predicate<NodeInstance>(match.Match));
		}

		/// <summary>
		/// Searches one level only: properties in enumeration order, then each value's entries by
		/// index. It returns the first entry that is a non-null NodeInstance accepted by the
		/// predicate, or null when none is.
		/// </summary>
		private static NodeInstance FindChild(NodeInstance parent, Predicate<NodeInstance> match)
		{
		    foreach(Property prop in parent.Properties)
		    {
		        PropertyValue pv = prop.Value;
		        
		        for (int i = 0; i < pv.Count; i++)
				{
				    NodeInstance childNode;
					if (pv.TryGetNodeInstanceAt(i, out childNode) && null != childNode)
					{
		                if (match(childNode) )
						{
						    return childNode;
						}
				    }
		        }
		    }
		    
		    return null;
		}

		/// <summary>
		/// The sequence is copied into a list so that Root and Property steps can clear and extend
		/// it without touching the caller's collection.
		/// </summary>
		public static NodeInstance ResolvePath(SceneGraphInstance sg, IEnumerable<NodeInstance> relativeNodeNodepathCollection, Jalnetia.Core.NodePath np)
		{
		    // Elements of collection: The path from some node to the root node.
		    // (root node -> local -> scene node -> node).
		    // The relative path is applied to the last elemnt in this collection.
		    List<NodeInstance> relativeNodepathCollection =
		        new List<NodeInstance>(relativeNodeNodepathCollection);
		        
		    // Starts at the last given node. With an empty sequence it stays null, so a leading
		    // Name or Property part throws unless a Root or Id part sets a node first.
		    NodeInstance currentNode = null;

			if (null != relativeNodepathCollection && relativeNodepathCollection.Count > 0)
			    currentNode = relativeNodepathCollection[relativeNodepathCollection.Count - 1];

			Jalnetia.Core.NodePathPart[] parts = np.PathParts();
			for (int i = 0; i < parts.Length; i++)
			{
			    Jalnetia.Core.NodePathPart part = parts[i];
				// The following part, or null at the end; Id and Property use it to decide whether
				// more parts may follow or an index is given.
				Jalnetia.Core.NodePathPart lookAhead = (i + 1 < parts.Length) ? parts[i + 1] : null;

				switch (part.Type)
				{
				    // Parent steps are handled only by the graph-based overload; here they throw.
				    case Jalnetia.Core.NodePathPart.PartType.AnyParent:
						throw new NotImplementedException();

				    case Jalnetia.Core.NodePathPart.PartType.NamedParent:
					    throw new NotImplementedException();

				    // Looks the node up by id in the scene graph and ends resolution at once, so
				    // an Id part must be the last part.
				    case Jalnetia.Core.NodePathPart.PartType.Id:
				        {
				            currentNode = sg.GetNodeInstanceById(part.Value);
				            if (null!=lookAhead)
							{
							    throw new NotImplementedException();
							}

							return currentNode;
				        }

				    // An Index part is legal only right after a list-valued Property part, which
				    // consumes it by advancing i; meeting one here means nothing consumed it.
				    case Jalnetia.Core.NodePathPart.PartType.Index:
				        throw new Jalnetia.Core.SyntaxErrorNodePathException();

				    // Moves to the first direct child whose DerrivedName equals the part; a
				    // missing child raises NodeNotFoundNodePathException naming it.
				    case Jalnetia.Core.NodePathPart.PartType.Name:
				        {
				     		if (null==currentNode)
							{
							    throw new InvalidOperationException();
							}
							NodeInstance childNode = FindChildByName(currentNode, part.Value);
							if (null==childNode)
							{
							    throw new Jalnetia.Core.NodeNotFoundNodePathException(String.Format("Path path child named \"{0}\" not found", part.Value) );
							}

				     		currentNode = childNode;

				            break;
				        }

				    case Jalnetia.Core.NodePathPart.PartType.Property:
						if (null==currentNode)
						    throw new Jalnetia.Core.SyntaxErrorNodePathException();

				        // The property is fetched by name as a plain object and dispatched on its
				        // runtime type.
				        object pv = currentNode.Properties[part.Value];

				        // A list of references needs an index. For parts Property "items" then
				        // Index "1", the second reference is taken and the Index part is skipped
				        // with i++. The walk continues at that reference's target, which must be a
				        // scene reference.
				        if (pv is List<ReferenceInstance>)
						{
							List<ReferenceInstance> refvector = (List<ReferenceInstance>)pv;

							if (null==lookAhead || lookAhead.Type != Jalnetia.Core.NodePathPart.PartType.Index)
							    throw new Jalnetia.Core.SyntaxErrorNodePathException();

							int index = int.Parse( lookAhead.Value, CultureInfo.InvariantCulture );
							ReferenceInstance refNode = refvector[index];

						    if (!refNode.IsTypeScene() ) 
							    throw new InvalidOperationException();

							currentNode = refNode.TargetInstance;

							relativeNodepathCollection.Add(currentNode);

							i++;
						}
						else if (pv is ReferenceInstance)
						{
					        // A single reference is followed the same way, without an index.
					        ReferenceInstance refNode = (ReferenceInstance)pv;
						    if (!refNode.IsTypeScene())
							    throw new InvalidOperationException();

							currentNode = refNode.TargetInstance;

							relativeNodepathCollection.Add(currentNode);
						}
						else
						{
						    throw new NotImplementedException();
						}
				        break;

				    // Restarts from the scene root and resets the walked path to just that node.
				    case Jalnetia.Core.NodePathPart.PartType.Root:
				        currentNode = sg.RootNode;
				        relativeNodepathCollection.Clear();
						relativeNodepathCollection.Add(currentNode);
				        break;

				    default:
				        throw new InvalidEnumArgumentException();
				}
			}

		    // With no parts the start node comes back unchanged, which may be null.
		    return currentNode;
		}

		/// <summary>
		/// Graph vertex wrapping one NodeInstance. CompareTo returns 0 when the wrapped nodes are
		/// == and otherwise orders them by their hash codes.
		/// </summary>
		private class DomVertex : QuickGraph.Concepts.IVertex, IComparable
		{
		    private NodeInstance ni;
		    
		    public NodeInstance DomNodeInstance
		    {
		        get
		        {
		            return ni;
		        }
		        set
		        {
		            ni = value;
		        }
		    }
		    
	        public int CompareTo(object obj)
	        {
	            if (obj is DomVertex)
	            {
	                DomVertex dv = (DomVertex)obj;
	                if (ni == dv.ni)
	                    return 0;
	                else
	                    return ni.GetHashCode().CompareTo(dv.ni.GetHashCode());
	            }
	            else
	                throw new ArgumentException("obj is not DomVertes");
	        }
		}

		/// <summary>
		/// Graph edge from a node to a node it references. Index and PropertyName record which
		/// property entry produced the edge, so Property and Index path parts can pick it.
		/// </summary>
		private class DomEdge : QuickGraph.Concepts.IEdge, IComparable
		{
		    public int Index
		    {
		        get
		        {
		            return m_index;
		        }
		        set
		        {
		            m_index = value;
		        }
		    }
		    
		    public string PropertyName
		    {
		        get
		        {
		            return m_propertyName;
		        }
		        set
		        {
		            m_propertyName = value;
		        }
		    }
		    
		    public DomEdge(DomVertex source, DomVertex target)
		    {
		        m_source = source;
		        m_target = target;
		    }

		    public QuickGraph.Concepts.IVertex Source
		    {
		        get
		        {
		            return m_source;
		        }
		    }
		    
		    public QuickGraph.Concepts.IVertex Target
		    {
		        get
		        {
		            return m_target;
		        }
		    }
		    
		    private DomVertex m_source;
		    private DomVertex m_target;
		    private int m_index;
		    private string m_propertyName;

	        public int CompareTo(object obj)
	        {
                throw new Exception("The method or operation is not implemented.");
	        }
		}

		/// <summary>
		/// Supplies empty DomVertex objects, and DomEdge objects between the given vertices,
		/// through both the public and the explicit interface methods. This makes the graph's
		/// AddVertex and AddEdge return the types that BuildGraph and AddOutLinks cast to.
		/// </summary>
		private class DomVertexAndEdgeProvider : QuickGraph.Concepts.Providers.IVertexAndEdgeProvider, QuickGraph.Concepts.Providers.IEdgeProvider, QuickGraph.Concepts.Providers.IVertexProvider
		{
		    public QuickGraph.Concepts.IVertex ProvideVertex()
		    {
		        return new DomVertex();
		    }
		    
		    public QuickGraph.Concepts.IEdge ProvideEdge(QuickGraph.Concepts.IVertex u, QuickGraph.Concepts.IVertex v)
		    {
		        return new DomEdge((DomVertex)u,(DomVertex)v);
		    }
		    
		    QuickGraph.Concepts.IEdge QuickGraph.Concepts.Providers.IEdgeProvider.ProvideEdge(QuickGraph.Concepts.IVertex u, QuickGraph.Concepts.IVertex v)
		    {
		        return new DomEdge((DomVertex)u,(DomVertex)v);
		    }
		    
		    QuickGraph.Concepts.IVertex QuickGraph.Concepts.Providers.IVertexProvider.ProvideVertex()
		    {
		        return new DomVertex();
		    }
		}
		
		/// <summary>
		/// Adds one edge from ni's vertex for each non-null scene-node entry of each property,
		/// visiting entries from last to first. Every referenced node must already have a vertex in
		/// niVertexMap, or the dictionary lookup throws.
		/// </summary>
		private static void AddOutLinks(NodeInstance ni, QuickGraph.Representations.BidirectionalGraph g, Dictionary<NodeInstance,DomVertex> niVertexMap)
		{
		    DomVertex domNode = niVertexMap[ ni ];

		    foreach(Property prop in ni.Properties)
		    {
		        PropertyValue pv = prop.Value;
		        
		        for (int i = pv.Count - 1; i >= 0; i--)
				{
				    NodeInstance pni;
					if ( pv.TryGetSceneNodeInstanceAt(i, out pni) && pni != null )
					{
					    DomVertex otherNode = niVertexMap[ pni ];
					    DomEdge edge = (DomEdge)g.AddEdge( domNode, otherNode);
					    edge.Index = i;
					    edge.PropertyName = prop.Name;
				    }
		        }
		    }
		}
		
		/// <summary>
		/// All vertices, the root first, are created before any edges, because AddOutLinks looks up
		/// the vertex of each target. rootVertex hands back the root's vertex for Root path parts.
		/// </summary>
		private static QuickGraph.Representations.BidirectionalGraph BuildGraph(SceneGraphInstance sg, out DomVertex rootVertex)
		{
		    QuickGraph.Representations.BidirectionalGraph g =
		        new QuickGraph.Representations.BidirectionalGraph(new DomVertexAndEdgeProvider(),  // Vertex and edge provider
		                                                          true);    // allowParallelEdges
		                                                                    // Allow mutiple edges between the same pair of nodes.
		                                                                    // For example the same child node can be referenced
		                                                                    // several times.

		    Dictionary<NodeInstance, DomVertex> niVertexMap = new Dictionary<NodeInstance,DomVertex>();

		    rootVertex = (DomVertex)g.AddVertex();
		    rootVertex.DomNodeInstance = sg.RootNode;
		    niVertexMap[ sg.RootNode ] = rootVertex;
		    
		    foreach(NodeInstance ni in sg.Nodes)
		    {
		        DomVertex vertex = (DomVertex)g.AddVertex();
		        vertex.DomNodeInstance = ni;
		        niVertexMap[ ni ] = vertex;
		    }

		    AddOutLinks(sg.RootNode, g, niVertexMap);
		    
		    foreach(NodeInstance ni in sg.Nodes)
		    {
		        AddOutLinks(ni, g, niVertexMap);
		    }

		    return g;
		}
		
		/// <summary>
		/// Graph counterpart of the public ResolvePath: it walks from relativeNode along the edges
		/// built by BuildGraph, and it also supports parent steps.
		/// </summary>
		private static DomVertex ResolvePath(SceneGraphInstance sg, QuickGraph.Representations.BidirectionalGraph g, DomVertex root, DomVertex relativeNode, Jalnetia.Core.NodePath np)
		{
		    DomVertex currentNode = relativeNode;

			Jalnetia.Core.NodePathPart[] parts = np.PathParts();
			for (int i = 0; i < parts.Length; i++)
			{
			    Jalnetia.Core.NodePathPart part = parts[i];
				Jalnetia.Core.NodePathPart lookAhead = (i + 1 < parts.Length) ? parts[i + 1] : null;

				switch (part.Type)
				{
				    case Jalnetia.Core.NodePathPart.PartType.AnyParent:
				        {
				            // Takes the first in-edge's source. A node with no in-edges, such as
				            // the root, has no parent, so the path is not found.
				            QuickGraph.Collections.EdgeCollection edges = g.InEdges(currentNode);
				            if (edges.Count == 0)
				                throw new Jalnetia.Core.NodeNotFoundNodePathException("No parent found");
				            DomEdge edge = (DomEdge)edges[0];
				            DomVertex source = (DomVertex)edge.Source;
				            currentNode = source;
				            break;
					    }

				    // Picks the first in-edge whose source has the given DerrivedName, so among
				    // several parents the named one is taken.
				    case Jalnetia.Core.NodePathPart.PartType.NamedParent:
				        {
				            QuickGraph.Collections.EdgeCollection edges = g.InEdges(currentNode);
				            DomVertex source = null;
				            foreach(QuickGraph.Concepts.IEdge ie in edges)
				            {
				                DomEdge edge = (DomEdge)ie;
				                DomVertex dv = (DomVertex)edge.Source;
				                if (dv.DomNodeInstance.DerrivedName == part.Value)
				                {
				                    source = dv;
				                    break;
				                }
				            }
				            if (null==source)
				                throw new Jalnetia.Core.NodeNotFoundNodePathException("No parent with name " + part.Value + " found");
				            currentNode = source;
						    break;
					    }

				    // Scans every vertex for a matching non-empty Id. Unlike the public overload,
				    // parts after the Id are still applied.
				    case Jalnetia.Core.NodePathPart.PartType.Id:
				        {
				            DomVertex theVertex = null;
				            foreach(DomVertex dv in g.Vertices)
				            {
				                if (dv.DomNodeInstance.Id.Length > 0 && dv.DomNodeInstance.Id == part.Value)
				                {
				                    theVertex = dv;
				                    break;
				                }
				            }
				            if (null==theVertex)
				                throw new Jalnetia.Core.NodeNotFoundNodePathException("No node with Id " + part.Value + " found");
				            currentNode = theVertex;
							break;
					    }

				    case Jalnetia.Core.NodePathPart.PartType.Index:
				        throw new Jalnetia.Core.SyntaxErrorNodePathException();

				    // Searches out-edges of all properties for the first target with the given
				    // DerrivedName.
				    case Jalnetia.Core.NodePathPart.PartType.Name:
				        {
                            if (null == currentNode)
							{
							    throw new InvalidOperationException();
							}
                            QuickGraph.Collections.EdgeCollection edges = g.OutEdges(currentNode);
				            DomVertex child = null;
				            foreach(QuickGraph.Concepts.IEdge ie in edges)
				            {
				                DomEdge edge = (DomEdge)ie;
				                DomVertex dv = (DomVertex)edge.Target;
				                if (dv.DomNodeInstance.DerrivedName == part.Value)
				                {
				                    child = dv;
				                    break;
				                }
				            }
				            if (null==child)
				                throw new Jalnetia.Core.NodeNotFoundNodePathException("No child with name " + part.Value + " found");
				            currentNode = child;
						    break;
				        }

				    case Jalnetia.Core.NodePathPart.PartType.Property:
						if (null == currentNode)
						    throw new InvalidOperationException();

						int index = -1;
						
						// A following Index part turns the search into an exact match on the edge
						// index and is consumed here.
						if ( null!=lookAhead && lookAhead.Type == Jalnetia.Core.NodePathPart.PartType.Index )
						{
							index = int.Parse( lookAhead.Value, CultureInfo.InvariantCulture );
							i++;
						}
						
                        QuickGraph.Collections.EdgeCollection outEdges = g.OutEdges(currentNode);
			            DomVertex resultVertex = null;
			            int numberOfResults = 0;
			            // Example: a property holding nodes at entries 0 and 2 gives two matching
			            // edges. With Index 2 the loop stops at that target. Without an index both
			            // edges are counted, so AmbigousNodePathException is thrown.
			            foreach(QuickGraph.Concepts.IEdge ie in outEdges)
			            {
			                DomEdge edge = (DomEdge)ie;
			                if (edge.PropertyName == part.Value) // Has property the right name?
			                {
			                    if ( index >= 0 ) // Index-based search?
			                    {
			                        if ( edge.Index == index )
			                        {
						                DomVertex dv = (DomVertex)edge.Target;
				                		resultVertex = dv;
				                		break;
			                        }			                        
			                    }
			                    else
			                    {
					                DomVertex dv = (DomVertex)edge.Target;
				                	resultVertex = dv;
				                	numberOfResults++;
			                    }
			                }
			            }
			            if (null == resultVertex)
			                throw new Jalnetia.Core.NodeNotFoundNodePathException("No child in property with name " + part.Value + " found");
			            if (index == -1 && numberOfResults > 1)
			                throw new Jalnetia.Core.AmbigousNodePathException();

			            currentNode = resultVertex;
				        break;

				    // Jumps to the root vertex built by BuildGraph.
				    case Jalnetia.Core.NodePathPart.PartType.Root:
				        currentNode = root;
				        break;

				    default:
				        throw new InvalidEnumArgumentException();
				}

			}

		    return currentNode;
		}

		/// <summary>
		/// Method for resolving asset references
		/// </summary>
		/// <param name="sg"></param>
		/// <returns>Stats which information about how many paths where resolved and unresolved</returns>
		public static NodePathResolverResult ResolveAndReplacePathsToNodeInstance(SceneGraphInstance sg)
		{
	        DomVertex root = null;

		    // The graph is built once and grows with each resolved reference.
		    QuickGraph.Representations.BidirectionalGraph g =            
                BuildGraph(sg, out root);            
		    
		    int totalResolved = 0;
		    
		    int unresolved;
		    System.Collections.Specialized.StringCollection unresolvedPaths =
		        new System.Collections.Specialized.StringCollection();
		    
		    // Each pass rescans every entry of every property of every node, since a path that
		    // failed may succeed once a reference it passes through has been bound.
		    int resolved;
		    do
		    {
		        unresolved = 0;		        
		        resolved = 0;		        
		        unresolvedPaths.Clear();
		        foreach(DomVertex dv in g.Vertices)
		        {
		            NodeInstance ni = dv.DomNodeInstance;
		            foreach(Property prop in ni.Properties)
		            {
		                PropertyValue pv = prop.Value;
		        
		                for (int i = pv.Count - 1; i >= 0; i--)
				        {
				            object item = pv[i];
						    // A reference is found either directly in the entry or as the value of
						    // a Uniform.
						    ReferenceInstance ri = item as ReferenceInstance;
						    if (item is Jalnetia.Core.Visuals.Uniform)
						    {
						        Jalnetia.Core.Visuals.Uniform uni = item as Jalnetia.Core.Visuals.Uniform;
						        ri = uni.Value as ReferenceInstance;
						    }

				            // Only path-sourced references are resolved, each relative to the node
				            // that owns it.
				            if (null != ri && ri.SourceTargetType == ReferenceInstance.SourceType.Path)
				            {
							    DomVertex referenced = null;
							    try
							    {
				    		        // Only NodeNotFoundNodePathException counts as unresolved.
				    		        // Syntax, ambiguity and other errors from ResolvePath
				    		        // propagate and end the whole call.
				    		        referenced = ResolvePath(sg, g, root, dv, new Jalnetia.Core.NodePath(ri.Target) );
							    }
							    catch(Jalnetia.Core.NodeNotFoundNodePathException)
							    {
							    }
							    if (referenced != null)
							    {
							        ri.TargetInstance = referenced.DomNodeInstance;
								    // The new edge lets later paths navigate through this
								    // reference. Setting TargetInstance makes it an Instance
								    // reference, so later passes skip it.
								    g.AddEdge( dv, referenced );
								    totalResolved++;
								    resolved++;
							    }
							    else
							    {
							        unresolved++;
							        unresolvedPaths.Add( ri.Target );
							    }
							}
		        		}
		    		}
		        }
		        
		        // If this iteration did not resolve any references then we break
		        // the loop since we assume, we never will be able to resolve
		        // this references...
		        // (This occurs, when some referneces cannot be resolved).
		    } while (resolved>0);
		    
		    // Example: passes resolving 3, then 1, then 0 references give a total of 4. The
		    // unresolved count and paths come from the final pass only, because they are reset at
		    // the start of each pass.
		    return new NodePathResolverResult(totalResolved, unresolved, unresolvedPaths);
		}
	}
}
