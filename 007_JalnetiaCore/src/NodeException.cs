using System;
using System.Runtime.Serialization;

namespace Jalnetia.Core
{
	/// <summary>
	/// Exception applicable to nodes.
	/// </summary>
	[Serializable]
	public class NodeException : System.Exception
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public NodeException()
		{
		}

		/// <summary>
		/// Construtor.
		/// </summary>
		/// <param name="message">Exception message.</param>
		public NodeException(string message) : base(message)
		{
		}

		/// <summary>
		/// Construtor.
		/// </summary>
		/// <param name="message">Exception message.</param>
		/// <param name="inner">Inner exception.</param>
		public NodeException(string message, Exception inner) : base(message, inner)
		{
		}

		/// <summary>
		/// Serialization constructor.
		/// </summary>
		protected NodeException(SerializationInfo info, StreamingContext context):base(info, context)
		{
		}
	}
}
