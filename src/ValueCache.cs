using System;
using System.Collections.Generic;
using Microsoft.Win32;



public sealed partial class ValueCache
{
	public struct CacheEntry
	{
		public int Row;

		public int Column;

		public string FirstText;

		public string SecondText;

		public string ThirdText;

		public string FourthText;
	}

	private const int NegativeFlag = 16384;

	private const int FirstField = 1;

	private const int SecondField = 2;

	private const int ThirdField = 4;

	private const int FourthField = 8;

	private const int FieldBits = 15;

	private const int ValueBits = 16383;

	private const int WideBits = 32767;

	public const int DefaultStep = 1;

	public const int RowWidth = 16;

	public const int NegativeMax = -16383;

	public const int MaxCoord = 16383;

	public const int UnitStep = 1;

	public const int MaxWide = 32767;

	private string keyName;

	private bool placementsCurrent;

	private bool primary;

	private bool secondary;

	private NativeInterop.StatusCode status;

	private NativeInterop.Bounds origin;

	private int rowCount;

	private int entryCount;

	private int[] columnCounts;

	private ulong[] packedValues;

	private NativeInterop.Placement[] placements;

	[NonSerialized]
	internal string cachedKey;

	public ValueCache()
	{
		origin = default(NativeInterop.Bounds);
		columnCounts = new int[16];
		packedValues = new ulong[160];
		placements = new NativeInterop.Placement[160];
	}

	public static int ParseScaled(int value, string text)
	{
		int slash = text.IndexOf('/');
		if (slash >= 0)
		{
			int numerator = int.Parse(text.Substring(0, slash).Trim());
			int denominator = int.Parse(text.Substring(slash + 1).Trim());
			return ValueCache.Scale(value, numerator, denominator);
		}
		return int.Parse(text);
	}

	public static int Scale(int value, int numerator, int denominator)
	{
		if (denominator == 0)
		{
			return 0;
		}
		return (int)Math.Round((double)value * ((double)numerator / (double)denominator));
	}

	public int GetEntryCount()
	{
		return this.entryCount;
	}

	public int GetCount(int row)
	{
		return this.columnCounts[ValueCache.RowIndex(row)];
	}

	public ValueCache.CacheEntry BuildEntry(int row, int column)
	{
		string[] fields = this.FormatFields(row, column);
		ValueCache.CacheEntry result = default(ValueCache.CacheEntry);
		result.Row = row;
		result.Column = column;
		result.FirstText = fields[0];
		result.SecondText = fields[1];
		result.ThirdText = fields[2];
		result.FourthText = fields[3];
		return result;
	}

	public void ShiftSlots(int row, int column)
	{
		this.placementsCurrent = false;
		int last = this.columnCounts[row] - 1;
		for (int i = column; i < last; i++)
		{
			int index = ValueCache.SlotIndex(row, i);
			this.packedValues[index] = this.packedValues[index + 1];
			this.packedValues[index + 1] = 0uL;
		}
		if (this.columnCounts[row] <= 0)
		{
			return;
		}
		this.columnCounts[row]--;
		if (this.columnCounts[row] == 0)
		{
			this.rowCount--;
		}
	}

	public bool TrySetSlot(int row, int column, string first, string second, string third, string fourth)
	{
		int index = ValueCache.SlotIndex(row, column);
		this.placementsCurrent = false;
		this.packedValues[index] = 0uL;
		bool flag = this.StoreField(FirstField, index, first) && this.StoreField(SecondField, index, second) && this.StoreField(ThirdField, index, third) && this.StoreField(FourthField, index, fourth);
		if (flag)
		{
			this.entryCount++;
			if (this.columnCounts[row] <= column)
			{
				this.columnCounts[row] = column + 1;
			}
			if (this.rowCount <= row)
			{
				this.rowCount = row + 1;
			}
		}
		else
		{
			this.packedValues[index] = 0uL;
		}
		return flag;
	}

	public void Reset()
	{
		this.keyName = string.Empty;
		for (int i = 0; i < 160; i++)
		{
			this.packedValues[i] = 0uL;
		}
		for (int i = 0; i < 16; i++)
		{
			this.columnCounts[i] = 0;
		}
		this.entryCount = 0;
	}

	public List<ValueCache.CacheEntry> GetEntries()
	{
		List<ValueCache.CacheEntry> list = new List<ValueCache.CacheEntry>();
		for (int i = 0; i < this.rowCount; i++)
		{
			int columns = this.columnCounts[i];
			for (int j = 0; j < columns; j++)
			{
				list.Add(this.BuildEntry(i, j));
			}
		}
		return list;
	}

	public List<ValueCache.CacheEntry> GetEntriesAt(int row)
	{
		List<ValueCache.CacheEntry> list = new List<ValueCache.CacheEntry>();
		int columns = this.columnCounts[row];
		for (int i = 0; i < columns; i++)
		{
			list.Add(this.BuildEntry(row, i));
		}
		return list;
	}

	public static bool TryParseTriple(string text, out int numerator, out int denominator, out int value)
	{
		int slash = text.IndexOf('/');
		if (slash >= 0)
		{
			value = 0;
			numerator = int.Parse(text.Substring(0, slash).Trim());
			denominator = int.Parse(text.Substring(slash + 1).Trim());
			return true;
		}
		value = int.Parse(text.Trim());
		numerator = 0;
		denominator = 0;
		return false;
	}

	public bool LoadFromRegistry(string keyName)
	{
		RegistryKey registryKey = RegistryMirror.RootKey.OpenSubKey(keyName, true);
		if (registryKey == null)
		{
			return false;
		}
		this.SetKeyName(keyName);
		object obj = registryKey.GetValue(Module.DecodeString("", 10), 0);
		this.primary = Convert.ToBoolean(obj);
		obj = registryKey.GetValue(Module.DecodeString("", 10), 0);
		this.secondary = Convert.ToBoolean(obj);
		this.entryCount = 0;
		string[] rowNames = registryKey.GetSubKeyNames();
		Array.Sort<string>(rowNames, new Comparison<string>(ValueCache.CompareNumeric));
		for (int i = 0; i < rowNames.Length; i++)
		{
			string rowName = rowNames[i];
			int row;
			if (!int.TryParse(rowName, out row) || row < 0 || row >= 10)
			{
				registryKey.DeleteSubKeyTree(rowName);
				continue;
			}
			RegistryKey rowKey = registryKey.OpenSubKey(rowName, true);
			string[] valueNames = rowKey.GetValueNames();
			Array.Sort<string>(valueNames, new Comparison<string>(ValueCache.CompareNumeric));
			for (int j = 0; j < valueNames.Length; j++)
			{
				string valueName = valueNames[j];
				int column;
				if (!int.TryParse(valueName, out column))
				{
					rowKey.DeleteValue(valueName);
					continue;
				}
				if (column < 0 || column >= RowWidth)
				{
					rowKey.DeleteValue(valueName);
					continue;
				}
				if (rowKey.GetValueKind(valueName) != RegistryValueKind.QWord)
				{
					rowKey.DeleteValue(valueName);
					continue;
				}
				obj = rowKey.GetValue(valueName, 0);
				int index = ValueCache.SlotIndex(row, column);
				long bits = Convert.ToInt64(obj);
				this.entryCount++;
				this.packedValues[index] = (ulong)bits;
				this.columnCounts[row] = column + 1;
				this.rowCount = row + 1;
			}
			rowKey.Close();
		}
		registryKey.Close();
		this.RefreshPlacements();
		return true;
	}

	public int GetRowCount()
	{
		return this.rowCount;
	}

	public string GetKeyName()
	{
		return this.keyName;
	}

	public void SetKeyName(string value)
	{
		this.keyName = value;
	}

	public bool IsPrimary()
	{
		return this.primary;
	}

	public void SetIsPrimary(bool value)
	{
		this.primary = value;
		this.placementsCurrent = false;
	}

	public static string DescribeSides(NativeInterop.OptionFlags sides)
	{
		string text = string.Empty;
		if ((sides & NativeInterop.OptionFlags.Read) != 0)
		{
			text += Module.DecodeString("", 13);
		}
		if ((sides & NativeInterop.OptionFlags.Write) != 0)
		{
			if (text.Length > 0)
			{
				text += Module.DecodeString("", 13);
			}
			text += Module.DecodeString("", 13);
		}
		if ((sides & NativeInterop.OptionFlags.Create) != 0)
		{
			if (text.Length > 0)
			{
				text += Module.DecodeString("", 13);
			}
			text += Module.DecodeString("", 13);
		}
		if ((sides & NativeInterop.OptionFlags.Delete) != 0)
		{
			if (text.Length > 0)
			{
				text += Module.DecodeString("", 13);
			}
			text += Module.DecodeString("", 13);
		}
		return text;
	}

	public NativeInterop.Placement GetSlot(int row, int column)
	{
		int index = ValueCache.SlotIndex(row, column);
		NativeInterop.Placement result = default(NativeInterop.Placement);
		if (this.packedValues[index] == 0uL)
		{
			return result;
		}
		if (row < 0 || row >= SharedWindowState.MonitorCount())
		{
			this.BuildRowPlacements(row, SharedWindowState.PrimaryMonitor());
		}
		else if (!this.placementsCurrent)
		{
			this.RefreshPlacements();
		}
		result.Access = this.placements[index].Access;
		result.Outer.Left = this.placements[index].Outer.Left;
		result.Outer.Top = this.placements[index].Outer.Top;
		result.Outer.Right = this.placements[index].Outer.Right;
		result.Outer.Bottom = this.placements[index].Outer.Bottom;
		result.Inner.Left = this.placements[index].Inner.Left;
		result.Inner.Top = this.placements[index].Inner.Top;
		result.Inner.Right = this.placements[index].Inner.Right;
		result.Inner.Bottom = this.placements[index].Inner.Bottom;
		return result;
	}

	public bool SaveToRegistry(bool overwrite = false)
	{
		bool exists = Array.IndexOf<string>(RegistryMirror.KeyNames, this.GetKeyName()) >= 0;
		if (exists && !overwrite)
		{
			return false;
		}
		if (exists)
		{
			RegistryMirror.RootKey.DeleteSubKeyTree(this.GetKeyName());
		}
		RegistryKey registryKey = RegistryMirror.RootKey.CreateSubKey(this.GetKeyName());
		if (registryKey == null)
		{
			return false;
		}
		registryKey.SetValue(Module.DecodeString("", 10), this.primary ? 1 : 0, RegistryValueKind.DWord);
		registryKey.SetValue(Module.DecodeString("", 10), this.secondary ? 1 : 0, RegistryValueKind.DWord);
		int count = this.rowCount;
		for (int row = 0; row < count; row++)
		{
			if (this.columnCounts[row] <= 0)
			{
				continue;
			}
			RegistryKey rowKey = registryKey.CreateSubKey(row.ToString());
			if (rowKey == null)
			{
				continue;
			}
			int columns = this.columnCounts[row];
			for (int column = 0; column < columns; column++)
			{
				ulong bits = this.packedValues[ValueCache.SlotIndex(row, column)];
				if (bits != 0uL)
				{
					rowKey.SetValue(column.ToString(), bits, RegistryValueKind.QWord);
				}
			}
			rowKey.Close();
		}
		return true;
	}

	public bool IsSecondary()
	{
		return this.secondary;
	}

	public void SetIsSecondary(bool value)
	{
		this.secondary = value;
		this.placementsCurrent = false;
	}

	public NativeInterop.Bounds GetOrigin()
	{
		return new NativeInterop.Bounds
		{
			Left = this.origin.Left,
			Top = this.origin.Top,
			Right = this.origin.Right,
			Bottom = this.origin.Bottom
		};
	}

	public void SetOrigin(NativeInterop.Bounds value)
	{
		this.origin.Left = value.Left;
		this.origin.Top = value.Top;
		this.origin.Right = value.Right;
		this.origin.Bottom = value.Bottom;
	}

	private static int CompareNumeric(string first, string second)
	{
		int firstNumber;
		if (int.TryParse(first, out firstNumber))
		{
			int secondNumber;
			if (int.TryParse(second, out secondNumber))
			{
				return firstNumber - secondNumber;
			}
			return 0;
		}
		return 0;
	}

	private bool ReadField(int field, int row, int column, ref int numerator, ref int denominator, ref int value)
	{
		ulong bits = this.packedValues[ValueCache.SlotIndex(row, column)];
		bool isValue = ((long)bits & field) != 0L;
		int shift = 4;
		switch (field)
		{
		case SecondField:
			shift += FieldBits;
			break;
		case ThirdField:
			shift += 30;
			break;
		case FourthField:
			shift += 45;
			break;
		}
		int raw = (int)(bits >> shift & WideBits);
		if (!isValue)
		{
			denominator = (raw & FieldBits) + 1;
			numerator = (raw >> 4 & FieldBits) + 1;
			return false;
		}
		if ((field & 3) == 0)
		{
			value = raw;
			return true;
		}
		value = raw & ValueBits;
		if ((raw & NegativeFlag) != 0)
		{
			value = -value;
		}
		return true;
	}

	private bool StoreField(int field, int index, string text)
	{
		ulong bits = 0uL;
		int shift = 4;
		int slash = text.IndexOf('/');
		switch (field)
		{
		case SecondField:
			shift += FieldBits;
			break;
		case ThirdField:
			shift += 30;
			break;
		case FourthField:
			shift += 45;
			break;
		}
		if (slash >= 0)
		{
			int numerator = int.Parse(text.Substring(0, slash).Trim());
			int denominator = int.Parse(text.Substring(slash + 1).Trim());
			if (numerator == 0 || denominator == 0 || numerator > denominator || numerator > 16 || denominator > 16)
			{
				return false;
			}
			numerator--;
			denominator--;
			bits = (ulong)(numerator << 4 | denominator);
			bits <<= shift;
		}
		else
		{
			int value = int.Parse(text.Trim());
			if (field == FirstField || field == SecondField)
			{
				if (value < NegativeMax || value > MaxCoord)
				{
					return false;
				}
				if (value < 0)
				{
					value = -value | NegativeFlag;
				}
			}
			else if (value < 1 || value > MaxWide)
			{
				return false;
			}
			bits = (ulong)value;
			bits <<= shift;
			bits |= (ulong)field;
		}
		this.packedValues[index] |= bits;
		return true;
	}

	private unsafe NativeInterop.OptionFlags GetCoveredSides(int row, NativeInterop.Bounds* outer, NativeInterop.Bounds* inner)
	{
		NativeInterop.OptionFlags result = 0;
		if (outer->Left == inner->Left && this.IsAreaCovered(row, inner->Left - 2, inner->Top, inner->Left - 1, inner->Bottom))
		{
			result |= NativeInterop.OptionFlags.Read;
		}
		if (outer->Top == inner->Top && this.IsAreaCovered(row, inner->Left, inner->Top - 2, inner->Right, inner->Top - 1))
		{
			result |= NativeInterop.OptionFlags.Write;
		}
		if (outer->Right == inner->Right && this.IsAreaCovered(row, inner->Right + 1, inner->Top, inner->Right + 2, inner->Bottom))
		{
			result |= NativeInterop.OptionFlags.Create;
		}
		if (outer->Bottom == inner->Bottom && this.IsAreaCovered(row, inner->Left, inner->Bottom + 1, inner->Right, inner->Bottom + 2))
		{
			result |= NativeInterop.OptionFlags.Delete;
		}
		return result;
	}

	private string[] FormatFields(int row, int column)
	{
		int numerator = 0;
		int denominator = 0;
		int value = 0;
		int field = 0;
		string[] array = new string[4];
		for (int i = 0; i < 4; i++)
		{
			switch (i)
			{
			case 0:
				field = FirstField;
				break;
			case 1:
				field = SecondField;
				break;
			case 2:
				field = ThirdField;
				break;
			case 3:
				field = FourthField;
				break;
			}
			if (this.ReadField(field, row, column, ref numerator, ref denominator, ref value))
			{
				array[i] = value.ToString();
			}
			else
			{
				array[i] = numerator.ToString() + Module.DecodeString("", 6) + denominator.ToString();
			}
		}
		return array;
	}

	private static int SlotIndex(int row, int column)
	{
		return row * RowWidth + column;
	}

	private static int RowIndex(int row)
	{
		return row;
	}
}
