using System;
using System.Drawing;
using System.Windows.Forms;

public sealed partial class ValueCache
{
	private void RefreshPlacements()
	{
		Screen[] monitors = SharedWindowState.Monitors;
		for (int row = 0; row < this.rowCount && row < monitors.Length; row++)
		{
			this.BuildRowPlacements(row, monitors[row]);
		}
		this.placementsCurrent = true;
	}

	private unsafe void BuildRowPlacements(int row, Screen monitor)
	{
		Rectangle bounds = monitor.Bounds;
		Rectangle area = monitor.WorkingArea;
		int columns = this.columnCounts[row];
		for (int column = 0; column < columns; column++)
		{
			int index = ValueCache.SlotIndex(row, column);
			if (this.packedValues[index] == 0uL)
			{
				continue;
			}
			NativeInterop.Placement placement = default(NativeInterop.Placement);
			placement.Outer.Left = bounds.Left + this.ScaleField(FirstField, row, column, bounds.Width);
			placement.Outer.Top = bounds.Top + this.ScaleField(SecondField, row, column, bounds.Height);
			placement.Outer.Right = placement.Outer.Left + this.ScaleField(ThirdField, row, column, bounds.Width);
			placement.Outer.Bottom = placement.Outer.Top + this.ScaleField(FourthField, row, column, bounds.Height);
			placement.Inner.Left = Math.Max(placement.Outer.Left, area.Left);
			placement.Inner.Top = Math.Max(placement.Outer.Top, area.Top);
			placement.Inner.Right = Math.Min(placement.Outer.Right, area.Right);
			placement.Inner.Bottom = Math.Min(placement.Outer.Bottom, area.Bottom);
			this.placements[index] = placement;
		}
		for (int column = 0; column < columns; column++)
		{
			int index = ValueCache.SlotIndex(row, column);
			if (this.packedValues[index] != 0uL)
			{
				fixed (NativeInterop.Placement* placement = &this.placements[index])
				{
					placement->Access = this.GetCoveredSides(row, &placement->Outer, &placement->Inner);
				}
			}
		}
	}

	private int ScaleField(int field, int row, int column, int extent)
	{
		int numerator = 0;
		int denominator = 0;
		int value = 0;
		if (this.ReadField(field, row, column, ref numerator, ref denominator, ref value))
		{
			return value;
		}
		return ValueCache.Scale(extent, numerator, denominator);
	}

	private bool IsAreaCovered(int row, int left, int top, int right, int bottom)
	{
		int columns = this.columnCounts[row];
		for (int column = 0; column < columns; column++)
		{
			int index = ValueCache.SlotIndex(row, column);
			NativeInterop.Bounds inner = this.placements[index].Inner;
			if (this.packedValues[index] != 0uL && inner.Left <= left && inner.Top <= top && inner.Right >= right && inner.Bottom >= bottom)
			{
				return true;
			}
		}
		return false;
	}
}
