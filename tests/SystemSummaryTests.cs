/*
 * Builds raw SMBIOS tables byte by byte, writes them to rsmb.bin, and checks what
 * SystemSummary.Collect reports from them, including the warning it gives when the file is
 * missing. The helpers follow the layout SmbiosData.Read walks: an eight-byte header, then
 * structures that each end with a double-NUL string set, closed by a type 127 structure.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using RomBios.Backup;
using RomBios.Firmware;
using Xunit;

namespace RomBios.Tests;

// One class, so that its tests take the shared rsmb.bin in turn
public class SystemSummaryTests
{
	private static byte[] Structure(byte type, byte length, string strings, params (int Offset, byte Value)[] fields)
	{
		var area = new byte[length];
		area[0] = type;
		area[1] = length;
		foreach (var (offset, value) in fields) area[offset] = value;
		// The appended double NUL closes the string set; with no strings it falls right after the
		// formatted area, where Read looks for it.
		return area.Concat(Encoding.ASCII.GetBytes(strings + "\0\0")).ToArray();
	}

	// SMBIOS 3.4
	private static void WriteTable(params byte[][] structures)
	{
		var table = structures.Append(Structure(127, 4, "")).SelectMany(s => s).ToArray();
		// Bytes 1 and 2 give version 3.4, and the table length at offset 4 tells Read where the
		// structures end.
		File.WriteAllBytes("rsmb.bin", new byte[] { 0, 3, 4, 0 }.Concat(BitConverter.GetBytes(table.Length)).Concat(table).ToArray());
	}

	[Fact]
	public void Collect_ReadsTheSmbiosIdentity()
	{
		var system = Structure(1, 0x1B, "Acme\0X1\0SN42", (4, 1), (5, 2), (7, 3));
		// Guid reads its first three groups little-endian, so bytes 01 to 10 give
		// 04030201-0605-0807-090A-0B0C0D0E0F10.
		for (var i = 0; i < 16; i++) system[8 + i] = (byte)(i + 1);
		// ROM size byte 3Fh gives 65536 × (63 + 1) = 4 MB, and chassis byte 89h masked to 9 is
		// Laptop.
		WriteTable(
			Structure(0, 0x1A, "Acme\0V1.2\012/31/2024", (4, 1), (5, 2), (8, 3), (9, 0x3F)),
			system,
			Structure(2, 8, "Acme\0B1", (4, 1), (5, 2)),
			Structure(3, 0x15, "", (5, 0x89)),
			Structure(4, 0x1A, "CPU X", (0x10, 1)),
			Structure(4, 0x1A, "CPU Y", (0x10, 1)));
		var s = SystemSummary.Collect();
		Assert.Equal("3.4", s.SmbiosVersion);
		Assert.Equal(("Acme", "V1.2", "12/31/2024", "4 MB"), (s.BiosVendor, s.BiosVersion, s.BiosReleaseDate, s.BiosRomSize));
		Assert.Equal(("Acme X1", "SN42", "04030201-0605-0807-090A-0B0C0D0E0F10"), (s.SystemModel, s.SystemSerial, s.SystemUuid));
		// The chassis lock bit is ignored, and the first processor counts
		Assert.Equal(("Acme B1", "Laptop", "CPU X"), (s.Board, s.Chassis, s.Processor));
		Assert.Empty(s.Warnings);
	}

	[Fact]
	public void Collect_WithoutTable_WarnsAndLeavesSmbiosFieldsEmpty()
	{
		File.Delete("rsmb.bin");
		var s = SystemSummary.Collect();
		Assert.StartsWith("SMBIOS read failed", Assert.Single(s.Warnings));
		Assert.All(new[] { s.SmbiosVersion, s.BiosRomSize, s.SystemSerial, s.SystemUuid, s.Chassis, s.Processor }, Assert.Empty);
	}

	[Fact]
	public void SummaryTexts_LeaveOutBlankParts()
	{
		Assert.Equal("UEFI, Secure Boot enabled", new SystemSummary { FirmwareType = "UEFI", SecureBoot = "enabled" }.FirmwareSummary);
		Assert.Equal("BIOS", new SystemSummary { FirmwareType = "BIOS" }.FirmwareSummary);
		Assert.Equal("X1", new SystemSummary { SystemManufacturer = " ", SystemProduct = "X1" }.SystemModel);
		Assert.Equal("Acme", new SystemSummary { BoardManufacturer = "Acme" }.Board);
	}

	[Theory]
	[InlineData(0x20, 0x00, "32 MB")]
	[InlineData(0x02, 0x40, "2 GB")]
	public void Collect_ReadsTheExtendedRomSize(byte low, byte high, string expected)
	{
		// Low 20h and high 00h give size 32 with unit bits 00b, so 32 MB; 02h and 40h give 4002h,
		// size 2 with unit bits 01b, so 2 GB.
		WriteTable(Structure(0, 0x1A, "", (9, 0xFF), (0x18, low), (0x19, high)));
		Assert.Equal(expected, SystemSummary.Collect().BiosRomSize);
	}

	[Theory]
	[InlineData(0x00)]
	[InlineData(0xFF)]
	public void Collect_LeavesUnsetUuidAndStringsEmpty(byte fill)
	{
		// Manufacturer: string 0; product: one past the set
		var system = Structure(1, 0x1B, "Acme", (5, 2));
		// An all-00h or all-FFh UUID gives no Guid, which the summary shows as empty.
		Array.Fill(system, fill, 8, 16);
		WriteTable(system);
		var s = SystemSummary.Collect();
		Assert.Equal(("", "", ""), (s.SystemManufacturer, s.SystemProduct, s.SystemUuid));
	}

	[Fact]
	public void FormatSize_UsesTheLargestExactUnit()
	{
		Assert.Equal("", SmbiosData.FormatSize(0));
		Assert.Equal("64 KB", SmbiosData.FormatSize(65536));
		// 1536 is not a multiple of 1024, so no unit divides it exactly.
		Assert.Equal("1536 bytes", SmbiosData.FormatSize(1536));
	}
}
