/*
 * Describes one left node that the right tree lacks, together with every place it must appear
 * there, each place being a left parent, a right parent and a field name. Apply makes the right
 * node through the left node's CreateRight, reports it to the IDagEdit, then links it under each
 * recorded right parent. ApplyInsert on its own links an already existing right node in the same
 * way.
 */
using System.Collections;

namespace Jalnetia.Dag
{
	/// <summary>
	/// Summary DAG description.
	/// </summary>
	public class DagCreateSpecification
	{
	
		public DagNode node;
		/// <summary>
		/// The constructors that take arguments always put one entry here, but the parameterless
		/// one leaves the list null, so the GetFirst methods and ApplyInsert need one of the other
		/// constructors.
		/// </summary>
		protected ArrayList m_parents;
	
		protected class ParentSpec
		{
			public DagNode leftParent;
			public DagNode rightParent;
			public string parentField;

			public ParentSpec(DagNode leftparent, DagNode rightparent, string _parentField)
			{
				rightParent = rightparent;
				leftParent = leftparent;
				parentField = _parentField;

			}
		}

		public DagCreateSpecification(DagNode left, DagNode leftParent, DagNode rightParent, string parentField)
		{
			node = left;
			m_parents = new System.Collections.ArrayList();
			m_parents.Add(new ParentSpec(leftParent, rightParent, parentField));
		}

		public DagCreateSpecification(DagNode left, DagNode leftParent, DagNode rightParent, string parentField, IDagEdit dagEdit) : this(left, leftParent, rightParent, parentField)
		{
			dagApplyChanges = dagEdit;
		}

		public DagCreateSpecification()
		{
		}
	
		public IDagEdit DagApplyChanges
		{
			get
			{
				return dagApplyChanges;
			}
			set
			{
				dagApplyChanges = value;
			}
		}
	
		public DagNode GetFirstRightParent()
		{
			return ((ParentSpec)m_parents[0]).rightParent;
		}

		public DagNode GetFirstLeftParent()
		{
			return ((ParentSpec)m_parents[0]).leftParent;
		}

		public string GetFirstParentField()
		{
			return ((ParentSpec)m_parents[0]).parentField;
		}
		public void AddParent(DagNode leftParent, DagNode rightParent, string parentField)
		{
			m_parents.Add(new ParentSpec(leftParent, rightParent, parentField));
		}
	
		public void ApplyInsert(DagNode rightNode)
		{
			for (int i = 0; i < m_parents.Count; i++)
			{
				ParentSpec p = m_parents[i] as ParentSpec;
				// Each placement is reported to the IDagEdit before the link is added to the
				// internal right tree.
				DagApplyChanges.AddChild(node, rightNode, p.leftParent, p.rightParent, p.parentField);
				p.rightParent.AddChild(p.parentField, rightNode);
			}	
		}
	
		public virtual DagNode Apply()
		{
			DagNode r = node.CreateRight() as DagNode;
		
			DagApplyChanges.CreateNode(node, r);
			ApplyInsert(r);
			return r;
		}
		private IDagEdit dagApplyChanges;
	}
}
