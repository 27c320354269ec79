using System;

namespace Jalnetia.Input
{
    /// <summary>
    /// The data of a mouse or keyboard event that an input device raises.
    /// </summary>
    [Serializable]
    public struct MouseKeyboardEventData
    {
        /// <summary>
        /// The key and the modifier keys held down with it.
        /// </summary>
        [Serializable]
        public struct KeyboardData
        {
            public KeyConstant myKey;
            public AcceleratorKeys myFlags;
        }

        /// <summary>
        /// The mouse motion: free X and Y movement and the wheel delta.
        /// </summary>
        [Serializable]
        public struct MouseData
        {
            public int myMouseFreeX;
            public int myMouseFreeY;
            public int myMouseDeltaZ;
        }

        public KeyboardData myKeyboardData;

        public MouseData myMouseData;
    }
}
