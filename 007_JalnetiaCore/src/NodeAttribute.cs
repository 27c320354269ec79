using System;

namespace Jalnetia.Core
{

	/// <summary>
	/// Attribute informing that the class is a Node.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class NodeAttribute : System.Attribute
	{
		#region Construction and Destruction
		/// <summary>
		/// Constructor
		/// </summary>
		public NodeAttribute()
		{
		}
		#endregion

		#region Properties and Get-Methods
		/// <summary>
		/// Gets or sets the default reference types.
		/// </summary>
		public string DefaultReferenceTypes
		{
			get { return defaultReferenceTypes; }
			set { defaultReferenceTypes = value; }
		}

		/// <summary>
		/// Gets or sets the type of proxy created for the node.
		/// </summary>
		public System.Type NodeProxyType
		{
			get { return m_nodeProxyType; }
			set { m_nodeProxyType = value; }
		}
		#endregion

		#region Member
		/// <summary>
		/// Not read by any code in this class; callers read it through the DefaultReferenceTypes
		/// property.
		/// </summary>
		private string defaultReferenceTypes;
		private System.Type m_nodeProxyType;
		#endregion
	}
}
