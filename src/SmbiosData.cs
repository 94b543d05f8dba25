using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RomBios.Firmware;

// Every string defaults to empty, as in SystemSummary
public sealed class SmbiosData
{
	// The provider id of 'RSMB', the raw SMBIOS table
	private const uint Rsmb = 0x52534D42;

	// Indexed by chassis type; 0 is no type
	private static readonly string[] ChassisTypes = (",Other,Unknown,Desktop,Low Profile Desktop,Pizza Box,Mini Tower,Tower,Portable,Laptop,Notebook,Hand Held,Docking Station,All in One,Sub Notebook,Space-saving,Lunch Box,Main Server Chassis,Expansion Chassis,SubChassis,Bus Expansion Chassis,Peripheral Chassis,RAID Chassis,Rack Mount Chassis,Sealed-case PC,Multi-system chassis,Compact PCI,Advanced TCA,Blade,Blade Enclosure,Tablet,Convertible,Detachable,IoT Gateway,Embedded PC,Mini PC,Stick PC").Split(',');

	public string Version { get; private set; } = "";
	public string BiosVendor { get; private set; } = "";
	public string BiosVersion { get; private set; } = "";
	public string BiosReleaseDate { get; private set; } = "";
	public long BiosRomSizeBytes { get; private set; }
	public string SystemManufacturer { get; private set; } = "";
	public string SystemProduct { get; private set; } = "";
	public string SystemSerial { get; private set; } = "";
	public Guid? SystemUuid { get; private set; }
	public string BoardManufacturer { get; private set; } = "";
	public string BoardProduct { get; private set; } = "";
	public string ChassisType { get; private set; } = "";
	public string ProcessorVersion { get; private set; } = "";

	public static SmbiosData Read()
	{
		var raw = FirmwareTables.GetTable(Rsmb);
		var data = new SmbiosData { Version = $"{raw[1]}.{raw[2]}" };
		var seen = new HashSet<byte>();
		var end = 8 + BitConverter.ToInt32(raw, 4);
		for (var at = 8; at + 4 <= end && raw[at] != 127;)
		{
			// The string set after the formatted area ends at the first double NUL
			var start = at + raw[at + 1];
			var next = start;
			while (raw[next] != 0 || raw[next + 1] != 0) next++;
			var strings = Encoding.UTF8.GetString(raw, start, next - start).Split('\0');
			// With several structures of a type (processors), the first counts
			if (seen.Add(raw[at]))
				data.Fill(raw, at, strings);
			at = next + 2;
		}
		return data;
	}

	private void Fill(byte[] raw, int at, string[] strings)
	{
		// Fields past the structure's length read as 0, which is no string
		int Byte(int offset) => offset < raw[at + 1] ? raw[at + offset] : 0;
		string Str(int offset) => strings.ElementAtOrDefault(Byte(offset) - 1) ?? "";
		switch (raw[at])
		{
			case 0:
				BiosVendor = Str(4);
				BiosVersion = Str(5);
				BiosReleaseDate = Str(8);
				// FFh means 16 MB or more: the extended size, in MB (unit 00b) or GB (01b)
				var extended = Byte(0x18) | Byte(0x19) << 8;
				BiosRomSizeBytes = Byte(9) != 0xFF ? 65536L * (Byte(9) + 1) : (extended & 0x3FFF) * (extended >> 14 == 1 ? 1L << 30 : 1L << 20);
				break;
			case 1:
				SystemManufacturer = Str(4);
				SystemProduct = Str(5);
				SystemSerial = Str(7);
				var uuid = raw[at + 1] >= 0x18 ? raw.AsSpan(at + 8, 16) : default;
				// All 00h is no UUID, all FFh one not set
				SystemUuid = uuid.ContainsAnyExcept((byte)0) && uuid.ContainsAnyExcept((byte)0xFF) ? new Guid(uuid) : null;
				break;
			case 2:
				BoardManufacturer = Str(4);
				BoardProduct = Str(5);
				break;
			case 3:
				// Bit 7 is the chassis lock
				var type = Byte(5) & 0x7F;
				ChassisType = type < ChassisTypes.Length ? ChassisTypes[type] : type.ToString();
				break;
			case 4:
				ProcessorVersion = Str(0x10);
				break;
		}
	}

	// The largest unit that divides the size exactly
	public static string FormatSize(long bytes)
	{
		if (bytes == 0) return "";
		foreach (var (unit, size) in new[] { ("GB", 1L << 30), ("MB", 1L << 20), ("KB", 1L << 10) })
			if (bytes % size == 0) return $"{bytes / size} {unit}";
		return $"{bytes} bytes";
	}
}
