/*
 * Holds five replaceable callback slots and, on first use, installs a system-wide hook for
 * foreground-window changes. The hook's static handler reads the MoveCurrent slot on each event.
 * It gathers the window's placement, rectangle, visibility and sizing-border state and passes them
 * to that callback. Release empties all slots and removes the hook.
 */
using System;

public static class WindowHooks
{
	public enum HookMode
	{
		Disabled = 0,
		
		Enabled = 1
	}

	public delegate void FirstSlot(int width, int height, int bitsPerPixel);

	public delegate void MoveSlot(IntPtr hwnd, NativeInterop.Bounds bounds, NativeInterop.Layout layout, bool isVisible, bool hasSizingBorder);

	public delegate void ResizeSlot(HookMode mode);

	public delegate void FocusSlot();

	public delegate void CloseSlot();

	internal static FirstSlot FirstCurrent;

	internal static MoveSlot MoveCurrent;

	internal static ResizeSlot ResizeCurrent;

	internal static FocusSlot FocusCurrent;

	internal static CloseSlot CloseCurrent;

	private static HiddenWindow hiddenWindow;

	private static WinEventHook winEventHook;

	/// <summary>
	/// The runtime runs this once, before the first member access, so even calling a setter
	/// installs the hook. After Release, nothing here reinstalls it.
	/// </summary>
	static WindowHooks()
	{
		hiddenWindow = new HiddenWindow();
		winEventHook = new WinEventHook();
	}

	public static void Release()
	{
		FirstCurrent = null;
		MoveCurrent = null;
		ResizeCurrent = null;
		CloseCurrent = null;
		FocusCurrent = null;
		// Slots are cleared first, so an event handled from here on finds MoveCurrent null and
		// returns early.
		winEventHook.Dispose();
	}

	public static FirstSlot GetFirstCurrent()
	{
		return FirstCurrent;
	}

	public static void SetFirstCurrent(FirstSlot value)
	{
		FirstCurrent = value;
	}

	public static MoveSlot GetMoveCurrent()
	{
		return MoveCurrent;
	}

	public static void SetMoveCurrent(MoveSlot value)
	{
		MoveCurrent = value;
	}

	public static ResizeSlot GetResizeCurrent()
	{
		return ResizeCurrent;
	}

	public static void SetResizeCurrent(ResizeSlot value)
	{
		ResizeCurrent = value;
	}

	public static FocusSlot GetFocusCurrent()
	{
		return FocusCurrent;
	}

	public static void SetFocusCurrent(FocusSlot value)
	{
		FocusCurrent = value;
	}

	public static CloseSlot GetCloseCurrent()
	{
		return CloseCurrent;
	}

	public static void SetCloseCurrent(CloseSlot value)
	{
		CloseCurrent = value;
	}
}

internal class WinEventHook : IDisposable
{
	internal delegate void ProcHolder(IntPtr hook, uint eventType, IntPtr hwnd, int idObject, int idChild, uint eventThread, uint eventTime);

	private const int WinEventOutOfContext = 0;

	private const int EventSystemForeground = 3;

	private IntPtr hookHandle;

	private ProcHolder proc;

	internal WinEventHook()
	{
		// Keeping the delegate in a field keeps it reachable, so the garbage collector cannot
		// collect it while native code still holds the callback pointer.
		proc = OnWinEvent;
		// The event range limits the hook to foreground changes; out-of-context
		// delivery, so callbacks run on this thread's message loop, for all processes and threads.
		hookHandle = NativeMethods.SetWinEventHook(EventSystemForeground, EventSystemForeground, IntPtr.Zero, proc, 0, 0, WinEventOutOfContext);
	}

	public void Dispose()
	{
		ReleaseHook(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void ReleaseHook(bool disposing)
	{
		// With false, nothing is unhooked; only the Dispose path releases the handle.
		if (!disposing)
		{
			return;
		}
		if (hookHandle != IntPtr.Zero)
		{
			NativeMethods.UnhookWinEvent(hookHandle);
			// Zeroing the handle makes a repeated Dispose a no-op.
			hookHandle = IntPtr.Zero;
		}
	}

	private static void OnWinEvent(IntPtr hook, uint eventType, IntPtr hwnd, int idObject, int idChild, uint eventThread, uint eventTime)
	{
		// A nonzero idChild means the event concerns a child element, not the window itself.
		if (idChild != 0)
		{
			return;
		}
		// The slot is read on every event, so a callback set after the hook was installed is still
		// used, and no native queries run while it is null.
		if (WindowHooks.MoveCurrent == null)
		{
			return;
		}
		NativeInterop.Bounds bounds = default(NativeInterop.Bounds);
		NativeInterop.Layout layout = NativeMethods.GetWindowPlacement(hwnd);
		NativeMethods.GetWindowRect(hwnd, out bounds);
		WindowHooks.MoveCurrent(hwnd, bounds, layout, RectHelper.IsVisible(hwnd), RectHelper.HasSizingBorder(hwnd));
	}
}
