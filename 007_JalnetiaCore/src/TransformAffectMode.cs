namespace Jalnetia.Core
{
	/// <summary>
	/// How a transform operation on a node is applied.
	/// </summary>
	public enum TransformAffectMode
	{
	}
}
