using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace PririZo.Tests
{
	public class OverlayTests
	{
		private static void AssertPlaced(OverlayWindow form, int left, int top, int right, int bottom)
		{
			NativeInterop.Bounds bounds = Desktop.WindowRect(form.Handle);
			Assert.Equal(new[] { left, top, right, bottom }, new[] { bounds.Left, bounds.Top, bounds.Right, bounds.Bottom });
			Assert.True(RectHelper.IsVisible(form.Handle));
			uint key, flags;
			byte alpha;
			Assert.True(Desktop.GetLayeredWindowAttributes(form.Handle, out key, out alpha, out flags));
			Assert.Equal((uint)LayeredWindowFlags.Alpha, flags);
			Assert.Equal(0, alpha);
		}

		[Fact]
		public void MessagesArePlacedAndClosed()
		{
			using (Form owner = Desktop.ShowForm("owner"))
			{
				OverlayManager manager = new OverlayManager();
				manager.AddMessage(owner.Handle, 0, "one", 10, 20, 100, 50);
				OverlayWindow single = Assert.Single(manager.Forms);
				AssertPlaced(single, 10, 20, 110, 70);

				manager.AddMessage(owner.Handle, 1, "two", 30, 40, 120, 60, true);
				Assert.Same(single, Assert.Single(manager.Forms));
				Assert.Equal(SystemColors.Highlight, single.BackColor);
				AssertPlaced(single, 30, 40, 150, 100);

				manager.AddPositionedMessage(owner.Handle, 2, "three", 200, 210, 80, 90);
				Assert.Equal(2, manager.Forms.Count);
				AssertPlaced(manager.Forms[1], 200, 210, 280, 300);

				manager.ApplyToAll(false);
				Assert.All(manager.Forms, form => Assert.Equal(SystemColors.Window, form.BackColor));

				// with more than one overlay, AddMessage starts again from a single new one
				OverlayWindow[] before = manager.Forms.ToArray();
				manager.AddMessage(owner.Handle, 3, "four", 5, 6, 70, 80);
				Assert.DoesNotContain(Assert.Single(manager.Forms), before);
				Assert.All(before, form => Assert.True(form.IsDisposed));

				manager.CloseAll();
				Assert.Empty(manager.Forms);
				manager.AddPositionedMessage(owner.Handle, 4, "five", 1, 2, 30, 40);
				OverlayWindow last = manager.Forms[0];
				manager.Dispose();
				Assert.Empty(manager.Forms);
				Assert.True(last.IsDisposed);
			}
		}
	}
}
