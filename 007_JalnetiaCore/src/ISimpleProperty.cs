namespace Jalnetia.Core
{
	/// <summary>
	/// A property container holding values rather than references to nodes.
	/// </summary>
	public interface ISimpleProperty : IProperty
	{
	}
}
