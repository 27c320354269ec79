/*
 * Holds the count of resolved types and the names of types left unresolved.
 */
using System;

namespace Jalnetia.Dom
{
	[Serializable]
	public class TypeResolveResults
	{
		public TypeResolveResults(int resolvedTypesCount)
		{
			// Creates an empty collection, so UnresolvedTypes starts non-null and empty.
			m_resolvedTypesCount = resolvedTypesCount;
			m_unresolvedTypes = new System.Collections.Specialized.StringCollection();
		}

		public TypeResolveResults(int resolvedTypesCount, System.Collections.Specialized.StringCollection unresolvedTypes)
		{
			m_resolvedTypesCount = resolvedTypesCount;
			// Keeps the given collection itself, which may be null.
			m_unresolvedTypes = unresolvedTypes;
		}

		/// <summary>
		/// Gets the ResolvedTypesCount.
		/// </summary>
		public int ResolvedTypesCount
		{
			get
			{
				return m_resolvedTypesCount;
			}
		}

		public System.Collections.Specialized.StringCollection UnresolvedTypes
		{
			get
			{
				return m_unresolvedTypes;
			}
		}

		private int m_resolvedTypesCount;
		private System.Collections.Specialized.StringCollection m_unresolvedTypes;
	}
}
