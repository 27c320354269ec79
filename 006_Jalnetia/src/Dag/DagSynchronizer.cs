/*
 * Keeps its own right-hand copy of a DAG and, on each Synchronize, brings it in line with a given
 * left DAG, reporting every edit to an IDagEdit. A recursive walk merges each node pair's children
 * field by field in sorted key order. It records left-to-right matches in a dictionary, queues
 * creates for left-only children and queues deletes for right-only ones. The queues are then
 * drained in rounds, and a right node waiting for deletion can be reattached where an equal left
 * node needs a create, so a moved node is kept instead of being recreated. Last, each matched pair
 * gets SynchronizeProperties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Iesi.Collections;

namespace Jalnetia.Dag
{
	/// <summary>
	/// Summary DAG description.
	/// </summary>
	public class DagSynchronizer
	{
		public virtual void Synchronize(DagNode leftTree)
		{
			if (leftTree == null)
				throw new ArgumentNullException("leftTree");

			// Maps each left node already walked to its right counterpart. It is both the result
			// of the structural pass and the guard that makes a shared left node get walked only
			// once.
			Dictionary<object, DagNode> objdict = new System.Collections.Generic.Dictionary<object, DagNode>(new ObjectPtrComparer());
			// The pending lists exist only for this call and are set to null at the end, so the
			// queue helpers and CompareSyncTreeStructure work only inside Synchronize.
			m_pendingDeleteList = new ArrayList();
			m_pendingCreateList = new ArrayList();
		
			// The right root is made once, on the first call, from leftTree.CreateRight. Later
			// calls reuse it and compare whatever left root they are given against it.
			if (m_graphRoot == null)
			{
				m_graphRoot = leftTree.CreateRight();
			}
		
			CompareSyncTreeStructures(leftTree, m_graphRoot, objdict);
			ProcessPendingCreateDeleteQueue(objdict);
		
			m_pendingDeleteList = null;
			m_pendingCreateList = null;

			// Property sync runs only after all structural edits, for every recorded pair,
			// including pairs whose descent a hook stopped.
			foreach (DagNode a in objdict.Keys)
			{
				DagNode r = objdict[a];
				DagEdit.SynchronizeProperties(a, r);
			}
		}
		private ArrayList m_pendingCreateList;
		private ArrayList m_pendingDeleteList;
		/// <summary>
		/// Right root that persists across Synchronize calls; InternalDagRoot exposes it.
		/// </summary>
		private DagNode m_graphRoot;


		/// <summary>
		/// Writes the right tree through System.Diagnostics.Trace; before the first Synchronize has
		/// made a root, only the header lines are written.
		/// </summary>
		public virtual void TraceInternalDag()
		{
			Trace.WriteLine("Right tree (Synchronizers internal assumed version of it):");
			Trace.Indent();
			if (InternalDagRoot != null)
			{
				InternalDagRoot.Trace();
			}
		
			Trace.Unindent();
			Trace.WriteLine("- End of right tree.");
		}
		/// <summary>
		/// Target of all edits and property syncs. Subclasses override this to supply the IDagEdit
		/// that the specs and the walk report to.
		/// </summary>
		protected virtual IDagEdit DagEdit
		{
			get
			{
				return null;
			}
		}
		/// <summary>
		/// The factories pass the current DagEdit into each spec so that its Apply reports to the
		/// same target, and subclasses can return derived specs.
		/// </summary>
		protected virtual DagCreateSpecification CreateCreateSpecification(DagNode left, DagNode leftParent, DagNode rightParent, string parentField)
		{
			return new DagCreateSpecification(left, leftParent, rightParent, parentField, DagEdit);
		}

		protected virtual DagDeleteSpecification CreateDeleteSpecification(DagNode r)
		{
			return new DagDeleteSpecification(r)
				{
					DagApplyChanges = DagEdit
				};
		}
	
	
		protected virtual DagNode CreateNode()
		{
			return new DagNode();
		}
	
		/// <summary>
		/// Loops until both queues are empty, because applying a create walks the new node and can
		/// queue further creates and deletes.
		/// </summary>
		protected void ProcessPendingCreateDeleteQueue(Dictionary<object, DagNode> objdict)
		{
			while (m_pendingDeleteList.Count > 0 || m_pendingCreateList.Count > 0)
			{
				// First drops each delete whose node has since been matched to a left node,
				// because that node is still in use.
				for (int index = 0; index < m_pendingDeleteList.Count;)
				{
					DagDeleteSpecification dspec = m_pendingDeleteList[index] as DagDeleteSpecification;
					if (objdict.ContainsValue(dspec.Node))
					{
						//this delete spec can be removed.
						m_pendingDeleteList.RemoveAt(index);
					}
					else
					{
						index ++;
					}
				}
		
				// Unmatched children of a node about to be deleted are detached and queued too.
				// This lets a child still awaiting a create be moved instead of recreated; a moved
				// child is matched to the create's left node at once, so no later parent deletes it.
				// That match can bring back nodes of this list and give them new fields, so the walk
				// goes on from the current node's place and over a copy of its field names.
				for (int index = 0; index < m_pendingDeleteList.Count;)
				{
					DagDeleteSpecification r = m_pendingDeleteList[index] as DagDeleteSpecification;
					foreach (string fieldName in new ArrayList(r.Node.GetChildrenFields().Keys))
					{
						SortedList children = r.Node.GetChildrenList(fieldName);
						if (children != null)
						{
							SortedList copyChildren = children.Clone() as SortedList;

							foreach (DagNode child in copyChildren.Keys)
							{
								DagNode leftNode;
								// A matched child stays. An unmatched child is detached and queued
								// for deletion, unless a pending create claims it; then
								// AddDelayedDelete returns false and the child is walked against
								// that create's left node.
								if(!objdict.ContainsValue(child) && !AddDelayedDelete(child, r.Node, fieldName, objdict, out leftNode))
								{
									CompareSyncTreeStructures(leftNode, child, objdict);
								}
							}
						}
					}
					index = m_pendingDeleteList.IndexOf(r) + 1;
				}

				// Deletes run before creates in each round, so a node that is reinserted has
				// already been removed from its old place. A node matched since it was queued (a
				// shared node kept under another parent) stays.
				while (m_pendingDeleteList.Count > 0)
				{
					DagDeleteSpecification r = m_pendingDeleteList[0] as DagDeleteSpecification;
					m_pendingDeleteList.RemoveAt(0);
					if (!objdict.ContainsValue(r.Node))
						r.Apply();
				}
				{
					while (m_pendingCreateList.Count > 0)
					{
						DagCreateSpecification spec = m_pendingCreateList[0] as DagCreateSpecification;
						m_pendingCreateList.RemoveAt(0);
						// The left node may have been matched since this spec was queued, for
						// example by an earlier create in this pass that reached it through
						// another parent. In that case the existing right node is linked under
						// this spec's parents instead of being created again.
						if (objdict.ContainsKey(spec.node))
						{
							spec.ApplyInsert(objdict[spec.node]);
						}
						else
						{
							// Apply makes and links the right node. Walking the pair then queues
							// creates for the new node's left children, and this same inner loop
							// picks those up.
							DagNode rnode = spec.Apply();
							CompareSyncTreeStructure(spec.node, rnode, spec.GetFirstLeftParent(), spec.GetFirstRightParent(), spec.GetFirstParentField(), objdict);
						}
					}
				}
			}
		}
		/// <summary>
		/// Scans the queue with Equals against each queued right node and returns the first hit, or
		/// null. AddDelayedCreate also calls it with a left node.
		/// </summary>
		protected DagDeleteSpecification FindPendingDelete(DagNode node)
		{
			foreach (DagDeleteSpecification dspec in m_pendingDeleteList)
			{
				if (dspec.Node.Equals(node))
				{
					return dspec;
				}
			}
			return null;
		}
	
		/// <summary>
		/// Scans with Equals against each queued spec's left node and returns the first hit, or
		/// null. AddDelayedDelete also calls it with a right node.
		/// </summary>
		protected DagCreateSpecification FindPendingCreate(DagNode node)
		{
			foreach (DagCreateSpecification cspec in m_pendingCreateList)
			{
				if (cspec.node.Equals(node))
				{
					return cspec;
				}
			}
			return null;
		}
	
		/// <summary>
		/// Setting this replaces the right tree that the next Synchronize compares against; setting
		/// null makes the next call build a new root from the left root.
		/// </summary>
		protected DagNode InternalDagRoot
		{
			get
			{
				return m_graphRoot;
			}
			set
			{
				m_graphRoot = value;
			}
		}
		/// <summary>
		/// Returning true keeps the pair recorded but skips its children and Synchronized;
		/// SynchronizeProperties still runs for the pair.
		/// </summary>
		protected virtual bool Synchronizing(DagNode l, DagNode r)
		{
			return false;
		}

		/// <summary>
		/// In this class it has the same effect as Synchronizing and is checked after it.
		/// </summary>
		protected virtual bool ChildrenSynchronizing(DagNode l, DagNode r)
		{
			return false;
		}

		/// <summary>
		/// Called once every field of the pair has been compared, while the creates and deletes
		/// queued below the pair are not applied yet.
		/// </summary>
		protected virtual void Synchronized(DagNode l, DagNode r)
		{
		}

		/// <summary>
		/// Returns at once for a left node already in objdict, so a node shared by several parents
		/// is matched, and walked, only with the first right node paired with it.
		/// </summary>
		protected void CompareSyncTreeStructures(DagNode l, DagNode r, Dictionary<object, DagNode> objdict)
		{
			if (objdict.ContainsKey(l))
				return;
			objdict.Add(l, r);
			if (Synchronizing(l, r))
				return;
			if (ChildrenSynchronizing(l, r))
				return;
		
			// Fields from both sides are visited, so a field that only the right side has still
			// yields deletions for its children.
			HashedSet unionFieldNames = new HashedSet();
			foreach (string fieldName in l.GetChildrenFields().Keys)
			{
				unionFieldNames.Add(fieldName);
			}
			foreach (string fieldName in r.GetChildrenFields().Keys)
			{
				unionFieldNames.Add(fieldName);
			}
		
			foreach (string fieldName in unionFieldNames)
			{
				SortedList lchildren = l.GetChildrenList(fieldName);
				if (lchildren == null)
				{
					lchildren = new SortedList();
				}
				else
				{
					// Need to clone it because we modify its iterator.
					lchildren = lchildren.Clone() as SortedList;
				}
				SortedList rchildren = r.GetChildrenList(fieldName);
				if (rchildren == null)
				{
					rchildren = new SortedList();
				}
				else
				{
					// Cloned because the handlers below add children to r and remove children from
					// r during this walk.
					rchildren = rchildren.Clone() as SortedList;
				}
				IEnumerator leftIter = lchildren.GetEnumerator();
				IEnumerator rightIter = rchildren.GetEnumerator();
			
				bool leftValid = leftIter.MoveNext();
				bool rightValid = rightIter.MoveNext();
			
				// Merge walk over two lists sorted by key. For example, with left {A, C} and right
				// {B, C}: A sorts before B and is left-only, then B sorts before C and is
				// right-only, then C meets C and the pair is compared recursively.
				while (leftValid || rightValid)
				{
					int cmpResult = CompareEnumerators(leftValid, rightValid, leftIter, rightIter);
					if (cmpResult == 0)
					{
						//Comparision on left and right succeeded. 
						//Now lets compare the rest of their hierarchy
						DagNode lc = ((DictionaryEntry)leftIter.Current).Key as DagNode;
						DagNode rc = ((DictionaryEntry)rightIter.Current).Key as DagNode;
						CompareSyncTreeStructure(lc, rc, l, r, fieldName, objdict);
						leftValid = leftIter.MoveNext();
						rightValid = rightIter.MoveNext();
					}
					else if (cmpResult < 0)
					{
						// in left but not right. Choices: create in right or delete in left.
						DagNode leftChild = ((DictionaryEntry)leftIter.Current).Key as DagNode;
						onLeftButNotRight(leftChild, l, r, fieldName, objdict);
						leftValid = leftIter.MoveNext();
					}
					else //cmpResult > 0
					{
						DagNode rightChild = ((DictionaryEntry)rightIter.Current).Key as DagNode;
						rightValid = rightIter.MoveNext();
						onRightButNotLeft(rightChild, l, r, fieldName, objdict);
					}
				}
			}
			Synchronized(l, r);
		}
	
		/// <summary>
		/// Dispatches on which side exists: right only queues a delete, left only queues a create,
		/// and both present continues the walk. Callers pass both nodes when a queued node was
		/// reused.
		/// </summary>
		protected void CompareSyncTreeStructure(DagNode l, DagNode r, DagNode lparent, DagNode rparent, string parentField, Dictionary<object, DagNode> objdict)
		{
			if (l == null && r == null)
			{
				return;
			}
			if (l == null && r != null)
			{
				m_pendingDeleteList.Add(CreateDeleteSpecification(r));
			}
			else if (l != null && r == null)
			{
				m_pendingCreateList.Add(CreateCreateSpecification(l, lparent, rparent, parentField));
			}
			else // l != null && r != null
			{
				CompareSyncTreeStructures(l, r, objdict);
			}
		}
	
	
		/// <summary>
		/// If a pending create wants this right node, the node is moved: it is detached from its
		/// parent, linked under the create's parents, and the create's left node is returned with
		/// false so that the caller walks the pair. Otherwise the node is queued for deletion once,
		/// detached at once, and true is returned.
		/// </summary>
		private bool AddDelayedDelete(DagNode rightNode, DagNode rightParent, string rightParentFieldName, Dictionary<object, DagNode> objdict, out DagNode leftNode)
		{
			DagCreateSpecification createSpec = FindPendingCreate(rightNode);
			if (createSpec == null)
			{
				if (FindPendingDelete(rightNode) == null)
				{
					DagDeleteSpecification deleteSpec = CreateDeleteSpecification(rightNode);
					m_pendingDeleteList.Add(deleteSpec);
				}
				// The node is detached now, before the delete is applied, so AddDelayedCreate can
				// still reattach it elsewhere while it waits in the queue.
				rightParent.RemoveChild(rightParentFieldName, rightNode);
				DagEdit.RemoveChild(rightNode, rightParent, rightParentFieldName);

				leftNode = null;
				return true;
			}
			else
			{
				m_pendingCreateList.Remove(createSpec);
				rightParent.RemoveChild(rightParentFieldName, rightNode);
				DagEdit.RemoveChild(rightNode, rightParent, rightParentFieldName);
				createSpec.ApplyInsert(rightNode);
				leftNode = createSpec.node;
				return false;
			}
		}
		private void onRightButNotLeft(DagNode rightNode, DagNode leftParent, DagNode rightParent, string rightParentFieldName, Dictionary<object, DagNode> objdict)
		{
			DagNode leftNode;
			bool delayed = AddDelayedDelete(rightNode, rightParent, rightParentFieldName, objdict, out leftNode);
			if (!delayed)
			{
				CompareSyncTreeStructure(leftNode, rightNode, leftParent, rightParent, rightParentFieldName, objdict);
			}
		}

		/// <summary>
		/// Mirror of AddDelayedDelete. A right node waiting for deletion is revived under this
		/// parent and returned with false so that the caller compares it with leftNode. Otherwise a
		/// create is queued, or an existing create for the same left node gets this parent added,
		/// and true is returned.
		/// </summary>
		private bool AddDelayedCreate(DagNode leftNode, DagNode leftParent, DagNode rightParent, string rightParentFieldName, Dictionary<object, DagNode> objdict, out DagNode rightNode)
		{
			DagDeleteSpecification delspec = FindPendingDelete(leftNode);
			if (delspec == null)
			{
				DagCreateSpecification createSpec = FindPendingCreate(leftNode);
				if (createSpec != null)
				{
					// A left node reached through a second parent before it is created keeps a
					// single spec with several placements, so it is created once and linked under
					// each parent.
					createSpec.AddParent(leftParent, rightParent, rightParentFieldName);
				}
				else
				{
					m_pendingCreateList.Add(CreateCreateSpecification(leftNode, leftParent, rightParent, rightParentFieldName));
				}
				rightNode = null;
				return true;
			}
			else
			{
				DagNode r = delspec.Node;
				m_pendingDeleteList.Remove(delspec);
				rightParent.AddChild(rightParentFieldName, r);
				DagEdit.AddChild(leftNode, r, leftParent, rightParent, rightParentFieldName);
				rightNode = r;
				return false;
			}
		}

		private void onLeftButNotRight(DagNode leftNode, DagNode leftParent, DagNode rightParent, string rightParentFieldName, Dictionary<object, DagNode> objdict)
		{
			DagNode rightNode;
			bool delayed = AddDelayedCreate(leftNode, leftParent, rightParent, rightParentFieldName, objdict, out rightNode);
			if (!delayed)
			{
				CompareSyncTreeStructure(leftNode, rightNode, leftParent, rightParent, rightParentFieldName, objdict);
			}
		}
		/// <summary>
		/// Ordering for the merge walk: an exhausted side sorts after the other side, so leftovers
		/// come out as one-sided, and with both sides present the keys' CompareTo decides. It
		/// returns 0 when both sides are exhausted, a case the caller's loop never asks about.
		/// </summary>
		private static int CompareEnumerators(bool leftValid, bool rightValid, IEnumerator leftIter, IEnumerator rightIter)
		{
			if (leftValid && !rightValid)
			{
				return -1;
			}
			if (!leftValid)
			{
				if (rightValid)
				{
					return 1;
				}
			}
			if (!leftValid && !rightValid)
			{
				return 0;
			}
			DictionaryEntry leftEntry = (DictionaryEntry)leftIter.Current;
			DictionaryEntry rightEntry = (DictionaryEntry)rightIter.Current;
			return (leftEntry.Key as IComparable).CompareTo(rightEntry.Key as IComparable);
		}
	}
}
