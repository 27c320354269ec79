using System.Collections.Specialized;

namespace Jalnetia.Dom
{
	/// <summary>
	/// Structure to hold the result of a compilation of an animation source.
	/// </summary>
	[System.Serializable]
	public class CompileResult
	{
		/// <summary>
		/// No initializer, so the parameterless constructor leaves this at the enum's default zero
		/// value, not necessarily Undefined.
		/// </summary>
		private CompilerError m_errorCode;
		private StringCollection m_output = new StringCollection();

		/// <summary>
		/// Constructs a new <see cref="CompileResult"/> with an empty output list.
		/// </summary>
		public CompileResult()
		{
		}

		/// <summary>
		/// Constructs a new <see cref="CompileResult"/> with a concrete error code and an
		/// empty output list.
		/// </summary>
		/// <param name="errorCode">Error code.</param>
		public CompileResult(CompilerError errorCode)
		{
			m_errorCode = errorCode;
		}

		/// <summary>
		/// Constructs a new <see cref="CompileResult"/> with a concrete error code and
		/// a concrete output list.
		/// </summary>
		/// <param name="errorCode">Error code.</param>
		/// <param name="output">Compiler output.</param>
		public CompileResult(CompilerError errorCode, StringCollection output)
		{
			m_errorCode = errorCode;
			// Replaces the empty list with the caller's collection by reference, so later changes
			// on either side are shared. Passing null makes Output return null.
			m_output = output;
		}

		/// <summary>
		/// Constructs a new <see cref="CompileResult"/> with a concrete error code and
		/// a output list holding only one string: <paramref name="message"/>
		/// </summary>
		/// <param name="errorCode">Error code.</param>
		/// <param name="message">Message to be held on the output list.</param>
		public CompileResult(CompilerError errorCode, string message)
		{
			m_errorCode = errorCode;
			// Appends to the list created by the field initializer, so the result starts with
			// exactly this one message.
			m_output.Add(message);
		}

		/// <summary>
		/// Collection of compiler messages on the output.
		/// </summary>
		public StringCollection Output
		{
			// Returns the live collection rather than a copy, so callers can add messages after
			// construction.
			get { return m_output; }
		}

		/// <summary>
		/// Compiler error code.
		/// </summary>
		public CompilerError ErrorCode
		{
			get { return m_errorCode; }
		}
	}
}
