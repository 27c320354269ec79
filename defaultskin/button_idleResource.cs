using System.Reflection;

namespace Jalnetia.Core.DefaultSkin
{
	/// <summary>
	/// A trigger bar button at rest.
	/// </summary>
	public class button_idleResource : ImageResource
	{
		public button_idleResource()
			: base(Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalnetia.Core.DefaultSkin.button_idle.png"), "button_idle.png")
		{
		}
	}
}
