using System;
using System.Windows.Forms;

/// <summary>The monitors and the handles and layout name that the windows share.</summary>
internal static class SharedWindowState
{
	private static Screen[] monitors;

	public static IntPtr HiddenWindowHandle;

	public static IntPtr WindowHandle;

	public static string CurrentKeyName;

	public static bool IsLoaded
	{
		get { return monitors != null; }
	}

	/// <summary>The monitors, one row of a layout each; read first if nothing has yet.</summary>
	public static Screen[] Monitors
	{
		get
		{
			if (!IsLoaded)
			{
				InitializeWindowState();
			}
			return monitors;
		}
	}

	public static void InitializeWindowState()
	{
		monitors = Screen.AllScreens;
	}

	public static int MonitorCount()
	{
		return Monitors.Length;
	}

	/// <summary>The primary monitor, which takes the rows past the last monitor.</summary>
	public static Screen PrimaryMonitor()
	{
		return Array.Find(Monitors, monitor => monitor.Primary);
	}
}
