using System.Reflection;

namespace Jalnetia.Core.DefaultSkin
{
	/// <summary>
	/// The camera icon button of the navigation trigger bar.
	/// </summary>
	public class cam_icon_idleResource : ImageResource
	{
		public cam_icon_idleResource()
			: base(Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalnetia.Core.DefaultSkin.cam_icon_idle.png"), "cam_icon_idle.png")
		{
		}
	}
}
