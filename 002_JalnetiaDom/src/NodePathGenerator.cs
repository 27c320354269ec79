/*
 * Builds relative NodePath objects that lead from one node to another through their last shared
 * ancestor. The path climbs with NamedParent parts and then descends with Name parts, both using
 * DerrivedName. One overload works on two given absolute paths. The other asks the scene graph for
 * absolute paths to each node, tries every pair and keeps the shortest result, unless the target
 * has an Id, which is used directly.
 */
using System;
using System.Collections.Generic;
using Jalnetia.Core;

namespace Jalnetia.Dom
{
    public sealed class NodePathGenerator
    {
        /// <summary>
        /// Private so the class, which holds only static methods, is never instantiated.
        /// </summary>
        private NodePathGenerator()
        {
        }

        /// <summary>
        /// Finds the last index where both paths hold the same node. It then emits one NamedParent
        /// part per step up, naming the node being stepped onto, and one Name part per step down.
        /// Example: from [R, A, B, C] to [R, A, D] the walk stops at index 2 and steps back to 1,
        /// giving NamedParent B, NamedParent A, Name D. Identical paths give an empty path.
        /// </summary>
        public static NodePath ComputeRelativePath(NodeInstancePath fromPath, NodeInstancePath toPath)
        {
            int len = System.Math.Max(fromPath.Count, toPath.Count);
            int same = 0;
            
            for (; same < len; same++)
            {
                if (same >= fromPath.Count || same >= toPath.Count
                    || fromPath[same] != toPath[same])
                {
                    same--;
                    break;
                }
            }
            
            List<NodePathPart> parts = new List<NodePathPart>();
            
            for (int from = fromPath.Count - 1; from > same; --from)
            {
                NodePathPart part = new NodePathPart(NodePathPart.PartType.NamedParent,
                    fromPath[from-1].DerrivedName);
                parts.Add(part);
            }

            for (int to = same + 1; to < toPath.Count; ++to)
            {
                parts.Add(new NodePathPart(NodePathPart.PartType.Name,
                    toPath[to].DerrivedName));
            }
            
            return new NodePath(parts.ToArray());
        }

        public static NodePath ComputeRelativePath(SceneGraphInstance sg, NodeInstance fromNode,
            NodeInstance toNode)
        {
            // A node with an Id is addressed absolutely by that Id, so no path search happens.
            if (toNode.Id.Length > 0)
            {
                return new NodePath("#" + toNode.Id);
            }
            // Both lookups pass a limit of 4 to the scene graph's path search.
            List<NodeInstancePath> fromPaths = sg.FindAllAbolutePathsToNode(fromNode, 4);
            List<NodeInstancePath> toPaths = sg.FindAllAbolutePathsToNode(toNode, 4);
            
            List<NodePathPart> bestParts = null;
            
            for (int fromIdx = 0; fromIdx < fromPaths.Count; ++fromIdx)
            {
                NodeInstancePath fromPath = fromPaths[fromIdx];
                
                for (int toidx = 0; toidx < toPaths.Count; ++toidx)
                {
                    NodeInstancePath toPath = toPaths[toidx];

                    // Skips this toPath only; another path to the same node may go around fromNode.
                    if (toPath.Contains(fromNode)) // Cannot point back to self or child nodes...
                        continue;
                    
                    // Same prefix walk as the two-path overload, bounded by the shorter path.
                    int len = System.Math.Min(fromPath.Count, toPath.Count);
                    int same = 0;
                    
                    for (; same < len; same++)
                    {
                        if (fromPath[same] != toPath[same])
                        {
                            same--;
                            break;
                        }
                    }
                    
                    List<NodePathPart> parts = new List<NodePathPart>();
                    
                    for (int from = fromPath.Count - 1; from > same; --from)
                    {
                        NodePathPart part = new NodePathPart(NodePathPart.PartType.NamedParent,
                            fromPath[from-1].DerrivedName);
                        parts.Add(part);
                    }
        
                    for (int to = same + 1; to < toPath.Count; ++to)
                    {
                        parts.Add(new NodePathPart(NodePathPart.PartType.Name,
                            toPath[to].DerrivedName));
                    }
                    
                    // Strict less-than keeps the first pair found when two candidates have the
                    // same length.
                    if (bestParts == null || parts.Count < bestParts.Count)
                    {
                        bestParts = parts;
                    }
                }
            }
            
            // Also reached when either node has no absolute path at all, since then no pair is
            // tried.
            if (bestParts == null)
                throw new NodePathException("Every path to " + toNode.Name + " passes through " + fromNode.Name);
            return new NodePath(bestParts.ToArray());
        }
    }
}
