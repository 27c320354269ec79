using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;


namespace Jalnetia.Dag
{
	/// <summary>
	/// Summary DAG description.
	/// </summary>
    public class DagNode : IDagNode
    {
        public IEnumerable<string> ChildrenFields
        {
            get
            {
                foreach (string key in m_childrenFields.Keys)
                {
                    yield return key;
                }
            }
        }

        /// <summary>
        /// Throws if fieldName was never added, because the indexer returns null and the loop
        /// dereferences it.
        /// </summary>
        public IList<IDagNode> Children(string fieldName)
        {
            SortedList l = m_childrenFields[fieldName] as SortedList;
            List<IDagNode> list = new List<IDagNode>();
            foreach (IDagNode n in l.Keys)
            {
                list.Add(n);
            }
            return new ReadOnlyCollection<IDagNode>(list);
        }

        public DagNode()
		{
            m_childrenFields = new SortedList();
		}
	
		public DagNode(object core)
		{
			m_childrenFields = new SortedList();
			m_core = core;
		}
	
	
	
		/// <summary>
		/// Child lists are SortedLists keyed by node, so a DagNode child must be IComparable or
		/// adding a second child throws. Duplicate adds are ignored.
		/// </summary>
		public void AddChild(string childrenFieldName, DagNode child)
		{
			if(!m_childrenFields.Contains(childrenFieldName))
			{
				m_childrenFields.Add(childrenFieldName, new SortedList());
			}
		
			SortedList fieldlist = m_childrenFields[childrenFieldName] as SortedList;
			if (fieldlist.ContainsKey(child) == false)
			{
				// Right now, we don't have a use for the ordered integer, so the value is set to null.
				fieldlist.Add(child,null);
			}
		}
	
		/// <summary>
		/// Throws if the field does not exist. Removing a child that is absent from an existing
		/// field does nothing.
		/// </summary>
		public void RemoveChild(string childrenFieldName, DagNode child)
		{
			SortedList fieldlist = m_childrenFields[childrenFieldName] as SortedList;
			fieldlist.Remove(child);
		}
	
		/// <summary>
		/// This method will return a SortedList of the child nodes.
		/// It will return null if there are no children nodes.
		/// </summary>
		/// <param name="childrenFieldName"></param>
		/// <returns></returns>
		public SortedList GetChildrenList(string childrenFieldName)
		{
			SortedList retlist = m_childrenFields[childrenFieldName] as SortedList;
			return retlist;
		}
	
		/// <summary>
		/// This method will return a SortedList keyed by the field names of the children nodes,
		/// each mapped to the SortedList of children for that field.
		/// </summary>
		/// <returns></returns>
		public SortedList GetChildrenFields()
		{
			return m_childrenFields;
		}
	
		public object Core
		{
			get
			{
				return m_core;
			}
		}
	
		protected void SetCore(object core)
		{
			m_core = core;
		}
	
		public virtual void Trace()
		{
			System.Diagnostics.Trace.WriteLine("DagNode " + "{");
			for (int i = 0; i < GetChildrenFields().Count; i++)
			{
				string fieldName = (string)GetChildrenFields().GetKey(i);
				SortedList children = (SortedList)GetChildrenFields().GetByIndex(i);
				System.Diagnostics.Trace.Indent();
				System.Diagnostics.Trace.WriteLine("<" + fieldName + "> =");
				System.Diagnostics.Trace.WriteLine("[");
				System.Diagnostics.Trace.Indent();
				foreach(DictionaryEntry de in children)
				{
					DagNode child = de.Key as DagNode; 
					child.Trace();
				}
				System.Diagnostics.Trace.Unindent();
				System.Diagnostics.Trace.WriteLine("]");
				System.Diagnostics.Trace.Unindent();
			}
			System.Diagnostics.Trace.WriteLine("}");
		}
		
		/// <summary>
		/// The new right node shares the same Core object but starts with no children. The
		/// synchronizer adds those.
		/// </summary>
		public virtual DagNode CreateRight()
		{
			DagNode n = new DagNode();
			n.SetCore(Core);
			return n;
		}

        private object m_core;
        private SortedList m_childrenFields;	
	}
}
