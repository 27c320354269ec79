using Jalnetia.Graphics;

// The images of the default skin: the trigger bar, its buttons and its camera icons. The art is
// missing, so each is a blank placeholder of one transparent pixel.
namespace Jalnetia.Core.DefaultSkin
{
	public class trigbar_bgResource : ImageResource
	{
		public trigbar_bgResource() : base(1, 1, PixelFormat.R8G8B8A8, new byte[4], "trigbar_bg") { }
	}

	public class button_idleResource : ImageResource
	{
		public button_idleResource() : base(1, 1, PixelFormat.R8G8B8A8, new byte[4], "button_idle") { }
	}

	public class button_pressedResource : ImageResource
	{
		public button_pressedResource() : base(1, 1, PixelFormat.R8G8B8A8, new byte[4], "button_pressed") { }
	}

	public class cam_icon_idleResource : ImageResource
	{
		public cam_icon_idleResource() : base(1, 1, PixelFormat.R8G8B8A8, new byte[4], "cam_icon_idle") { }
	}

	public class cam_icon_pinned_idleResource : ImageResource
	{
		public cam_icon_pinned_idleResource() : base(1, 1, PixelFormat.R8G8B8A8, new byte[4], "cam_icon_pinned_idle") { }
	}
}
