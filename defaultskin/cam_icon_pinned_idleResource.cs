using System.Reflection;

namespace Jalnetia.Core.DefaultSkin
{
	/// <summary>
	/// The camera icon button of a pinned navigation trigger bar.
	/// </summary>
	public class cam_icon_pinned_idleResource : ImageResource
	{
		public cam_icon_pinned_idleResource()
			: base(Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalnetia.Core.DefaultSkin.cam_icon_pinned_idle.png"), "cam_icon_pinned_idle.png")
		{
		}
	}
}
