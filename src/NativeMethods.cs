using System;
using System.Runtime.InteropServices;

/// <summary>user32, kernel32 and Magnification calls of the magnifier and the overlays.</summary>
internal static partial class NativeMethods
{
	public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);

	[DllImport("user32.dll", SetLastError = true)]
	public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

	[DllImport("user32.dll", SetLastError = true)]
	public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

	[DllImport("user32.dll", SetLastError = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool GetClientRect(IntPtr hWnd, ref ScreenRect lpRect);

	[DllImport("user32.dll", SetLastError = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

	[DllImport("user32.dll")]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool ClientToScreen(IntPtr hWnd, ref ScreenPoint lpPoint);

	[DllImport("user32.dll")]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool InvalidateRect(IntPtr hWnd, IntPtr lpRect, [MarshalAs(UnmanagedType.Bool)] bool bErase);

	[DllImport("user32.dll")]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool GetCursorPos(ref ScreenPoint lpPoint);

	[DllImport("user32.dll")]
	public static extern int GetSystemMetrics(int nIndex);

	[DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
	public static extern IntPtr CreateWindowEx(int dwExStyle, string lpClassName, string lpWindowName, int dwStyle, int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

	[DllImport("user32.dll")]
	public static extern void DisableProcessWindowsGhosting();

	[DllImport("user32.dll", SetLastError = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool SetLayeredWindowAttributes(IntPtr hwnd, uint crKey, byte bAlpha, LayeredWindowFlags dwFlags);

	[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
	public static extern IntPtr GetModuleHandle(string lpModuleName);

	[DllImport("Magnification.dll")]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool MagInitialize();

	[DllImport("Magnification.dll")]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool MagUninitialize();

	[DllImport("Magnification.dll")]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool MagGetColorEffect(IntPtr hwnd, ref FloatBuffer pEffect);

	[DllImport("Magnification.dll")]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool MagSetColorEffect(IntPtr hwnd, ref FloatBuffer pEffect);

	[DllImport("Magnification.dll")]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool MagSetWindowTransform(IntPtr hwnd, ref ZoomTransform pTransform);

	[DllImport("Magnification.dll")]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool MagSetWindowSource(IntPtr hwnd, ScreenRect rect);
}
