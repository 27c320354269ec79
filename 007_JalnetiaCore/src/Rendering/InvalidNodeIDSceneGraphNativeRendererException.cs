/*
 * Adds no members to SceneGraphNativeRendererException and only forwards each constructor to it,
 * so handlers for that type or for NativeRendererException also catch this one.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Jalnetia.Core.Rendering
{
	/// <summary>
	/// Serializable is not inherited, so each derived exception repeats it.
	/// </summary>
	[Serializable()]
	public class InvalidNodeIDSceneGraphNativeRendererException : SceneGraphNativeRendererException
	{
		public InvalidNodeIDSceneGraphNativeRendererException ()
		: base()
		{
		} // InvalidNodeIDSceneGraphNativeRendererException

		public InvalidNodeIDSceneGraphNativeRendererException (string message)
		: base(message)
		{
		} // InvalidNodeIDSceneGraphNativeRendererException

		public InvalidNodeIDSceneGraphNativeRendererException (string message, System.Exception inner)
		: base(message, inner)
		{
		} // InvalidNodeIDSceneGraphNativeRendererException

		/// <summary>
		/// Used during deserialization to restore state through the base class.
		/// </summary>
		protected InvalidNodeIDSceneGraphNativeRendererException (SerializationInfo info, StreamingContext context)
		: base(info, context)
		{
		} // InvalidNodeIDSceneGraphNativeRendererException
	} // InvalidNodeIDSceneGraphNativeRendererException
} // Jalnetia.Core.Rendering
