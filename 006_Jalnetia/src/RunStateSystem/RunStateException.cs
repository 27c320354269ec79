/*
 * Thrown by RunStateImpl when a requested state exceeds what the dependencies allow or a
 * dependency cycle is found; the protected constructor supports serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Jalnetia.RunStateSystem
{
	[Serializable]
	public class RunStateException : Exception
	{
		public RunStateException()
		{
		}
		public RunStateException(string message) : base(message)
		{
		}
		public RunStateException(string message, Exception inner) : base(message, inner)
		{
		}
		protected RunStateException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
