/*
 * Tracks a depth-first walk. Path is the stack of entities from the start of the walk to the
 * current one, and each entity keeps every path it was finished at. An entity reached again by the
 * same route is therefore recognised, while a different route counts as new. Paths are compared
 * element by element, by reference, ignoring any Equals override.
 */
using System;
using System.Collections.Generic;


namespace Jalnetia.RunStateSystem
{
	/// <summary>
	/// Summary description for Visited.
	/// </summary>
	public class Visited
	{
		private Dictionary<IRunState, EntityInfo> entities = new Dictionary<IRunState,EntityInfo>();
		
		public void Add(IRunState entity, List<IRunState> path)
		{
			EntityInfo info = null;
			if (entities.ContainsKey(entity))
			{
				info = entities[entity];
			}
			else
			{
				info = new EntityInfo();
				info.Entity = entity;
				entities[entity] = info;
			}
			
			// Copied because Path is one live list that PathPush and PathPop keep changing.
			List<IRunState> arr = new List<IRunState>(path);
			info.Paths.Add(arr);
		}
			
		public bool Contains(IRunState entity, List<IRunState> path)
		{
			if (entities.ContainsKey(entity) == false)
			{
				return false;
			}
			EntityInfo info = entities[entity];
			foreach (List<IRunState> p in info.Paths)
			{
				if (IsEqual(path, p))
				{
					return true;
				}
			}
			
			return false;
		}
		
		public bool PathContains(IRunState entity)
		{
			foreach (IRunState member in this.Path)
			{
				if ((object)entity == (object)member)
				{
					return true;
				}
			}
			return false;
		}
		
		public void PathPush(IRunState entity)
		{
			m_path.Add(entity);
		}
		
		public void PathPop()
		{
			// Needs a non-empty path; on an empty one, List.RemoveAt(-1) throws
			// ArgumentOutOfRangeException.
			m_path.RemoveAt(m_path.Count - 1);
		}
		

		public List<IRunState> Path
		{
			get
			{
				return m_path;
			}
		}
		
		private bool IsEqual(List<IRunState> path1, List<IRunState> path2)
		{
			if (path1.Count != path2.Count)
			{
				return false;
			}
			
			for (int i = 0; i < path1.Count; i++)
			{
				if ((object)path1[i] != (object)path2[i])
				{
					return false;
				}
			}
			
			return true;
		}
		
		private List<IRunState> m_path = new List<IRunState>();
		
		private class EntityInfo
		{
			public IRunState Entity;
			public List<List<IRunState>> Paths = new List<List<IRunState>>();
		}
		
	}
}
