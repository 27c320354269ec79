using System;
using System.Runtime.Serialization;

namespace Jalnetia.Dom
{
	/// <summary>
	/// Exception that <em>should</em> not occur during compilation.
	/// </summary>
	[Serializable]
	public class InternalCompilerException : Exception
	{
		/// <summary>
		/// Constructs a new <see cref="InternalCompilerException"/>, without a message.
		/// </summary>
		public InternalCompilerException() : base()
		{
		}

		/// <summary>
		/// Constructs a new <see cref="InternalCompilerException"/> with a specified error 
		/// message.
		/// </summary>
		/// <param name="message">Message that describes the error.</param>
		public InternalCompilerException(string message) : base(message)
		{
		}


		/// <summary>
		/// Constructs a new <see cref="InternalCompilerException"/> with a specified error 
		/// message and a reference to the inner exception that is the cause of this 
		/// exception.
		/// </summary>
		/// <param name="message">Message that describes the error.</param>
		/// <param name="inner">Exception that is the cause of the current exception.</param>
		public InternalCompilerException(string message, Exception inner) : base(message, inner)
		{
		}

		/// <summary>
		/// Constructs a new <see cref="InternalCompilerException"/> with serialized data.
		/// </summary>
		/// <param name="info">The object that holds the serialized object data.</param>
		/// <param name="context">
		/// The contextual information about the source or destination.
		/// </param>
		protected InternalCompilerException(SerializationInfo info, StreamingContext context) : 
			base(info, context)
		{
		}
	}
}
