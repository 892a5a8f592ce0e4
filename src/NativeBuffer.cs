using System;
using System.Runtime.InteropServices;

/// <summary>WINTRUST_DATA for one file: no UI, no revocation check, the file's info in memory that it owns.</summary>
[StructLayout(LayoutKind.Sequential)]
internal sealed class NativeBuffer
{
	private const uint WTD_UI_NONE = 2;
	private const uint WTD_REVOKE_NONE = 0;
	private const uint WTD_CHOICE_FILE = 1;

	private uint size;
	private IntPtr policyCallbackData;
	private IntPtr clientData;
	private uint uiChoice;
	private uint revocationChecks;
	private uint unionChoice;
	private IntPtr fileInfo;
	private uint stateAction;
	private IntPtr stateData;
	private IntPtr urlReference;
	private uint providerFlags;
	private uint uiContext;

	public NativeBuffer(FileTrustInfo file)
	{
		size = (uint)Marshal.SizeOf(typeof(NativeBuffer));
		uiChoice = WTD_UI_NONE;
		revocationChecks = WTD_REVOKE_NONE;
		unionChoice = WTD_CHOICE_FILE;
		fileInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FileTrustInfo)));
		Marshal.StructureToPtr(file, fileInfo, false);
	}

	~NativeBuffer()
	{
		Marshal.DestroyStructure(fileInfo, typeof(FileTrustInfo));
		Marshal.FreeHGlobal(fileInfo);
	}
}
