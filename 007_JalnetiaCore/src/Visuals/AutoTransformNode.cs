/*
 * Holds three auto-transform settings on a group node: an eye-movement tolerance, a rotate mode
 * and a scale-to-screen flag. Each setter stores the value, increments the visual age and raises a
 * change notification, but only when the new value differs from the stored one. Accept places this
 * node on the visitor's node path while the visitor's Apply call runs.
 */
using System;

namespace Jalnetia.Core.Visuals
{
    [Node(DefaultReferenceTypes = "visual,scene")]
    public class AutoTransformNode : GroupNode
    {
        public AutoTransformNode()
            : base()
        {
            
        }

        public AutoTransformNode(string name)
            : base(name)
        {
        }

        [Property]
        public double AutoUpdateEyeMovementTolerance
        {
            get
            {
                return m_autoUpdateEyeMovementTolerance;
            }
            set
            {
                // Equals skips the work for an unchanged value, so assigning the same tolerance
                // twice raises no notification and leaves the visual age alone.
                if (!m_autoUpdateEyeMovementTolerance.Equals(value))
                {
                    m_autoUpdateEyeMovementTolerance = value;
                    IncrementVisualAge();
                    OnPropertyChanged("AutoUpdateEyeMovementTolerance");
                }
            }
        }

        [Property]
        public AutoRotateMode AutoRotateMode
        {
            get
            {
                return m_autoRotateMode;
            }
            set
            {
                if (!m_autoRotateMode.Equals(value))
                {
                    m_autoRotateMode = value;
                    IncrementVisualAge();
                    OnPropertyChanged("AutoRotateMode");
                }
            }
        }

        [Property]
        public bool AutoScaleToScreen
        {
            get
            {
                return m_autoScaleToScreen;
            }
            set
            {
                if (!m_autoScaleToScreen.Equals(value))
                {
                    m_autoScaleToScreen = value;
                    IncrementVisualAge();
                    OnPropertyChanged("AutoScaleToScreen");
                }
            }
        }

        public override void Accept(NodeVisitor visitor)
        {
            // Push and pop bracket Apply, so the path the visitor sees during Apply ends at this
            // node and is restored afterwards.
            visitor.PushOntoNodePath(this);
            visitor.Apply(this);
            visitor.PopFromNodePath();
        }

        private double m_autoUpdateEyeMovementTolerance;
        private AutoRotateMode m_autoRotateMode;
        private bool m_autoScaleToScreen;
    }
}
