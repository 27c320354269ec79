/*
 * Holds a list of 3D normal vectors; both constructors create it bound to this node under the name
 * Normals, so the property is never null after construction.
 */
using Jalnetia.Math;

namespace Jalnetia.Core.Visuals
{
	[Node]
	public class NormalsNode : VisualNode
	{
		public NormalsNode() 
			: base() 
		{
			m_normals = new SimpleListProperty<Vector3>(this, "Normals");
		}
		public NormalsNode(string name) 
			: base(name)
		{
			m_normals = new SimpleListProperty<Vector3>(this, "Normals");
		}

		#region Lists
		/// <summary>
		/// The list of 3D normal vectors
		/// </summary>
		[Property]
		public SimpleListProperty<Vector3> Normals
		{
			get
			{
				return m_normals;
			}
		}
		#endregion

		private SimpleListProperty<Vector3> m_normals;
	}
}
