using System;
using System.Runtime.InteropServices;

/// <summary>Owns a buffer from Marshal.AllocHGlobal and frees it on Dispose.</summary>
internal sealed class HandleOwner : IDisposable
{
	private IntPtr handle;

	[DllImport("kernel32.dll")]
	static extern UIntPtr LocalSize(IntPtr hMem);

	public HandleOwner(IntPtr handle, StateFlag state)
	{
		this.handle = handle;
		if (state == StateFlag.Cleared)
		{
			ulong size = LocalSize(handle).ToUInt64();
			for (ulong offset = 0; offset < size; offset++)
			{
				Marshal.WriteByte(handle, (int)offset, 0);
			}
		}
	}

	public static IntPtr ToHandle(HandleOwner owner)
	{
		return owner.handle;
	}

	public void Dispose()
	{
		if (handle != IntPtr.Zero)
		{
			Marshal.FreeHGlobal(handle);
			handle = IntPtr.Zero;
		}
	}
}
