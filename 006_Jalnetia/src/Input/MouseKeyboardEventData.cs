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

        public KeyboardData myKeyboardData;
    }
}
