namespace Jalnetia.Core
{
	/// <summary>
	/// A value that never changes once built, so it is shared by reference.
	/// </summary>
	public interface IImmutableValue : IValue
	{
	}
}
