using System.Collections.Generic;
using Jalnetia.Math;

namespace Jalnetia.Core.Animation
{
	/// <summary>
	/// A motion spline, called on its node or through its remote object.
	/// </summary>
	public interface IMotionKeyframeSplineNode
	{
		/// <summary>
		/// Moves the spline targets to the given world transforms, one per target.
		/// </summary>
		void RefreshSplineTargetTransform(List<Transform> t);
	}
}
