using System;

namespace Jalnetia.Core
{

	/// <summary>
	/// Icon for nodes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class IconAttribute : System.Attribute
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="iconResource">Name for icon (not used).</param>
		public IconAttribute(string iconResource)
		{
			m_iconResource = iconResource;
		}

		/// <summary>
		/// not used.
		/// </summary>
		public string IconResource
		{
			// Always returns "Node", whatever name was passed to the constructor.
			get { return "Node"; }
		}

		private string m_iconResource;
	}
}
