using System;
using System.Runtime.InteropServices;

/// <summary>user32 calls of the registered messages, the window hooks and the hidden window.</summary>
internal static partial class NativeMethods
{
	internal enum MessageFilter : uint
	{
		Allow = 1
	}

	[DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
	public static extern uint RegisterWindowMessage(string lpString);

	[DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

	[DllImport("user32.dll", CharSet = CharSet.Unicode)]
	public static extern int SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

	[DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
	public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

	[DllImport("user32.dll", SetLastError = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool ChangeWindowMessageFilterEx(IntPtr hWnd, uint message, MessageFilter action, IntPtr pChangeFilterStruct);

	[DllImport("user32.dll")]
	public static extern IntPtr SetWinEventHook(uint eventMin, uint eventMax, IntPtr hmodWinEventProc, WinEventHook.ProcHolder lpfnWinEventProc, uint idProcess, uint idThread, uint dwFlags);

	[DllImport("user32.dll")]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool UnhookWinEvent(IntPtr hWinEventHook);

	[DllImport("user32.dll", SetLastError = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool GetWindowRect(IntPtr hWnd, out NativeInterop.Bounds lpRect);

	[DllImport("user32.dll", SetLastError = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	static extern bool GetWindowPlacement(IntPtr hWnd, ref NativeInterop.Layout lpwndpl);

	/// <summary>The window's placement (WINDOWPLACEMENT).</summary>
	public static NativeInterop.Layout GetWindowPlacement(IntPtr hWnd)
	{
		NativeInterop.Layout layout = new NativeInterop.Layout();
		layout.Length = Marshal.SizeOf(typeof(NativeInterop.Layout));
		GetWindowPlacement(hWnd, ref layout);
		return layout;
	}
}
