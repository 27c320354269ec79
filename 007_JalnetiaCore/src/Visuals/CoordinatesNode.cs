/*
 * Holds a list of 3D points; a change to Points increments the visual age and is passed on to the
 * nodes that link to this one.
 */
using Jalnetia.Math;

namespace Jalnetia.Core.Visuals
{
	[Node(DefaultReferenceTypes = "visual,scene")]
	public class CoordinatesNode : VisualNode
	{
		public CoordinatesNode() 
			: base() 
		{
			m_points = new SimpleListProperty<Vector3>(this, "Points");
		}
		public CoordinatesNode(string name) 
			: base(name)
		{
			m_points = new SimpleListProperty<Vector3>(this, "Points");
		}

		#region Lists
		/// <summary>
		/// The list of 3D points used by a IndexedFaceSetNode
		/// </summary>
		[Property]
		public SimpleListProperty<Vector3> Points
		{
			get
			{
				return m_points;
			}
		}
		#endregion
		protected override void OnPropertyChanged(NodePropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if( e.PropertyName == "Points" )
			{
				IncrementVisualAge();
                // Each incoming link whose target resolves to this node has its source node told
                // that its linking property changed, so a referencing node reacts as if that
                // property had been set.
                foreach (Link inLink in IncomingLinks)
                {
                    if (!inLink.Target.IsNull() && inLink.Target.Target == this)
                    {
                        inLink.SourceNode.PropertyChanged(inLink.SourceProperty);
                    }
                }
			}
		}

		private SimpleListProperty<Vector3> m_points;
	}
}
