using System;
using System.Runtime.Serialization;

using log4net;
using Jalnetia.Math;

namespace Jalnetia.Core.Rendering
{
	[Serializable]
	public class RenderGraphSychronizerException : Exception
	{
		public RenderGraphSychronizerException ()
		{
		}

		public RenderGraphSychronizerException (string message) : base (message)
		{
		}

		public RenderGraphSychronizerException (string message, Exception inner) : base (message, inner)
		{
		}

		protected RenderGraphSychronizerException (
		  SerializationInfo info,
		  StreamingContext context) : base (info, context)
		{
		}

	}

	/// <summary>
	/// A child entry of a node: the field name (first) and the child or list of children (second).</summary>
	internal class Pair
	{
		public Pair (object f, object s)
		{
			first = f;
			second = s;
		}

		public object first;
		public object second;
	}
}
