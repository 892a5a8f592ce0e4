/*
 * Checks a file's signature by calling WinVerifyTrust from Wintrust.dll. The path is wrapped in a
 * FileTrustInfo, and an action GUID and a NativeBuffer built from that record are copied into
 * unmanaged memory. Pointers to both are then passed to the API.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>Verify that a file carries a trusted signature.</summary>
internal static class FileSignatureVerifier
{
	const int ERROR_SUCCESS = 0;

	[DllImport("Wintrust.dll", EntryPoint = "WinVerifyTrust")]
	static extern uint WinVerifyTrust(IntPtr hWnd, IntPtr pgActionID, IntPtr pWinTrustData);

	static uint GetDigitalSignature(string fileName)
	{
		Guid action = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");

		uint status = 0;
		// The GUID and data buffers are nested inside the file record's using block, so they are
		// released before it.
		using (FileTrustInfo fileData = new FileTrustInfo(fileName, Guid.Empty))
		{
			using (HandleOwner guidBuffer = new HandleOwner(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid))), StateFlag.Cleared))
			{
				using (HandleOwner dataBuffer = new HandleOwner(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NativeBuffer))), StateFlag.Cleared))
				{
					NativeBuffer trustData = new NativeBuffer(fileData);
					IntPtr guidPointer = HandleOwner.ToHandle(guidBuffer);
					IntPtr dataPointer = HandleOwner.ToHandle(dataBuffer);

					Marshal.StructureToPtr(action, guidPointer, true);
					Marshal.StructureToPtr(trustData, dataPointer, true);

					status = WinVerifyTrust(IntPtr.Zero, guidPointer, dataPointer);
				}
			}
		}

		return status;
	}

	public static bool IsTrusted(string path)
	{
		// Any nonzero status, whatever its cause, makes this return false.
		return GetDigitalSignature(path) == ERROR_SUCCESS;
	}
}
