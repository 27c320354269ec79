/*
 * Holds one right-tree node queued for deletion. Apply only reports DeleteNode to its IDagEdit and
 * does not detach the node from any parent.
 */
namespace Jalnetia.Dag
{
/// <summary>
/// Summary DAG description.
/// </summary>
public class DagDeleteSpecification
{
	public DagDeleteSpecification(DagNode r)
			{
				node = r;
			}
			public DagDeleteSpecification(DagNode r, IDagEdit edit) : this(r)
			{
				dagApplyChanges = edit;
			}
	
			public DagNode Node
			{
				get
				{
					return node;
				}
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

		public void Apply()
			{
				DagApplyChanges.DeleteNode(node);
			}

		private DagNode node;
		private IDagEdit dagApplyChanges;
	}
}
