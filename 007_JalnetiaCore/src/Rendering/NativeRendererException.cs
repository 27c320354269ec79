using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Jalnetia.Core.Rendering
{
	/// <summary>
	/// NativeRendererException is a wrapper around exceptions that are
	/// set on the native side of the renderer and released on the managed
	/// side of the renderer.  It can handle chaining exceptions so that
	/// we can figure out what exceptions were generated on the native
	/// side of the renderer.
	/// </summary>
	[Serializable]
	public class NativeRendererException : System.Exception
	{
		public NativeRendererException ()
		{
		} // NativeRendererException

		public NativeRendererException (string message)
		: base(message)
		{
		} // NativeRendererException

		public NativeRendererException (string message, System.Exception innerException)
		: base(message, innerException)
		{
		} // NativeRendererException

		/// <summary>
		/// The serialization constructor lets the exception cross serialization boundaries, as the
		/// Serializable attribute requires.
		/// </summary>
		protected NativeRendererException (SerializationInfo info, StreamingContext context)
		: base(info, context)
		{
		} // NativeRendererException
	} // NativeRendererException
} // Jalnetia.Core.Rendering
