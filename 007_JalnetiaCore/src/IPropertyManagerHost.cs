namespace Jalnetia.Core
{
	/// <summary>
	/// Owner of values kept by a NodePropertyManager, told when one of them changes.
	/// </summary>
	public interface IPropertyManagerHost
	{
		/// <summary>
		/// Called when a managed value of this host changes.
		/// </summary>
		void PropertyChangedEventHandler(object sender, PropertyChangedEventArgs e);
	}
}
