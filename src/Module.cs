/// <summary>
/// Restores a string by XOR-ing each character's two bytes with a counter derived from key, then
/// swapping the bytes.
/// </summary>
internal class Module
{
	internal static string DecodeString(string encoded, int key)
	{
		char[] array = encoded.ToCharArray();
		int num = 1649220212 + key;
		for (int i = 0; i < array.Length; i++)
		{
			short value = (short)array[i];
			// The counter rises once per byte, so each character uses two successive values.
			byte low = (byte)((value & 0xFF) ^ num++);
			byte high = (byte)((value >> 8) ^ num++);
			array[i] = (char)(low << 8 | high);
		}
		return string.Intern(new string(array));
	}
}
