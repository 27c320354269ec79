using System;
using Jalnetia.Core;

namespace Jalnetia.Dom
{
	/// <summary>
	/// A route node: the Route element's source and target, each "nodePath.field", held as
	/// RouteNode's SourceNode, SourceEvent, TargetNode and Target.
	/// </summary>
	public class RouteNodeInstance : NodeInstance, IFormattable
	{
		public RouteNodeInstance() : base("RouteNode")
		{
		}
		
		public RouteNodeInstance(string source, string target)  : base("RouteNode")
		{
			SetEnd("SourceNode", "SourceEvent", source);
			SetEnd("TargetNode", "Target", target);
		}

		/// <summary>
		/// Splits an end "nodePath.field" into the properties RouteNode holds: a reference to the
		/// node path, and the event or property name after the last dot.
		/// </summary>
		void SetEnd(string nodeProperty, string fieldProperty, string end)
		{
			int dot = end.LastIndexOf('.');
			Properties.GetOrCreate(nodeProperty).AddElement(new ReferenceInstance(end.Substring(0, dot)));
			Properties.GetOrCreate(fieldProperty).AddElement(end.Substring(dot + 1));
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
