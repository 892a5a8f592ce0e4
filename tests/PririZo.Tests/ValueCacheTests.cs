using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace PririZo.Tests
{
	public class ValueCacheTests
	{
		private static string[] Texts(ValueCache.CacheEntry entry)
		{
			return new[] { entry.FirstText, entry.SecondText, entry.ThirdText, entry.FourthText };
		}

		private static int[] Edges(NativeInterop.Bounds bounds)
		{
			return new[] { bounds.Left, bounds.Top, bounds.Right, bounds.Bottom };
		}

		[Fact]
		public void SlotsTakeValuesAndFractionsWithinTheirLimits()
		{
			ValueCache cache = new ValueCache();
			Assert.True(cache.TrySetSlot(0, 0, "-16383", "16383", "32767", "1"));
			Assert.Equal(new[] { "-16383", "16383", "32767", "1" }, Texts(cache.BuildEntry(0, 0)));
			Assert.True(cache.TrySetSlot(0, 1, "1/16", "16/16", "3/4", "1/2"));

			Assert.False(cache.TrySetSlot(0, 2, "-16384", "0", "1", "1"));
			Assert.False(cache.TrySetSlot(0, 2, "0", "16384", "1", "1"));
			Assert.False(cache.TrySetSlot(0, 2, "0", "0", "0", "1"));
			Assert.False(cache.TrySetSlot(0, 2, "0", "0", "1", "32768"));
			Assert.False(cache.TrySetSlot(0, 2, "3/2", "0", "1", "1"));
			Assert.False(cache.TrySetSlot(0, 2, "0/2", "0", "1", "1"));
			Assert.False(cache.TrySetSlot(0, 2, "0", "1/0", "1", "1"));
			Assert.False(cache.TrySetSlot(0, 2, "0", "0", "1/17", "1"));
			Assert.Equal(2, cache.GetCount(0));
			Assert.Equal(2, cache.GetEntryCount());
		}

		[Fact]
		public void ShiftSlotsClosesTheGapAndEmptiesRows()
		{
			ValueCache cache = new ValueCache();
			cache.TrySetSlot(0, 0, "5", "5", "5", "5");
			for (int column = 0; column < 3; column++)
			{
				cache.TrySetSlot(1, column, (column + 1).ToString(), "0", "10", "10");
			}
			Assert.Equal(2, cache.GetRowCount());
			Assert.Equal(new[] { "5", "1", "2", "3" }, cache.GetEntries().Select(entry => entry.FirstText));

			cache.ShiftSlots(1, 0);
			Assert.Equal(new[] { "2", "3" }, cache.GetEntriesAt(1).Select(entry => entry.FirstText));
			Assert.Equal(new[] { 0, 1 }, cache.GetEntriesAt(1).Select(entry => entry.Column));
			cache.ShiftSlots(1, 1);
			cache.ShiftSlots(1, 0);
			Assert.Equal(0, cache.GetCount(1));
			Assert.Equal(1, cache.GetRowCount());
			cache.ShiftSlots(1, 0);
			Assert.Equal(0, cache.GetCount(1));
		}

		[Fact]
		public void ParsesScaledFieldsAndTriples()
		{
			Assert.Equal(50, ValueCache.ParseScaled(200, "1/4"));
			Assert.Equal(7, ValueCache.ParseScaled(200, " 7 "));
			Assert.Equal(667, ValueCache.Scale(1000, 2, 3));
			Assert.Equal(0, ValueCache.Scale(1000, 2, 0));

			int numerator, denominator, value;
			Assert.True(ValueCache.TryParseTriple("3 / 4", out numerator, out denominator, out value));
			Assert.Equal(new[] { 3, 4, 0 }, new[] { numerator, denominator, value });
			Assert.False(ValueCache.TryParseTriple("-12", out numerator, out denominator, out value));
			Assert.Equal(new[] { 0, 0, -12 }, new[] { numerator, denominator, value });
		}

		[Fact]
		public void LayoutRoundTripsThroughTheRegistry()
		{
			ValueCache cache = new ValueCache();
			cache.SetKeyName("layouttest");
			cache.TrySetSlot(0, 0, "0", "0", "1/2", "1/1");
			cache.TrySetSlot(0, 1, "-40", "1/3", "200", "300");
			cache.TrySetSlot(1, 0, "10", "20", "30", "40");
			Assert.True(cache.SaveToRegistry());
			Assert.False(cache.SaveToRegistry());
			Assert.True(cache.SaveToRegistry(true));

			RegistryKey key = RegistryMirror.RootKey.OpenSubKey("layouttest", true);
			key.CreateSubKey("x");
			key.CreateSubKey("10");
			RegistryKey row = key.OpenSubKey("0", true);
			row.SetValue("zz", 1L, RegistryValueKind.QWord);
			row.SetValue("16", 1L, RegistryValueKind.QWord);
			row.SetValue("5", "text");

			ValueCache loaded = new ValueCache();
			Assert.True(loaded.LoadFromRegistry("layouttest"));
			Assert.Equal(cache.GetEntries(), loaded.GetEntries());
			Assert.Equal("layouttest", loaded.GetKeyName());
			key = RegistryMirror.RootKey.OpenSubKey("layouttest");
			Assert.Equal(new[] { "0", "1" }, key.GetSubKeyNames().OrderBy(name => name));
			Assert.Equal(new[] { "0", "1" }, key.OpenSubKey("0").GetValueNames().OrderBy(name => name));

			Assert.False(new ValueCache().LoadFromRegistry("nolayout"));
			RegistryMirror.DeleteKey("layouttest");
		}

		[Fact]
		public void SlotsArePlacedOnTheirMonitor()
		{
			Screen monitor = Screen.PrimaryScreen;
			int left = monitor.Bounds.Left, top = monitor.Bounds.Top, width = monitor.Bounds.Width, height = monitor.Bounds.Height;
			ValueCache cache = new ValueCache();
			cache.TrySetSlot(0, 0, "0", "0", "1/2", "1/1");
			cache.TrySetSlot(0, 1, "1/2", "0", "1/2", "1/1");
			cache.TrySetSlot(0, 2, "-100", "0", "200", "100");
			Assert.Equal(1, SharedWindowState.MonitorCount());

			NativeInterop.Placement leftHalf = cache.GetSlot(0, 0);
			NativeInterop.Placement rightHalf = cache.GetSlot(0, 1);
			Assert.Equal(new[] { left, top, left + width / 2, top + height }, Edges(leftHalf.Outer));
			Assert.Equal(new[] { left + width / 2, top, left + width, top + height }, Edges(rightHalf.Outer));
			Assert.Equal(NativeInterop.OptionFlags.Create, leftHalf.Access);
			Assert.Equal(NativeInterop.OptionFlags.Read, rightHalf.Access);

			// cut to the working area, and open only where the cut edge is not
			NativeInterop.Placement beyond = cache.GetSlot(0, 2);
			Assert.Equal(left - 100, beyond.Outer.Left);
			Assert.Equal(new[] { monitor.WorkingArea.Left, top, left + 100, top + 100 }, Edges(beyond.Inner));
			Assert.Equal(NativeInterop.OptionFlags.Create | NativeInterop.OptionFlags.Delete, beyond.Access);

			// a row past the last monitor goes on the primary one; an empty slot has no placement
			cache.TrySetSlot(1, 0, "10", "20", "30", "40");
			Assert.Equal(new[] { left + 10, top + 20, left + 40, top + 60 }, Edges(cache.GetSlot(1, 0).Outer));
			Assert.Equal(new int[4], Edges(cache.GetSlot(1, 1).Outer));
		}
	}
}
