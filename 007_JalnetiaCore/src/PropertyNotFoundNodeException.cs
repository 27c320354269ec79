using System;
using System.Runtime.Serialization;

namespace Jalnetia.Core
{

	/// <summary>
	/// Exception for a node property that is not found.
	/// </summary>
	[Serializable]
	public class PropertyNotFoundNodeException : NodeException
	{
		/// <summary>
		/// Construtor.
		/// </summary>
		public PropertyNotFoundNodeException()
		{
		}
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="message">Exception message.</param>
		public PropertyNotFoundNodeException(string message) : base(message)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="message">Exception Message.</param>
		/// <param name="inner">Inner exception.</param>
		public PropertyNotFoundNodeException(string message, Exception inner) : base(message, inner)
		{
		}

		/// <summary>
		/// Constructor used for serialization.
		/// </summary>
		protected PropertyNotFoundNodeException(SerializationInfo info, StreamingContext context):base(info, context)
		{
		}
	}
}
