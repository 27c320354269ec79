using System;
using Jalnetia.Core;

namespace Jalnetia.Dom
{
	/// <summary>
	/// A route node whose Source and Target each hold one element.
	/// </summary>
	public class RouteNodeInstance : NodeInstance, IFormattable
	{
		public RouteNodeInstance() : base("RouteNode")
		{
		}
		
		public RouteNodeInstance(string source, string target)  : base("RouteNode")
		{
			Properties.GetOrCreate("Source").AddElement(source);
			Properties.GetOrCreate("Target").AddElement(target);
		}
		
		/// <summary>
		/// Ignores the format and provider.
		/// </summary>
		public string ToString(string format, IFormatProvider fp)
		{
			return base.ToString();
		}
	}
}
