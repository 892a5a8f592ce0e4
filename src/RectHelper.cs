using System;
using System.Runtime.InteropServices;

/// <summary>The two flags that WinEventHook hands on with a window.</summary>
internal static class RectHelper
{
	private const int GWL_STYLE = -16;
	private const int WS_THICKFRAME = 0x40000;

	[DllImport("user32.dll")]
	[return: MarshalAs(UnmanagedType.Bool)]
	static extern bool IsWindowVisible(IntPtr hWnd);

	/// <summary>Whether the window is visible.</summary>
	public static bool IsVisible(IntPtr hwnd)
	{
		return IsWindowVisible(hwnd);
	}

	/// <summary>Whether the window has a sizing border.</summary>
	public static bool HasSizingBorder(IntPtr hwnd)
	{
		return (NativeMethods.GetWindowLong(hwnd, GWL_STYLE) & WS_THICKFRAME) != 0;
	}
}
