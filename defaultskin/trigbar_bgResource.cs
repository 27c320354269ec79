using System.Reflection;

namespace Jalnetia.Core.DefaultSkin
{
	/// <summary>
	/// Background of the trigger bar.
	/// </summary>
	public class trigbar_bgResource : ImageResource
	{
		public trigbar_bgResource()
			: base(Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalnetia.Core.DefaultSkin.trigbar_bg.png"), "trigbar_bg.png")
		{
		}
	}
}
