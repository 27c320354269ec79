using Jalnetia.Math;

namespace Jalnetia.Core
{
	/// <summary>
	/// A node that places its children by a local transform.
	/// </summary>
	public interface ITransform
	{
		/// <summary>
		/// The local transform.
		/// </summary>
		Transform Transform { get; set; }
	}
}
