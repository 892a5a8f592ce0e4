using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>A borderless, layered tool window that shows a message over its owner and takes no focus.</summary>
public class OverlayWindow : Form
{
	private const int WS_EX_TOOLWINDOW = 0x80;
	private const int WS_EX_LAYERED = 0x80000;
	private const int WS_EX_NOACTIVATE = 0x8000000;

	public OverlayWindow(IntPtr owner, bool state)
	{
		this.Owner = Control.FromHandle(owner) as Form;
		this.FormBorderStyle = FormBorderStyle.None;
		this.ShowInTaskbar = false;
		this.UpdateState(state);
	}

	protected override CreateParams CreateParams
	{
		get
		{
			CreateParams cp = base.CreateParams;
			cp.ExStyle |= WS_EX_TOOLWINDOW | WS_EX_LAYERED | WS_EX_NOACTIVATE;
			return cp;
		}
	}

	protected override bool ShowWithoutActivation
	{
		get { return true; }
	}

	public void UpdateState(bool state)
	{
		this.BackColor = state ? SystemColors.Highlight : SystemColors.Window;
		this.ForeColor = state ? SystemColors.HighlightText : SystemColors.WindowText;
		this.Invalidate();
	}

	public void CloseOverlay()
	{
		this.Close();
		this.Dispose();
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		base.OnPaint(e);
		TextRenderer.DrawText(e.Graphics, this.Text, this.Font, this.ClientRectangle, this.ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
	}
}
