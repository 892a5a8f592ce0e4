/*
 * Shows a magnified live view of the screen inside a Windows Forms host through the Windows
 * Magnification API, drawn in a magnifier child window that covers the host's client area. The
 * constructor initializes the API, creates that window and starts a 10 ms timer. Each tick points
 * the magnified source at the screen area behind the host's client area, shrunk by the zoom
 * factor, while FollowCursor points it at the area starting at the cursor instead. Zoom, the
 * colour-effect properties and BordersHidden change the magnifier transform, its colour matrix or
 * the host's window style at any time. Dispose stops the timer, detaches the resize handler and
 * uninitializes the API.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

public class ScreenMagnifier : IDisposable
{
    [NonSerialized]
    internal string cachedText;

    /// <summary>
    /// Reading Host.Handle here forces the host's native window to exist. The extended style
    /// (GWL_EXSTYLE, index -20) is saved before any change, so BordersHidden always builds on the
    /// original style. When MagInitialize fails, no magnifier window or timer runs, and the methods
    /// that check the window handle do nothing.
    /// </summary>
    public ScreenMagnifier(System.Windows.Forms.Form Host)
    {
        if (Host == null)
        {
            throw new ArgumentNullException("Host");
        }

        this._host = Host; this._zoom = 1.0F;

        this._hostHandle = Host.Handle;
        this._hostStyle = NativeMethods.GetWindowLong(this._hostHandle, -20);

        this._host.Resize += new EventHandler(this.Host_Resize);
        this._host.FormClosing += new FormClosingEventHandler(this.Host_FormClosing);

        this._timer = new System.Windows.Forms.Timer();
        this._timer.Tick += new EventHandler(this.Timer_Tick);

        this._isInit = NativeMethods.MagInitialize();

        if (this._isInit)
        {
            this.CreateMagnifierWindow();
            this._timer.Enabled = false;
            this._timer.Interval = 10;
            this._timer.Enabled = true;
        }
    }

    /// <summary>
    /// This is process-wide: Windows will not swap a hung window of this process for a ghost
    /// window.
    /// </summary>
    public void DisableGhosting()
    {
        NativeMethods.DisableProcessWindowsGhosting();
    }

    /// <summary>
    /// The getter is true only when the current colour matrix equals the grayscale matrix element
    /// for element. Setting false writes the identity matrix, which also clears Invert or Sepia.
    /// Only one effect holds at a time, because each setter replaces the whole matrix.
    /// </summary>
    public bool Grayscale
    {
        get
        {
            FloatBuffer effect = new FloatBuffer();
            NativeMethods.MagGetColorEffect(this._magWindow, ref effect);
            FloatBuffer grayscaleEffect = new FloatBuffer
            {
                Values = ColorMatrices.Grayscale()
            };

            return effect.Values.SequenceEqual(grayscaleEffect.Values);
        }
        set
        {
            if (value)
            {
                FloatBuffer effect = new FloatBuffer
                {
                    Values = ColorMatrices.Grayscale()
                };
                NativeMethods.MagSetColorEffect(this._magWindow, ref effect);
                return;
            }
            FloatBuffer matrix = new FloatBuffer
            {
                Values = ColorMatrices.Identity()
            };
            NativeMethods.MagSetColorEffect(this._magWindow, ref matrix);
        }
    }

    /// <summary>
    /// Works the same way as Grayscale, with the non-inverted-flag invert matrix: any other active
    /// effect makes the getter false, and clearing it resets to identity.
    /// </summary>
    public bool Invert
    {
        get
        {
            FloatBuffer effect = new FloatBuffer();
            NativeMethods.MagGetColorEffect(this._magWindow, ref effect);
            FloatBuffer invertEffect = new FloatBuffer
            {
                Values = ColorMatrices.Invert(false)
            };

            return effect.Values.SequenceEqual(invertEffect.Values);
        }
        set
        {
            if (value)
            {
                FloatBuffer effect = new FloatBuffer
                {
                    Values = ColorMatrices.Invert(false)
                };
                NativeMethods.MagSetColorEffect(this._magWindow, ref effect);
                return;
            }
            FloatBuffer matrix = new FloatBuffer
            {
                Values = ColorMatrices.Identity()
            };
            NativeMethods.MagSetColorEffect(this._magWindow, ref matrix);
        }
    }

    /// <summary>
    /// Works the same way as Grayscale, with the sepia matrix. Setting true replaces whatever
    /// effect was active.
    /// </summary>
    public bool Sepia
    {
        get
        {
            FloatBuffer effect = new FloatBuffer();
            NativeMethods.MagGetColorEffect(this._magWindow, ref effect);
            FloatBuffer sepiaEffect = new FloatBuffer
            {
                Values = ColorMatrices.Sepia(false)
            };

            return effect.Values.SequenceEqual(sepiaEffect.Values);
        }
        set
        {
            if (value)
            {
                FloatBuffer effect = new FloatBuffer
                {
                    Values = ColorMatrices.Sepia(false)
                };
                NativeMethods.MagSetColorEffect(this._magWindow, ref effect);
                return;
            }
            FloatBuffer matrix = new FloatBuffer
            {
                Values = ColorMatrices.Identity()
            };
            NativeMethods.MagSetColorEffect(this._magWindow, ref matrix);
        }
    }

    public bool BordersHidden
    {
        get
        {
            return this._fullScreen;
        }
        // Both branches add WS_EX_LAYERED (0x80000) to the saved style. Hiding borders also adds
        // WS_EX_TRANSPARENT (32), so mouse input passes through the borderless host to the windows
        // beneath.
        set
        {
            if (!value)
            {
                this._host.FormBorderStyle = FormBorderStyle.Sizable;
                NativeMethods.SetWindowLong(this._hostHandle, -20, this._hostStyle | 0x80000);
            }
            else
            {
                this._host.FormBorderStyle = FormBorderStyle.None;
                NativeMethods.SetWindowLong(this._hostHandle, -20, this._hostStyle | 0x80000 | 32);
            }
            this._fullScreen = value;
        }
    }

    public float Zoom
    {
        get
        {
            return this._zoom;
        }
        // An unchanged value skips the native call. Otherwise the field is stored and the new
        // scale transform is sent to the magnifier window.
        set
        {
            if (this._zoom == value) return;

            ZoomTransform magnifierTransformValue = new ZoomTransform(this._zoom = value);

            NativeMethods.MagSetWindowTransform(this._magWindow, ref magnifierTransformValue);
        }
    }

    private void Host_FormClosing(object sender, FormClosingEventArgs e)
    {
        if (this._timer != null)
        {
            this._timer.Enabled = false;
        }
    }

    /// <summary>
    /// This runs every 10 ms, so the magnified source keeps tracking the host as it moves or is
    /// resized.
    /// </summary>
    private void Timer_Tick(object sender, EventArgs e)
    {
        Rectangle clientRectangle = this._host.ClientRectangle;
        this.SetSize(clientRectangle.Width, clientRectangle.Height);
    }

    private void Host_Resize(object sender, EventArgs e)
    {
        this.UpdateMaginifier();
    }

    /// <summary>
    /// This refreshes _sourceRect, which FollowCursor uses for its width and height. GetClientRect
    /// always returns left and top as 0, so right and bottom serve as the width and height that
    /// SetWindowPos expects.
    /// </summary>
    protected virtual void UpdateMaginifier()
    {
        if (this._isInit && (this._magWindow != IntPtr.Zero))
        {
            NativeMethods.GetClientRect(this._host.Handle, ref this._sourceRect);

            NativeMethods.SetWindowPos(this._magWindow, IntPtr.Zero, this._sourceRect.left, this._sourceRect.top, this._sourceRect.right, this._sourceRect.bottom, 0);
        }
    }

    /// <summary>
    /// ClientToScreen on a zeroed point gives the screen position of the client area's top-left
    /// corner. The source is the client size divided by zoom: an 800x600 client at zoom 2 captures
    /// 400x300 screen pixels from that corner, and these fill the window enlarged. SetWindowPos
    /// with flags 0x13 keeps the host topmost without moving, sizing or activating it, and
    /// InvalidateRect forces a redraw.
    /// </summary>
    private void SetSize(int Width, int Height)
    {
        if (!this._isInit || this._magWindow == IntPtr.Zero)
        {
            return;
        }

        ScreenRect source = new ScreenRect();
        ScreenPoint origin = new ScreenPoint();

        NativeMethods.ClientToScreen(this._hostHandle, ref origin);

        int sourceWidth = (int)(Width / this._zoom);
        int sourceHeight = (int)(Height / this._zoom);

        source.left = origin.X;
        source.top = origin.Y;
        source.right = source.left + sourceWidth;
        source.bottom = source.top + sourceHeight;

        if (this._host == null || this._host.IsDisposed)
        {
            this._timer.Enabled = false;
            return;
        }

        NativeMethods.MagSetWindowSource(this._magWindow, source);
        NativeMethods.SetWindowPos(this._hostHandle, NativeMethods.HWND_TOPMOST, 0, 0, 0, 0, 0x13);
        NativeMethods.InvalidateRect(this._magWindow, IntPtr.Zero, true);
    }

    /// <summary>
    /// The captured size is the last client rect divided by zoom. The cursor sets the top-left
    /// corner, which is clamped so the region stays inside the primary screen. For example, on a
    /// 1920-wide screen with an 800-wide client at zoom 2, the width is 400; a cursor at x = 1700
    /// exceeds 1520, so left becomes 1520 and right 1920. Nothing clamps the left or top edge at
    /// zero.
    /// </summary>
    public virtual void FollowCursor()
    {
        if (!this._isInit || this._magWindow == IntPtr.Zero)
        {
            return;
        }

        ScreenPoint cursor = new ScreenPoint();
        ScreenRect source = new ScreenRect();

        NativeMethods.GetCursorPos(ref cursor);

        int width = (int)((this._sourceRect.right - this._sourceRect.left) / this._zoom);
        int height = (int)((this._sourceRect.bottom - this._sourceRect.top) / this._zoom);

        source.left = cursor.X;
        source.top = cursor.Y;

        if (source.left > NativeMethods.GetSystemMetrics(0) - width)
        {
            source.left = NativeMethods.GetSystemMetrics(0) - width;
        }
        source.right = source.left + width;

        if (source.top > NativeMethods.GetSystemMetrics(1) - height)
        {
            source.top = NativeMethods.GetSystemMetrics(1) - height;
        }
        source.bottom = source.top + height;

        if (this._host == null || this._host.IsDisposed)
        {
            this._timer.Enabled = false;
            return;
        }

        NativeMethods.MagSetWindowSource(this._magWindow, source);
        NativeMethods.SetWindowPos(this._host.Handle, NativeMethods.HWND_TOPMOST, 0, 0, 0, 0, 0x13);
        NativeMethods.InvalidateRect(this._magWindow, IntPtr.Zero, true);
    }

    /// <summary>
    /// The timer is always stopped, but it is disposed only on the disposing path. Afterwards the
    /// magnification API is uninitialized only if initialization had succeeded.
    /// </summary>
    protected virtual void ReleaseResources(bool disposing)
    {
        if (this._timer != null)
        {
            this._timer.Enabled = false;
            if (disposing)
            {
                this._timer.Dispose();
            }
        }
        this._timer = null;

        this._host.Resize -= new EventHandler(this.Host_Resize);

        this.ShutdownMagnification();
    }

    public void Dispose()
    {
        this.ReleaseResources(true);
        GC.SuppressFinalize(this);
    }

    protected void ShutdownMagnification()
    {
        if (this._isInit)
        {
            NativeMethods.MagUninitialize();
        }
    }

    /// <summary>
    /// The magnifier is created as a visible child of the host, sized to the host's client
    /// rectangle. The current zoom is applied to it at once, so a new window starts at the stored
    /// scale.
    /// </summary>
    protected void CreateMagnifierWindow()
    {
        if (!this._isInit)
        {
            return;
        }

        IntPtr hInstance = NativeMethods.GetModuleHandle(null);

        this._host.AllowTransparency = true;
        this._host.TransparencyKey = Color.Empty;
        this._host.Opacity = 255.0;

        NativeMethods.GetClientRect(this._host.Handle, ref this._sourceRect);

        this._magWindow = NativeMethods.CreateWindowEx(0, Module.DecodeString("", 2), Module.DecodeString("", 2), 0x40000000 | 0x2 | 0x10000000,
                                        this._sourceRect.left, this._sourceRect.top, this._sourceRect.right, this._sourceRect.bottom, this._host.Handle, IntPtr.Zero, hInstance, IntPtr.Zero);

        if (this._magWindow != IntPtr.Zero)
        {
            ZoomTransform magnifierTransformValue = new ZoomTransform(this._zoom);

            NativeMethods.MagSetWindowTransform(this._magWindow, ref magnifierTransformValue);
        }
    }

    private Form _host;

    private bool _isInit;

    private float _zoom;

    private System.Windows.Forms.Timer _timer;

    private bool _fullScreen;

    /// <summary>
    /// This stays zero when initialization or window creation failed. Every native-call method
    /// checks it first.
    /// </summary>
    private IntPtr _magWindow = IntPtr.Zero;

    /// <summary>
    /// This holds the host's client rectangle as last read at creation or resize.
    /// </summary>
    private ScreenRect _sourceRect;

    private IntPtr _hostHandle = IntPtr.Zero;

    private int _hostStyle;
}
