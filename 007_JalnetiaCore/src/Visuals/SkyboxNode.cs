/*
 * Holds a skybox size as a Vector3 that can be given at construction or later; only a later set
 * through Size increments the visual age.
 */
using Jalnetia.Math;
using Jalnetia.Timing;

namespace Jalnetia.Core.Visuals
{
	public class SkyboxNode: VisualNode
	{
		// Constructors
		public SkyboxNode()
			: base()
		{
		}

		public SkyboxNode(string name)
			: base(name)
		{
		}

		public SkyboxNode(string name, Vector3 size)
			: base(name)
		{
			mySize = size;
		}

		[Property]
		public Vector3 Size
		{
			get
			{
				return mySize;
			}
			set
			{
				mySize = value;
				IncrementVisualAge();
			}
		}

		private Vector3 mySize;
	}
}
