using System;

/// <summary>Places an overlay window over the screen.</summary>
internal static class Renderer
{
	private const uint SWP_NOACTIVATE = 0x10;
	private const uint SWP_SHOWWINDOW = 0x40;

	/// <summary>Puts the window at the rectangle, topmost, shown without taking focus.</summary>
	public static void Draw(IntPtr handle, int x, int y, int width, int height)
	{
		NativeMethods.SetWindowPos(handle, NativeMethods.HWND_TOPMOST, x, y, width, height, SWP_NOACTIVATE | SWP_SHOWWINDOW);
	}
}
