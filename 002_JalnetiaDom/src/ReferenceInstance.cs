/*
 * Describes a link to another node, targeted by a path string, an id or an in-memory NodeInstance,
 * together with a set of tags such as link, scene, visual and property. SetTarget keeps one target
 * field meaningful and records the source kind. The tag helpers enforce implications, where visual
 * adds scene and scene adds link. ResolveNodeInstance turns a path or id into a node through
 * NodePathResolver and caches the result.
 */
using System;
using Jalnetia.Core;
using System.Collections;

namespace Jalnetia.Dom
{
	public class ReferenceInstance : Instance, ICloneable
	{
		public enum SourceType
		{
			Undefined,
			Path,
			Id,
			Instance
		}
	
		public const string LinkType	= "link";
		public const string PropertyType= "property";
		public const string SceneType	= "scene";
		public const string VisualType	= "visual";
		
		/// <summary>
		/// SetTarget fills only the field matching m_sourceType; ResolveNodeInstance may later add
		/// m_targetInstance and m_targetId alongside a path.
		/// </summary>
		string m_target = "";
		string m_targetId = "";
		NodeInstance m_targetInstance;	// only used in-memory - runtime object of target			
		RefenceTypeCollection m_type = new RefenceTypeCollection();
		SourceType m_sourceType;
		
		public ReferenceInstance() 
		{
		}
		
		public ReferenceInstance(string targetPath)
		{
			SetTarget(SourceType.Path, targetPath);
		}

		/// <summary>
		/// target must match srcType (a string for Path or Id, a NodeInstance for Instance), or the
		/// cast in SetTarget throws InvalidCastException; the given tags are then completed with
		/// their implied ones.
		/// </summary>
		public ReferenceInstance(SourceType srcType, object target, params string[] types)
		{
			SetTarget(srcType, target);
			
			for (int i = 0; i < types.Length; ++i)
			{
				m_type.Add(types[i]);
			}
			
			AddImpliedTypes();
		}

		public ReferenceInstance(NodeInstance nodeInstance)
		{
			SetTarget(SourceType.Instance, nodeInstance);
		}
		
		public ReferenceInstance(NodePath targetNodePath)
		{
			if (targetNodePath == null)
			{
				throw new System.ArgumentNullException("targetNodePath");
			}
			
			SetTarget(SourceType.Path, targetNodePath.ToString());
		}
		
		/// <summary>
		/// Example: AddTypeVisual on an empty set adds visual, which leads here to AddTypeScene,
		/// adding scene; that call's own pass adds link through AddTypeLink. The outer pass then
		/// finds scene and link present, giving visual,scene,link.
		/// </summary>
		void AddImpliedTypes()
		{
			// implied
			if (IsTypeVisual() && !IsTypeScene())
			{
				AddTypeScene();
			}
			
			// implied
			if (IsType(SceneType) && !IsType(LinkType))
			{
				AddTypeLink();
			}
		}
	
		/// <summary>
		/// The factories add the full tag set themselves, implied tags included, because Type.Add
		/// does not run AddImpliedTypes.
		/// </summary>
		public static ReferenceInstance CreateVisualScene(string targetPath)
		{
			ReferenceInstance ri = new ReferenceInstance(targetPath);
			
			ri.Type.Add(VisualType);
			ri.Type.Add(SceneType);
			ri.Type.Add(LinkType);
			
			return ri;
		}

		public static ReferenceInstance CreateScene(string targetPath)
		{
			ReferenceInstance ri = new ReferenceInstance(targetPath);
			
			ri.Type.Add(SceneType);
			ri.Type.Add(LinkType);
			
			return ri;
		}
		
		public static ReferenceInstance Create(string targetPath)
		{
			ReferenceInstance ri = new ReferenceInstance(targetPath);
			
			return ri;
		}
		
		public static ReferenceInstance CreateSceneProperty(string targetPath)
		{
			ReferenceInstance ri = new ReferenceInstance(targetPath);
			
			ri.Type.Add(PropertyType);
			ri.Type.Add(SceneType);
			ri.Type.Add(LinkType);
			
			return ri;
		}

		public static ReferenceInstance Create(NodeInstance targetNode)
		{
			ReferenceInstance ri = new ReferenceInstance(targetNode);
					
			return ri;
		}
		
		public static ReferenceInstance CreateScene(NodeInstance targetNode)
		{
			ReferenceInstance ri = new ReferenceInstance(targetNode);
			
			ri.Type.Add(SceneType);
			ri.Type.Add(LinkType);
			
			return ri;
		}

		public static ReferenceInstance CreateVisualScene(NodeInstance targetNode)
		{
			ReferenceInstance ri = new ReferenceInstance(targetNode);
			
			ri.Type.Add(VisualType);
			ri.Type.Add(SceneType);
			ri.Type.Add(LinkType);
			
			return ri;
		}
		
		public static ReferenceInstance CreateSceneProperty(NodeInstance targetNode)
		{
			ReferenceInstance ri = new ReferenceInstance(targetNode);
			
			ri.Type.Add(PropertyType);
			ri.Type.Add(SceneType);
			ri.Type.Add(LinkType);
			
			return ri;
		}
		
		public string Target
		{
			get { return m_target; }
			set 
			{ 
				SetTarget(SourceType.Path, value);
			}
		}
		
		// not serialized - in-memory use only
		public NodeInstance TargetInstance
		{
			get { return m_targetInstance; }
			set 
			{ 
				SetTarget(SourceType.Instance, value);
			}
		}
		
		public string TargetId
		{
			get { return m_targetId; }
			set 
			{ 
				SetTarget(SourceType.Id, value);
			}
		}
		
		/// <summary>
		/// Setting this changes only the kind; unlike the target setters it neither clears nor
		/// fills a target field nor updates the timestamp.
		/// </summary>
		public Jalnetia.Dom.ReferenceInstance.SourceType SourceTargetType
		{
			get { return m_sourceType; }
			set { m_sourceType = value; }
		}
		
		/// <summary>
		/// Clears all targets first so a reference never mixes a stale path with a new instance;
		/// the cast follows the source kind, and Undefined leaves every target empty.
		/// </summary>
		void SetTarget(SourceType sourceType, object targetValue)
		{
			m_target = "";
			m_targetId = "";
			m_targetInstance = null;
			
			m_sourceType = sourceType;
			
			switch (m_sourceType)
			{
				case SourceType.Id:
				{
					m_targetId = (string) targetValue;
					break;
				}
				case SourceType.Instance:
				{
					m_targetInstance = (NodeInstance) targetValue;
					break;
				}
				case SourceType.Path:
				{
					m_target = (string) targetValue;
					break;
				}
			}
			
			UpdateTimestamp();
		}
		
		/// <summary>
		/// A Path reference counts as an id reference when the first part of its parsed NodePath is
		/// an Id part.
		/// </summary>
		public bool IsTargetId()
		{
			if (m_sourceType == SourceType.Id)
			{
				return true;
			}
			else if (m_sourceType == SourceType.Path)
			{
				NodePath nodePath1 = new NodePath(m_target);
				NodePathPart[] parts = nodePath1.PathParts();


					if (parts.Length > 0 && parts[0].Type == NodePathPart.PartType.Id)
					{
						return true;
					}
			}
			return false;
		}
		
		/// <summary>
		/// Reads the id from the same places IsTargetId checks; any other case throws
		/// InvalidOperationException, so call IsTargetId first.
		/// </summary>
		public string GetTargetId()
		{
			if (m_sourceType == SourceType.Id)
			{
				return m_targetId;
			}
			else if (m_sourceType == SourceType.Path)
			{
				NodePath nodePath1 = new NodePath(m_target);
				NodePathPart[] parts = nodePath1.PathParts();

				if (parts.Length > 0 && parts[0].Type == NodePathPart.PartType.Id)
				{
					return parts[0].Value;
				}
			}
			
			throw new System.InvalidOperationException("Target is not an Id.");
		}

		
		public RefenceTypeCollection Type
		{
			get { return m_type; }
		}
		
		/// <summary>
		/// Splits on each comma without trimming, so "scene, link" yields "scene" and " link".
		/// </summary>
		public static RefenceTypeCollection ParseType(string typeString)
		{
			RefenceTypeCollection rtc = new RefenceTypeCollection();
			
			System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(",");

			string[] parts = r.Split(typeString);
			
			foreach (string s in parts)
			{
				rtc.Add(s);
			}
			
			return rtc;
		}

		/// <summary>
		/// The property tag implies nothing itself, but AddImpliedTypes still runs to complete tags
		/// already present.
		/// </summary>
		public void AddTypeProperty()
		{
			if (!Type.Contains(PropertyType))
			{
				Type.Add(PropertyType);
			}
						
			AddImpliedTypes();
		}
		
		public void AddTypeLink()
		{
			if (!Type.Contains(LinkType))
			{
				Type.Add(LinkType);
			}
			
			AddImpliedTypes();
		}
		
		// scene is implied by visual
		public void AddTypeScene()
		{
			if (!Type.Contains(SceneType))
			{
				Type.Add(SceneType);
			}
			
			AddImpliedTypes();
		}
		
		// visual implies scene
		public void AddTypeVisual()
		{
			if (!Type.Contains(VisualType))
			{
				Type.Add(VisualType);
			}
			
			AddImpliedTypes();
		}
		
		public bool IsTypeLink()
		{
			return Type.Contains(LinkType);
		}
		
		public bool IsTypeProperty()
		{
			return Type.Contains(PropertyType);
		}
		
		public bool IsTypeScene()
		{
			return Type.Contains(SceneType);
		}
		
		public bool IsTypeVisual()
		{
			return Type.Contains(VisualType);
		}
		
		public bool IsType(string type)
		{
			return Type.Contains(type);
		}
		
		/// <summary>
		/// Returns the stored node when the source is Instance or an earlier resolve succeeded;
		/// otherwise it resolves the path, or the id prefixed with '#', against sg and the relative
		/// nodes. A found node is cached, and its Id fills an empty target id; a miss returns null
		/// and caches nothing, so the next call tries again.
		/// </summary>
		public NodeInstance ResolveNodeInstance(SceneGraphInstance sg, System.Collections.Generic.IEnumerable<NodeInstance> relativeNodeNodepathCollection)
		{
			if (m_sourceType == SourceType.Instance 
			    || m_targetInstance != null)
			{
				return m_targetInstance;	
			}
			else
			{
				if (m_sourceType == SourceType.Undefined)
				{
					return null;
				}
				
				// resolving the NodePath should find the node instance
				NodePath np = new NodePath(m_sourceType == SourceType.Id? "#"+m_targetId : m_target);
				
				NodeInstance ni = NodePathResolver.ResolvePath(sg, relativeNodeNodepathCollection, np);
				
				if (ni != null)
				{
					if (m_targetInstance == null)
					{
						m_targetInstance = ni;
					}
					
					if (m_targetId.Length == 0)
					{
						m_targetId = ni.Id;
					}
				}
				
				return ni;
			}
		}
		
		public NodeInstance ResolveNodeInstance(SceneGraphInstance sg)
		{
			return ResolveNodeInstance(sg, new System.Collections.Generic.List<NodeInstance>());
		}

		/// <summary>
		/// Shows the target field matching the source kind; instance references print the target's
		/// DerrivedName, and the tags print comma-joined.
		/// </summary>
		public override string ToString()
		{
			switch (m_sourceType)
			{
			case SourceType.Undefined:
			case SourceType.Path:
			{
				return string.Format("ReferenceInstance({0},{1},({2}))",m_sourceType,m_target,m_type);
			}
			case SourceType.Id:
			{
				return string.Format("ReferenceInstance({0},{1},({2}))",m_sourceType,m_targetId,m_type);
			}
			case SourceType.Instance:
			{
				return string.Format("ReferenceInstance({0},{1},({2}))",m_sourceType,m_targetInstance.DerrivedName,m_type);
			}
			default:
			{
				return base.ToString();
			}
				
			}
		}
		
		/// <summary>
		/// Caches a resolved node without changing the source kind or timestamp; the TargetInstance
		/// setter would instead switch the source to Instance and clear the path.
		/// </summary>
		internal void SetResolvedNodeInstance(NodeInstance ni)
		{
			m_targetInstance = ni;
		}

		/// <summary>
		/// Copies fields directly so a resolved instance and id stay alongside a path, which
		/// SetTarget would clear; the target node itself is shared, not cloned.
		/// </summary>
		public object Clone()
		{
			ReferenceInstance c = new ReferenceInstance();

			c.m_sourceType = this.m_sourceType;
			c.m_target = this.m_target;
			c.m_targetId = this.m_targetId;
			c.m_targetInstance = this.m_targetInstance;
			// The clone gets its own copy of the type collection.
			foreach (string t in this.m_type)
			{
				c.m_type.Add(t);
			}
			
			return c;
		}
	}
}
