namespace Jalnetia.Core
{
	/// <summary>
	/// Anything a Reference can point at: a Node, or a NodeProxy for a node of another scene.
	/// </summary>
	public interface IReferenceObject
	{
		object GetPropertyValueByName(string name);

		void SetPropertyByName(string propName, object value);
	}
}
