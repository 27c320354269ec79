using System;

namespace Jalnetia.Core
{
	/// <summary>
	/// This attribute is usefull for file version upgrades: Node property is renamed,
	/// and it needs to be accessed internally often through its name.
	/// The "Alias" attribute helps to detect if a old property name is asked for,
	/// and give the new name instead. That means that the data in the file needs to be loaded
	/// using the alias attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public sealed class NameAliasAttribute : System.Attribute
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="alias">Alias name.</param>
		public NameAliasAttribute(string alias)
		{
			// Holds the old name that should resolve to the member this attribute marks.
			m_aliasName = alias;
		}

		/// <summary>
		/// Alias name.
		/// </summary>
		public string Alias
		{
			get { return m_aliasName;}
		}

		private string m_aliasName;
	}
}
