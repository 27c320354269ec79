/*
 * Base IDagEdit that makes no edits: each virtual callback only increments its own counter, so an
 * override keeps counting only if it calls the base. The counts are read and zeroed only through
 * the explicitly implemented ISynchronizerDiagnostics, so callers must cast to that interface.
 */
namespace Jalnetia.Dag
{
	/// <summary>
	/// Summary DAG description.
	/// </summary>
	public class DagEdit : ISynchronizerDiagnostics, IDagEdit
	{
		public virtual void RemoveChild(IDagNode rightNode, IDagNode rightParentNode, string parentField)
		{
			removeChildCount ++;
		}
		public virtual void AddChild(IDagNode leftNode, IDagNode rightNode, IDagNode leftParentNode, IDagNode rightParentNode, string parentField)
		{
			addChildCount ++;
		}
		public virtual void SynchronizeProperties(IDagNode l, IDagNode r)
		{
			syncCount ++;
		}
		public virtual void DeleteNode(IDagNode rightNode)
		{
			deleteCount ++;
		}
		public virtual void CreateNode(IDagNode leftNode, IDagNode rightNode)
		{
			createCount ++;
		}

		int ISynchronizerDiagnostics.SyncCount
		{
			get
			{
				return syncCount;
			}
		}

		int ISynchronizerDiagnostics.CreateCount
		{
			get
			{
				return createCount;
			}
		}

		int ISynchronizerDiagnostics.DeleteCount
		{
			get
			{
				return deleteCount;
			}
		}

		int ISynchronizerDiagnostics.AddChildCount
		{
			get
			{
				return addChildCount;
			}
		}
		int ISynchronizerDiagnostics.RemoveChildCount
		{
			get
			{
				return removeChildCount;
			}
		}

		/// <summary>
		/// Zeroes all five counters together.
		/// </summary>
		void ISynchronizerDiagnostics.ResetCounters()
		{
			syncCount = 0;
			createCount = 0;
			deleteCount = 0;
			addChildCount = 0;
			removeChildCount = 0;
		}

		private int syncCount;
		private int createCount;
		private int deleteCount;
		private int addChildCount;
		private int removeChildCount;

	}
}
