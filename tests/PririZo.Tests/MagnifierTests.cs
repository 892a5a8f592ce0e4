using System.Windows.Forms;
using Xunit;

namespace PririZo.Tests
{
	public class MagnifierTests
	{
		[Fact]
		public void FiltersTurnOnAndOff()
		{
			using (Form form = Desktop.ShowForm("magnifier"))
			{
				ScreenMagnifier magnifier = new ScreenMagnifier(form);
				Assert.False(magnifier.Grayscale || magnifier.Invert || magnifier.Sepia);

				magnifier.Grayscale = true;
				Assert.Equal(new[] { true, false, false }, new[] { magnifier.Grayscale, magnifier.Invert, magnifier.Sepia });
				magnifier.Invert = true;
				Assert.Equal(new[] { false, true, false }, new[] { magnifier.Grayscale, magnifier.Invert, magnifier.Sepia });
				magnifier.Sepia = true;
				Assert.Equal(new[] { false, false, true }, new[] { magnifier.Grayscale, magnifier.Invert, magnifier.Sepia });
				magnifier.Sepia = false;
				Assert.False(magnifier.Sepia);
				magnifier.Invert = true;
				magnifier.Invert = false;
				magnifier.Grayscale = true;
				magnifier.Grayscale = false;
				Assert.False(magnifier.Grayscale || magnifier.Invert || magnifier.Sepia);

				magnifier.Dispose();
				magnifier.Grayscale = true;
				Assert.False(magnifier.Grayscale);
			}
		}

		[Fact]
		public void BordersHiddenSetsBorderAndExtendedStyle()
		{
			using (Form form = Desktop.ShowForm("borders"))
			{
				// the host's own extended style (topmost) stays; layered stays, transparent follows the borders
				NativeMethods.SetWindowLong(form.Handle, -20, 0x8);
				using (ScreenMagnifier magnifier = new ScreenMagnifier(form))
				{
					magnifier.BordersHidden = true;
					Assert.True(magnifier.BordersHidden);
					Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
					Assert.Equal(0x80028, NativeMethods.GetWindowLong(form.Handle, -20));

					magnifier.BordersHidden = false;
					Assert.Equal(FormBorderStyle.Sizable, form.FormBorderStyle);
					Assert.Equal(0x80008, NativeMethods.GetWindowLong(form.Handle, -20));
				}
			}
		}
	}
}
