using System;

namespace Jalnetia.Core
{
	/// <summary>
	/// Checks that a validation runs; flags combine.
	/// </summary>
	[Flags]
	public enum ValidateTypes
	{
		/// <summary>
		/// No check.
		/// </summary>
		None = 0,

		/// <summary>
		/// References hold the kinds and targets their properties expect.
		/// </summary>
		ReferenceProperties = 1,

		/// <summary>
		/// Values of simple properties are in range.
		/// </summary>
		SimpleProperties = 2,

		/// <summary>
		/// Nodes have the scene parents they allow.
		/// </summary>
		SceneParents = 4,

		/// <summary>
		/// The scene graph has no cycles.
		/// </summary>
		Dag = 8,

		/// <summary>
		/// Property values have the property's type.
		/// </summary>
		PropertyValueType = 16,

		/// <summary>
		/// Every check.
		/// </summary>
		Everything = ReferenceProperties | SimpleProperties | SceneParents | Dag | PropertyValueType
	}
}
