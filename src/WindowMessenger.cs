/*
 * Sends commands between processes as one message registered by name, with the command code in
 * wParam and any argument in lParam. Most methods post to a single window or broadcast to every
 * top-level window without waiting, and a hidden window such as HiddenWindow decodes Code11 and
 * Code12 on the receiving side. QueryWindowState and CloseMainWindow instead send synchronously
 * and wait for the target to handle the message.
 */
using System;

public static class WindowMessenger
{
    #region public static field
    /// <summary>
    /// 0xffff is HWND_BROADCAST, so PostMessage delivers to all top-level windows.
    /// </summary>
    public static readonly IntPtr BroadcastHandle = new IntPtr(0xffff);
    #endregion

    #region internal static field
    internal static UInt32 RegisteredMessage = 0;
    #endregion

    #region private const
    private const uint WM_CLOSE = 0x0010;
    #endregion

    #region static construct
    static WindowMessenger()
    {
        // RegisterWindowMessage returns the same value for the same string in every process of the
        // session, which lets separate instances recognise each other's messages.
        RegisteredMessage = NativeMethods.RegisterWindowMessage("VirtualDataMachine");
    }
    #endregion

    #region static Message 
    #region Minimize Window
    public static void MinimizeWindow(IntPtr hWnd)
    {
        NativeMethods.PostMessage(hWnd, RegisteredMessage, (IntPtr)(int)MessageCode.Code3, IntPtr.Zero);
    }
    #endregion
    #region Restore Window
    public static void RestoreWindow(IntPtr hWnd)
    {
        NativeMethods.PostMessage(hWnd, RegisteredMessage, (IntPtr)(int)MessageCode.Code8, IntPtr.Zero);
    }
    #endregion
    #region Maximize Window
    public static void MaximizeWindow(IntPtr hWnd)
    {
        NativeMethods.PostMessage(hWnd, RegisteredMessage, (IntPtr)(int)MessageCode.Code5, IntPtr.Zero);
    }
    #endregion
    #region Post Command
    public static void PostCommand(IntPtr hWnd, int nValue)
    {
        NativeMethods.PostMessage(hWnd, RegisteredMessage, (IntPtr)(int)MessageCode.Code0, (IntPtr)nValue);
    }
    #endregion
    #region Close Window
    public static void CloseWindow(IntPtr hWnd)
    {
        NativeMethods.PostMessage(hWnd, RegisteredMessage, (IntPtr)(int)MessageCode.Code1, IntPtr.Zero);
    }
    #endregion
    #region Broadcast Destroy
    public static void BroadcastDestroy()
    {
        NativeMethods.PostMessage(BroadcastHandle, RegisteredMessage, (IntPtr)(int)MessageCode.Code2, IntPtr.Zero);
    }
    #endregion
    #region Broadcast Command
    public static void BroadcastCommand()
    {
        NativeMethods.PostMessage(BroadcastHandle, RegisteredMessage, (IntPtr)(int)MessageCode.Code12, IntPtr.Zero);
    }
    #endregion
    #region Send Command To Window
    public static void SendCommandToWindow(IntPtr hWnd)
    {
        NativeMethods.PostMessage(hWnd, RegisteredMessage, (IntPtr)(int)MessageCode.Code12, IntPtr.Zero);
    }
    #endregion
    #region Broadcast Redraw
    public static void BroadcastRedraw()
    {
        NativeMethods.PostMessage(BroadcastHandle, RegisteredMessage, (IntPtr)(int)MessageCode.Code11, (IntPtr)0);
    }
    #endregion
    #region Broadcast Redraw Off
    public static void BroadcastRedrawOff()
    {
        NativeMethods.PostMessage(BroadcastHandle, RegisteredMessage, (IntPtr)(int)MessageCode.Code11, (IntPtr)1);
    }
    #endregion

    #region Activate Existing Instance
    public static void ActivateExistingInstance()
    {
        // No title is given, so any top-level window with this class name can match.
        IntPtr hWnd = NativeMethods.FindWindow("WindowsForms10.Window.8.app", null);

        if (hWnd != NativeInterop.NullHandle)
        {
            // The handle is stored in SharedWindowState before Code4 is posted to it.
            SharedWindowState.WindowHandle = hWnd;
            NativeMethods.PostMessage(hWnd, RegisteredMessage, (IntPtr)(int)MessageCode.Code4, IntPtr.Zero);
        }
    }
    #endregion

    #region Query Window State
    public static int QueryWindowState(IntPtr hWnd)
    {
        // SendMessage blocks until the target's window procedure returns, and that return value is
        // passed back as the state.
        return NativeMethods.SendMessage(hWnd, RegisteredMessage, (IntPtr)(int)MessageCode.Code17, IntPtr.Zero);
    }
    #endregion

    #region Post Value
    public static void PostValue(IntPtr hWnd, uint uValue)
    {
        NativeMethods.PostMessage(hWnd, RegisteredMessage, (IntPtr)(int)MessageCode.Code18, (IntPtr)(long)uValue);
    }
    #endregion

    #region Main Window Handle
    public static IntPtr MainWindowHandle
    {
        get
        {
            // Unlike ActivateExistingInstance, this lookup also requires the title, so only a
            // window with that exact caption matches.
            return NativeMethods.FindWindow("WindowsForms10.Window.8.app", "Virtual DataMachine");
        }
    }
    #endregion

    #region Close Main Window
    /// <summary>
    /// Reading this property has a side effect: it sends WM_CLOSE and waits for it to be handled,
    /// returning true, or returns false when no main window is found.
    /// </summary>
    public static bool CloseMainWindow
    {
        get
        {
            IntPtr hWnd = MainWindowHandle;

            if (hWnd != NativeInterop.NullHandle)
            {
                NativeMethods.SendMessage(hWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                return true;
            }
            return false;
        }
    }
    #endregion

    #region enum MessageCode
    /// <summary>
    /// Codes travel in wParam; the receiving window decides what each one means, and HiddenWindow
    /// acts only on Code11 and Code12.
    /// </summary>
    internal enum MessageCode
    {
        Code0 = 0,
        Code1 = 1,
        Code2 = 2,
        Code3 = 3,
        Code4 = 4,
        Code5 = 5,
        Code6 = 6,
        Code7 = 7,
        Code8 = 8,
        Code9 = 9,
        Code10 = 10,
        Code11 = 11,
        Code12 = 12,
        Code13 = 13,
        Code14 = 14,
        Code15 = 15,
        Code16 = 16,
        Code17 = 17,
        Code18 = 18
    }
    #endregion

    #endregion
}
