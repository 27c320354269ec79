using System;
using System.Runtime.Serialization;

namespace Jalnetia.Core
{
    /// <summary>
    /// The exception indicates a window mode is either not supported on a system 
    /// or is not available to the current display adapter.
    /// </summary>
    [Serializable]
    public class WindowModeNotSupportedException : NotSupportedException 
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowModeNotSupportedException"/> class
        /// </summary>
        public WindowModeNotSupportedException() { }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowModeNotSupportedException"/> class
        /// </summary>
        public WindowModeNotSupportedException(string message) : base(message) { }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowModeNotSupportedException"/> class
        /// </summary>
        public WindowModeNotSupportedException(string message, Exception inner) : base(message, inner) { }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowModeNotSupportedException"/> class
        /// </summary>
        protected WindowModeNotSupportedException(
          SerializationInfo info,
          StreamingContext context)
            : base(info, context) { }
    }
}
