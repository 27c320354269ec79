/*
 * Forwards RefreshSplineTargetTransform to the host through the base Invoke, passing the current
 * method's name and the transform list as the only argument.
 */
using System.Collections.Generic;
using Jalnetia.Math;

namespace Jalnetia.Core.Animation
{
    public class MotionKeyframeSplineNodeRemoteObject : RuntimeRemoteObject, IMotionKeyframeSplineNode
    {
        #region constructors
        public MotionKeyframeSplineNodeRemoteObject(object host)
            : base(host)
        {
        }
        #endregion
        
        public void RefreshSplineTargetTransform(List<Transform> t)
        {
            Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name, new object[] { t });
        }
    }
}
