using System.Collections.ObjectModel;

namespace Jalnetia.Dom
{
	/// <summary>
	/// Responisble for holding a collection of NodeInstance(s)
	///
	/// </summary>
	public class NodeInstanceCollection : Collection<NodeInstance>
	{
	}
}
