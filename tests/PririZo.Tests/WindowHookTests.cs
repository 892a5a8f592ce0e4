using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;

namespace PririZo.Tests
{
	public class WindowHookTests
	{
		private const uint WM_SETTINGCHANGE = 0x001A;
		private const uint WM_DISPLAYCHANGE = 0x007E;
		private const int SPI_SETWORKAREA = 0x002F;

		[Fact]
		public void ForegroundChangeReachesMoveCurrentUntilRelease()
		{
			using (Form form = Desktop.ShowForm("foreground"))
			{
				NativeMethods.SetWindowLong(form.Handle, -16, 0x40000);
				var moves = new List<Tuple<IntPtr, NativeInterop.Bounds, NativeInterop.Layout, bool, bool>>();
				WindowHooks.SetMoveCurrent((hwnd, bounds, layout, visible, sizable) => moves.Add(Tuple.Create(hwnd, bounds, layout, visible, sizable)));

				Assert.True(Desktop.SetForegroundWindow(form.Handle));
				var move = Assert.Single(moves);
				Assert.Equal(form.Handle, move.Item1);
				Assert.Equal(Desktop.WindowRect(form.Handle), move.Item2);
				Assert.Equal(move.Item2, move.Item3.NormalPosition);
				Assert.Equal(NativeInterop.Mode.Normal, move.Item3.ShowCommand);
				Assert.True(move.Item4);
				Assert.True(move.Item5);

				form.Hide();
				Application.DoEvents();
				NativeMethods.SetWindowLong(form.Handle, -16, 0);
				Desktop.SetForegroundWindow(form.Handle);
				Assert.Equal(new[] { false, false }, new[] { moves[1].Item4, moves[1].Item5 });
				Assert.Equal(NativeInterop.Mode.Low, moves[1].Item3.ShowCommand);

				WindowHooks.Release();
				Assert.Null(WindowHooks.GetMoveCurrent());
				WindowHooks.SetMoveCurrent((hwnd, bounds, layout, visible, sizable) => moves.Add(null));
				Desktop.SetForegroundWindow(form.Handle);
				Assert.Equal(2, moves.Count);
				WindowHooks.SetMoveCurrent(null);
			}
		}

		[Fact]
		public void DisplayAndWorkAreaChangesReachTheHiddenWindow()
		{
			using (Form form = Desktop.ShowForm("display"))
			using (ScreenMagnifier magnifier = new ScreenMagnifier(form))
			{
				RegistryStore.Magnifier = magnifier;
				int[] display = null;
				int closed = 0;
				WindowHooks.SetFirstCurrent((width, height, bits) => display = new[] { width, height, bits });
				WindowHooks.SetCloseCurrent(() => closed++);

				magnifier.Invert = true;
				NativeMethods.PostMessage(WindowMessenger.BroadcastHandle, WM_DISPLAYCHANGE, (IntPtr)24, (IntPtr)((768 << 16) | 1024));
				Assert.True(Desktop.Pump(() => display != null));
				Assert.Equal(new[] { 1024, 768, 24 }, display);
				Assert.False(magnifier.Invert);
				Assert.True(SharedWindowState.IsLoaded);

				magnifier.Invert = true;
				NativeMethods.PostMessage(WindowMessenger.BroadcastHandle, WM_SETTINGCHANGE, (IntPtr)SPI_SETWORKAREA, IntPtr.Zero);
				Assert.True(Desktop.Pump(() => closed == 1));
				Assert.False(magnifier.Invert);

				// another setting changes nothing
				magnifier.Invert = true;
				NativeMethods.PostMessage(WindowMessenger.BroadcastHandle, WM_SETTINGCHANGE, (IntPtr)0x0014, IntPtr.Zero);
				Assert.False(Desktop.Pump(() => closed > 1));
				Assert.True(magnifier.Invert);

				WindowHooks.SetFirstCurrent(null);
				WindowHooks.SetCloseCurrent(null);
				RegistryStore.Magnifier = null;
			}
		}

		[Fact]
		public void RegisteredMessagesReachFocusAndResize()
		{
			int focused = 0;
			var modes = new List<WindowHooks.HookMode>();
			WindowHooks.SetFocusCurrent(() => focused++);
			WindowHooks.SetResizeCurrent(mode => modes.Add(mode));

			WindowMessenger.BroadcastCommand();
			Assert.True(Desktop.Pump(() => focused == 1));
			WindowMessenger.BroadcastRedraw();
			WindowMessenger.BroadcastRedrawOff();
			Assert.True(Desktop.Pump(() => modes.Count == 2));
			Assert.Equal(new[] { WindowHooks.HookMode.Disabled, WindowHooks.HookMode.Enabled }, modes.ToArray());

			// a message to that one window reaches it the same way
			WindowMessenger.SendCommandToWindow(SharedWindowState.HiddenWindowHandle);
			Assert.True(Desktop.Pump(() => focused == 2));

			// the running program's window is found whatever its title
			using (Form form = Desktop.ShowForm("running"))
			{
				WindowMessenger.ActivateExistingInstance();
				Assert.Equal(form.Handle, SharedWindowState.WindowHandle);
			}

			WindowHooks.SetFocusCurrent(null);
			WindowHooks.SetResizeCurrent(null);
		}
	}
}
