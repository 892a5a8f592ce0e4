using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Windows Forms and the hidden window answer on the thread that made them: every test runs on one thread.
[assembly: CollectionBehavior(DisableTestParallelization = true, MaxParallelThreads = 1)]

namespace PririZo.Tests
{
	/// <summary>What the tests ask of the desktop: the message loop, and the user's own calls.</summary>
	internal static class Desktop
	{
		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern bool GetLayeredWindowAttributes(IntPtr hwnd, out uint crKey, out byte bAlpha, out uint dwFlags);

		/// <summary>Runs the message loop until the condition holds or two seconds pass.</summary>
		public static bool Pump(Func<bool> condition)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition() && watch.ElapsedMilliseconds < 2000)
			{
				Application.DoEvents();
				Thread.Sleep(5);
			}
			return condition();
		}

		public static Form ShowForm(string text)
		{
			Form form = new Form { Text = text };
			form.Show();
			Application.DoEvents();
			return form;
		}

		public static NativeInterop.Bounds WindowRect(IntPtr handle)
		{
			NativeInterop.Bounds bounds;
			Assert.True(NativeMethods.GetWindowRect(handle, out bounds));
			return bounds;
		}
	}
}
