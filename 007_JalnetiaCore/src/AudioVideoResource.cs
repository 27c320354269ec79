using Jalnetia.Graphics;

namespace Jalnetia.Core
{
	/// <summary>
	/// A resource used to hold an audiovideo clip.
	/// </summary>
	public class AudioVideoResource : Resource
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public AudioVideoResource()
		{
		}
	}
}
