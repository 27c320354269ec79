/*
 * Defines SceneException and two subclasses, IdAlreadyExistsException and
 * InvalidSceneMemberException. Each has the four usual exception constructors, so callers can
 * catch one subclass specifically or both through SceneException.
 */
using System;
using System.Runtime.Serialization;

namespace Jalnetia.Core
{
    [Serializable]
    public class SceneException : Exception
    {
        public SceneException() { }
        public SceneException(string message) : base(message) { }
        public SceneException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Rebuilds the exception from serialized data, which the [Serializable] attribute needs
        /// for deserialization.
        /// </summary>
        protected SceneException(
          SerializationInfo info,
          StreamingContext context)
            : base(info, context) { }
    }
    
    /// <summary>
    /// Adds no members, so a catch of SceneException also catches it.
    /// </summary>
    [Serializable]
    public class IdAlreadyExistsException : SceneException
    {
        public IdAlreadyExistsException() { }
        public IdAlreadyExistsException(string message) : base(message) { }
        public IdAlreadyExistsException(string message, Exception inner) : base(message, inner) { }
        protected IdAlreadyExistsException(
          SerializationInfo info,
          StreamingContext context)
            : base(info, context) { }
    }
    
    /// <summary>
    /// Also derives from SceneException and only forwards its constructors to the base.
    /// </summary>
    [Serializable]
    public class InvalidSceneMemberException : SceneException
    {
        public InvalidSceneMemberException() { }
        public InvalidSceneMemberException(string message) : base(message) { }
        public InvalidSceneMemberException(string message, Exception inner) : base(message, inner) { }
        protected InvalidSceneMemberException(
          SerializationInfo info,
          StreamingContext context)
            : base(info, context) { }
    }
}
