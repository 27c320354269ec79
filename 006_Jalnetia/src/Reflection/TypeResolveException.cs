/*
 * Carries, besides the message, the name that failed to resolve and copies of the namespaces,
 * referenced assemblies and search paths that were tried. ToString prints all of these together
 * with the stack trace.
 */
namespace Jalnetia.Reflection
{
	using System;

	/// <summary>
	/// Summary description for TypeResolveException.
	/// </summary>
	[Serializable]
	public class TypeResolveException : System.Exception
	{
		public string Type;
		public string[] Using;
		public string[] ReferencedAssemblies;
		public string[] SearchPath;

		public TypeResolveException() : base() {}
		public TypeResolveException(string message) : base(message) {}
		public TypeResolveException(string message, System.Exception inner) : base(message, inner) {}
		protected TypeResolveException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}

		public override string ToString()
		{
			// Doubled braces print literal braces around each comma-joined list; the Type field
			// does not appear in the text.
			return string.Format("{0}: {1}\n where Using={{{2}}}, Refs={{{3}}} and Path={{{4}}}.\n{5}", typeof(TypeResolveException).ToString(), this.Message, string.Join(", ", this.Using), string.Join(", ", this.ReferencedAssemblies), string.Join(", ", this.SearchPath), this.StackTrace);
		}
	}
}
