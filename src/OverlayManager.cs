using System;

public class OverlayManager : System.IDisposable
{
    private bool disposed;

    public System.Collections.Generic.List<OverlayWindow> Forms = new System.Collections.Generic.List<OverlayWindow>();

    public OverlayManager()
    {
    }

    public void CloseAll()
    {
        if (Forms == null || Forms.Count <= 0)
        {
            return;
        }
        foreach (OverlayWindow form in Forms)
        {
            form.CloseOverlay();
        }
        Forms.Clear();
    }

    public void ApplyToAll(bool value)
    {
        foreach (OverlayWindow form in Forms)
        {
            form.UpdateState(value);
        }
    }

    public void ForwardToRenderer(IntPtr handle, int x, int y, int width, int height)
    {
        Renderer.Draw(handle, x, y, width, height);
    }

    public IntPtr AddForm(IntPtr owner, string text, bool state = false, bool transparent = true)
    {
        OverlayWindow form = new OverlayWindow(owner, state);
        Forms.Add(form);
        form.Text = text;
        form.UpdateState(state);
        IntPtr handle = form.Handle;
        if (transparent)
        {
            NativeMethods.SetLayeredWindowAttributes(handle, 0, 0, LayeredWindowFlags.Alpha);
        }
        return handle;
    }

    private IntPtr UpdateForm(int index, string text, bool state = false)
    {
        IntPtr handle = System.IntPtr.Zero;
        try
        {
            OverlayWindow form = Forms[index];
            handle = form.Handle;
            form.Text = text;
            form.UpdateState(state);
        }
        catch (System.Exception ex)
        {
            System.Windows.Forms.MessageBox.Show(ex.Message);
        }
        return handle;
    }

    public void AddMessage(IntPtr owner, int number, string message, int x, int y, int width, int height, bool state = false)
    {
        string text = string.Format(Module.DecodeString("", 13), message, number + 1);
        if (Forms != null && Forms.Count == 1)
        {
            IntPtr existing = UpdateForm(0, text, state);
            ForwardToRenderer(existing, x, y, width, height);
            return;
        }
        CloseAll();
        IntPtr handle = AddForm(owner, text, state, true);
        ForwardToRenderer(handle, x, y, width, height);
    }

    public void AddPositionedMessage(IntPtr owner, int number, string message, int x, int y, int width, int height, bool state = false)
    {
        IntPtr handle = AddForm(owner, string.Format(Module.DecodeString("", 18), message, number + 1), state, true);
        ForwardToRenderer(handle, x, y, width, height);
    }

    protected virtual void DisposeCore(bool disposing)
    {
        if (disposed)
        {
            return;
        }
        if (disposing)
        {
            CloseAll();
        }
        disposed = true;
    }

    public void Dispose()
    {
        DisposeCore(true);
        System.GC.SuppressFinalize(this);
    }
}
