/*
 * Adds no members to NativeRendererException and forwards each constructor to it, giving
 * scene-graph errors a type of their own that handlers for the base still catch.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Jalnetia.Core.Rendering
{
	[Serializable()]
	public class SceneGraphNativeRendererException : NativeRendererException
	{
		public SceneGraphNativeRendererException ()
		: base()
		{
		} // SceneGraphNativeRendererException
		
		public SceneGraphNativeRendererException (string message)
		: base(message)
		{
		} // SceneGraphNativeRendererException

		public SceneGraphNativeRendererException (string message, System.Exception inner)
		: base(message, inner)
		{
		} // SceneGraphNativeRendererException
		
		/// <summary>
		/// Serialization constructor that restores state through the base class.
		/// </summary>
		protected SceneGraphNativeRendererException (SerializationInfo info, StreamingContext context)
		: base(info, context)
		{
		} // SceneGraphNativeRendererException
	} // SceneGraphNativeRendererException
} // Jalnetia.Core.Rendering
