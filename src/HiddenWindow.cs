/*
 * Runs an invisible native window that turns display, work-area and registered cross-process
 * messages into calls on the callbacks in WindowHooks. On a display or work-area change it first
 * reinitializes SharedWindowState and resets Invert on any magnifier in RegistryStore, then calls
 * the hook.
 */
using System;
using System.Windows.Forms;
using System.Security.Permissions;



/// <summary>
/// HiddenWindow
/// </summary>
[PermissionSet(SecurityAction.Demand, Name="FullTrust")] 
internal sealed class HiddenWindow : NativeWindow
{
	private const int WM_SETTINGCHANGE = 0x001A;
	private const int WM_DISPLAYCHANGE = 0x007E;
	private const int SPI_SETWORKAREA = 0x002F;

	internal HiddenWindow()
	{
		CreateParams cp = new CreateParams();
		cp.Caption = string.Empty;
		// CreateHandle triggers OnHandleChange, so the handle is published and the registered
		// message allowed through the message filter before the constructor returns.
		this.CreateHandle(cp);
	}

	[PermissionSet(SecurityAction.Demand, Name="FullTrust")] 
	protected override void OnHandleChange()
	{
		SharedWindowState.HiddenWindowHandle = this.Handle;
		NativeMethods.ChangeWindowMessageFilterEx(this.Handle, WindowMessenger.RegisteredMessage, NativeMethods.MessageFilter.Allow, IntPtr.Zero);
	}

	[PermissionSet(SecurityAction.Demand, Name="FullTrust")] 
	protected override void WndProc(ref Message m)
	{
		if(m.Msg == WM_DISPLAYCHANGE)
		{
			SharedWindowState.InitializeWindowState();

			if(RegistryStore.Magnifier != null)
			{
				RegistryStore.Magnifier.Invert = false;
			}

			if(WindowHooks.FirstCurrent != null)
			{
				int bitsPerPixel = (int)m.WParam;
				int resolution = (int)m.LParam;
				// The new width sits in the low word of lParam and the height in the high word:
				// for 1920x1080, lParam 0x04380780 gives 1920 and 1080.
				int width = resolution & 0xFFFF;
				int height = resolution >> 16;
				WindowHooks.FirstCurrent(width, height, bitsPerPixel);
			}
		}
		else if(m.Msg == WM_SETTINGCHANGE && (int)m.WParam == SPI_SETWORKAREA)
		{
			SharedWindowState.InitializeWindowState();

			if(RegistryStore.Magnifier != null)
			{
				RegistryStore.Magnifier.Invert = false;
			}

			if(WindowHooks.CloseCurrent != null)
			{
				WindowHooks.CloseCurrent();
			}
		}
		else if(m.Msg == WindowMessenger.RegisteredMessage)
		{
			if(m.WParam == (IntPtr)(int)WindowMessenger.MessageCode.Code11)
			{
				if(WindowHooks.ResizeCurrent != null)
				{
					// The sender's lParam becomes the HookMode, so BroadcastRedraw arrives as mode
					// 0 and BroadcastRedrawOff as mode 1.
					WindowHooks.ResizeCurrent((WindowHooks.HookMode)(int)m.LParam);
				}
			}
			else if(m.WParam == (IntPtr)(int)WindowMessenger.MessageCode.Code12)
			{
				if(WindowHooks.FocusCurrent != null)
				{
					WindowHooks.FocusCurrent();
				}
			}
		}

		base.WndProc(ref m);
	}
}
