using System;

namespace Jalnetia.Core
{
	/// <summary>
	/// Node property attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class PropertyAttribute : System.Attribute
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public PropertyAttribute()
		{
			m_isManaged = true;
			// By default a property is both managed by NodePropertyManager and settable from
			// configuration.
			m_isConfigurable = true;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="isManaged">If true, the property is managed by the NodePropertyManager.</param>
		/// <param name="isConfigurable">If true, then node property can be set in configuration file.</param>
		public PropertyAttribute(bool isManaged, bool isConfigurable)
		{
			// An unmanaged property is never cached, so the configurable flag alone has no effect
			// on it in the property manager.
			m_isManaged = isManaged;
			m_isConfigurable = isConfigurable;
		}

		/// <summary>
		/// Gets a value indicating whether [is managed].
		/// </summary>
		/// <value><c>true</c> if [is managed]; otherwise, <c>false</c>.</value>
		public bool IsManaged
		{ 
			get
			{
				return m_isManaged;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is configurable.
		/// </summary>
		/// <value><c>true</c> if this instance is configurable; otherwise, <c>false</c>.</value>
		public bool IsConfigurable
		{
			get
			{
				return m_isConfigurable;
			}
		}
		#region Members
		bool m_isManaged;
		bool m_isConfigurable;
		#endregion
	}
}
