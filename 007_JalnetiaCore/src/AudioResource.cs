using Jalnetia.Graphics;

namespace Jalnetia.Core
{
	/// <summary>
	/// A resource used to hold an audio clip.
	/// </summary>
	public class AudioResource : Resource
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public AudioResource()
		{
		}
	}
}
