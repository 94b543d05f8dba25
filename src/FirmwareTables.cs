using System.ComponentModel;
using System.Runtime.InteropServices;

namespace RomBios.Firmware;

public static class FirmwareTables
{
	[DllImport("kernel32", SetLastError = true)]
	private static extern uint GetSystemFirmwareTable(uint provider, uint tableId, byte[]? buffer, uint bufferSize);

	[DllImport("kernel32")]
	private static extern bool GetFirmwareType(out int type);

	// Table id 0; the first call asks the size
	public static byte[] GetTable(uint provider)
	{
		var size = GetSystemFirmwareTable(provider, 0, null, 0);
		var table = new byte[size];
		if (size == 0 || GetSystemFirmwareTable(provider, 0, table, size) == 0)
			throw new Win32Exception(Marshal.GetLastWin32Error());
		return table;
	}

	public static string FirmwareTypeName()
	{
		try
		{
			if (GetFirmwareType(out var type))
				return type switch { 1 => "BIOS", 2 => "UEFI", _ => "Unknown" };
		}
		catch
		{
			// Missing before Windows 8, or no kernel32: Collect calls this outside any try
		}
		return "Unknown";
	}
}
