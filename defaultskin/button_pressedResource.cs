using System.Reflection;

namespace Jalnetia.Core.DefaultSkin
{
	/// <summary>
	/// A trigger bar button held down.
	/// </summary>
	public class button_pressedResource : ImageResource
	{
		public button_pressedResource()
			: base(Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalnetia.Core.DefaultSkin.button_pressed.png"), "button_pressed.png")
		{
		}
	}
}
