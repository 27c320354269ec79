using System;

namespace Jalnetia.Input
{
    /// <summary>
    /// The data of a 3D mouse event: the cap's three axes and three rotations, or the button.
    /// </summary>
    [Serializable]
    public struct SpacemouseEventData
    {
        public float myXAxis;
        public float myYAxis;
        public float myZAxis;
        public float myXAxisRot;
        public float myYAxisRot;
        public float myZAxisRot;
        public SpacemouseButton myButton;
    }
}
