namespace Jalnetia.Core
{
	/// <summary>
	/// Stands for a node of another scene.
	/// </summary>
	public interface INodeProxy
	{
		/// <summary>
		/// Scene where the proxy is located.
		/// </summary>
		Scene Scene { get; }
	}
}
