/*
 * Carries the outcome of ResolveAndReplacePathsToNodeInstance: how many references were bound, how
 * many were left, and their path strings.
 */
namespace Jalnetia.Dom
{
	public class NodePathResolverResult
	{
	    private int m_resolvedPathsCount;
	    private int m_unresolvedPathsCount;
		private System.Collections.Specialized.StringCollection m_unresolvedPaths;

		/// <summary>
		/// Leaves both counts at zero and UnresolvedPaths null.
		/// </summary>
		public NodePathResolverResult() : base() {}

		public NodePathResolverResult(int resolved, int unresolved, System.Collections.Specialized.StringCollection unresolvedPaths)
		{
			m_resolvedPathsCount = resolved;
			m_unresolvedPathsCount = unresolved;
			// Keeps the caller's collection itself rather than a copy.
			m_unresolvedPaths = unresolvedPaths;
		}

		/// <summary>
		/// Gets or sets the ResolvedPathsCount.
		/// </summary>
		public int ResolvedPathsCount
		{
			get
			{
				return m_resolvedPathsCount;
			}
			set
			{
				m_resolvedPathsCount = value;
			}
		}

		/// <summary>
		/// Gets or sets the UnresolvedPathsCount.
		/// </summary>
		public int UnresolvedPathsCount
		{
			get
			{
				return m_unresolvedPathsCount;
			}
			set
			{
				m_unresolvedPathsCount = value;
			}
		}

		public System.Collections.Specialized.StringCollection UnresolvedPaths
		{
			get
			{
				return m_unresolvedPaths;
			}
			set
			{
				m_unresolvedPaths = value;
			}
		}
	}
}
