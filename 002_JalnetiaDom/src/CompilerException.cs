using System;
using System.Runtime.Serialization;

namespace Jalnetia.Dom
{
	/// <summary>
	/// Exception that occurs when compiling XML source.
	/// </summary>
	[Serializable]
	public class CompilerException : Exception
	{
		/// <summary>
		/// Every constructor that takes no error code relies on this initializer, so ErrorCode
		/// reports Undefined for them instead of the enum's zero value.
		/// </summary>
		private CompilerError m_errorCode = CompilerError.Undefined;

		/// <summary>
		/// Constructs a new <see cref="CompilerException"/>, without a message. 
		/// The error code will be set to "<see cref="CompilerError.Undefined"/>".
		/// </summary>
		public CompilerException() : base()
		{
		}

		/// <summary>
		/// Constructs a new <see cref="CompilerException"/> with a specified error 
		/// message. The error code will be set to "<see cref="CompilerError.Undefined"/>".
		/// </summary>
		/// <param name="message">Message that describes the error.</param>
		public CompilerException(string message) : base(message)
		{
		}

		/// <summary>
		/// Constructs a new <see cref="CompilerException"/> with a specified error 
		/// message and error code.
		/// </summary>
		/// <param name="message">Message that describes the error.</param>
		/// <param name="errorCode">Error code.</param>
		public CompilerException(string message, CompilerError errorCode) : base(message)
		{
			// Only the constructors that take an error code overwrite the Undefined default. The
			// message is kept separately by the base exception.
			m_errorCode = errorCode;
		}

		/// <summary>
		/// Constructs a new <see cref="CompilerException"/> with a specified error 
		/// message and a reference to the inner exception that is the cause of this 
		/// exception. The error code will be set to "<see cref="CompilerError.Undefined"/>".
		/// </summary>
		/// <param name="message">Message that describes the error.</param>
		/// <param name="inner">Exception that is the cause of the current exception.</param>
		public CompilerException(string message, Exception inner) : base(message, inner)
		{
		}

		/// <summary>
		/// Constructs a new <see cref="CompilerException"/> with a specified error 
		/// message, error code and a reference to the inner exception that is the 
		/// cause of this exception.
		/// </summary>
		/// <param name="message">Message that describes the error.</param>
		/// <param name="errorCode">Error code.</param>
		/// <param name="inner">Exception that is the cause of the current exception.</param>
		public CompilerException(string message, CompilerError errorCode, Exception inner) : base(message, inner)
		{
			// Same as the two-argument overload: the code is stored here, while the message and
			// inner exception go to the base class.
			m_errorCode = errorCode;
		}

		/// <summary>
		/// Constructs a new <see cref="CompilerException"/> with serialized data.
		/// </summary>
		/// <param name="info">The object that holds the serialized object data.</param>
		/// <param name="context">
		/// The contextual information about the source or destination.
		/// </param>
		protected CompilerException(SerializationInfo info, StreamingContext context) : 
			base(info, context)
		{
		}

		/// <summary>
		/// Error code.
		/// </summary>
		public CompilerError ErrorCode
		{
			// Read-only, so the code is fixed once construction finishes. Handlers can branch on
			// it without parsing the message text.
			get { return m_errorCode; }
		}
	}
}
