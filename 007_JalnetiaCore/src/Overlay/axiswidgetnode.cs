/*
 * Watches the rotation of an assigned camera transform and calls IncrementVisualAge when that
 * rotation has moved by more than a small tolerance since the last recorded change. SubUpdate does
 * nothing until CameraTransform is set.
 */
using System;

using Jalnetia.Core;
using Jalnetia.Core.Visuals;
using Jalnetia.Math;

namespace Jalnetia.Core.Overlay
{
    [Node]
    public class AxisWidgetNode : WidgetNode
    {
        Quaternion m_previousCamera = Quaternion.Zero;
        private ITransform myCameraTransform;
        
        // Flag: has Dispose already been called?
        bool disposed = false;

        public AxisWidgetNode()
        {
            Init();
        }

        public AxisWidgetNode(string aName)
            : base(aName)
        {
            Init();
        }

        public ITransform CameraTransform
        {
            get
            {
                return myCameraTransform;
            }
            set
            {
                myCameraTransform = value;
            }
        }

        private void Init()
        {

        }

        internal override void SubUpdate()
        {
            if (myCameraTransform == null)
            { return; }

            // q is the inverse of the camera rotation, rebuilt from its rotation matrix.
            Quaternion q = new Quaternion( myCameraTransform.Transform.Rotation.GetRotationMatrix() ).Inverse();
            
            // dq is the relative rotation between the current and last recorded inverse. For unit
            // quaternions its scalar part S is 1 when the two are equal.
            Quaternion dq = Quaternion.Multiply( q.Inverse(), m_previousCamera );
            
            // A change counts only when S differs from 1 by more than 1e-5.
            if ( System.Math.Abs( dq.S - 1 ) > 0.00001 )
            {
                IncrementVisualAge();
                // The reference is updated only on a counted change, so slow drift builds up
                // against the last recorded rotation until it crosses the tolerance.
                m_previousCamera = q;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
