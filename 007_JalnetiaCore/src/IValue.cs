namespace Jalnetia.Core
{
	/// <summary>
	/// A value that a node property may hold.
	/// </summary>
	public interface IValue
	{
	}
}
