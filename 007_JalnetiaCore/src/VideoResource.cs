using Jalnetia.Graphics;

namespace Jalnetia.Core
{
	/// <summary>
	/// A resource used to hold a video clip.
	/// </summary>
	public class VideoResource : Resource
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public VideoResource()
		{
		}
	}
}
