/*
 * Gathers a one-time snapshot of the host, operating system, firmware and hardware identity as
 * display strings. Collect first fills the host, user, OS, firmware type, Secure Boot and
 * elevation fields. It then copies values from an SMBIOS read. If that read throws, it records a
 * warning and takes the BIOS, system and board fields from the registry instead. The registry
 * helpers catch their own errors, so a missing key yields empty or fallback text rather than an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using Microsoft.Win32;
using RomBios.Firmware;

namespace RomBios.Backup;

public sealed class SystemSummary
{
	public string Hostname { get; set; } = "";
	public string UserName { get; set; } = "";
	public string OsVersion { get; set; } = "";
	public string FirmwareType { get; set; } = "";
	public string SecureBoot { get; set; } = "";
	public bool IsElevated { get; set; }

	public string SmbiosVersion { get; set; } = "";
	public string BiosVendor { get; set; } = "";
	public string BiosVersion { get; set; } = "";
	public string BiosReleaseDate { get; set; } = "";
	public string BiosRomSize { get; set; } = "";

	public string SystemManufacturer { get; set; } = "";
	public string SystemProduct { get; set; } = "";
	public string SystemSerial { get; set; } = "";
	public string SystemUuid { get; set; } = "";
	public string BoardManufacturer { get; set; } = "";
	public string BoardProduct { get; set; } = "";
	public string Chassis { get; set; } = "";
	public string Processor { get; set; } = "";

	public List<string> Warnings { get; } = new();

	/// <summary>
	/// Secure Boot text is empty when the registry value could not be read, and then only the
	/// firmware type is shown.
	/// </summary>
	public string FirmwareSummary => SecureBoot.Length > 0 ? $"{FirmwareType}, Secure Boot {SecureBoot}" : FirmwareType;
	public string SystemModel => Join(SystemManufacturer, SystemProduct);
	public string Board => Join(BoardManufacturer, BoardProduct);
	public string ElevationText => IsElevated ? "Running as Administrator" : "Not elevated: UEFI variables and SPI flash dumps need administrator rights";

	/// <summary>
	/// Inserts a space only when both parts are non-blank; otherwise it returns a if that is
	/// non-blank, else b. For example, ("", "X1") gives "X1".
	/// </summary>
	private static string Join(string a, string b)
		=> !string.IsNullOrWhiteSpace(a) && !string.IsNullOrWhiteSpace(b) ? $"{a} {b}" : (!string.IsNullOrWhiteSpace(a) ? a : b);

	/// <summary>
	/// Any failure while querying the current Windows identity is reported as not elevated.
	/// </summary>
	public static bool CheckElevated()
	{
		try
		{
			using var identity = WindowsIdentity.GetCurrent();
			var principal = new WindowsPrincipal(identity);
			return principal.IsInRole(WindowsBuiltInRole.Administrator);
		}
		catch
		{
			return false;
		}
	}

	public static SystemSummary Collect()
	{
		var s = new SystemSummary
		{
			Hostname = Environment.MachineName,
			UserName = Environment.UserDomainName + "\\" + Environment.UserName,
			OsVersion = OsDescription(),
			FirmwareType = FirmwareTables.FirmwareTypeName(),
			SecureBoot = SecureBootState(),
			IsElevated = CheckElevated(),
		};
		// The registry fallback runs only when this block throws. Fields assigned before the throw
		// keep their SMBIOS values unless the registry overwrites them.
		try
		{
			var smbios = SmbiosData.Read();
			s.SmbiosVersion = smbios.Version;
			s.BiosVendor = smbios.BiosVendor;
			s.BiosVersion = smbios.BiosVersion;
			s.BiosReleaseDate = smbios.BiosReleaseDate;
			s.BiosRomSize = SmbiosData.FormatSize(smbios.BiosRomSizeBytes);
			s.SystemManufacturer = smbios.SystemManufacturer;
			s.SystemProduct = smbios.SystemProduct;
			s.SystemSerial = smbios.SystemSerial;
			// A null UUID becomes an empty string; otherwise the GUID's default hyphenated text is
			// uppercased.
			s.SystemUuid = smbios.SystemUuid?.ToString().ToUpperInvariant() ?? "";
			s.BoardManufacturer = smbios.BoardManufacturer;
			s.BoardProduct = smbios.BoardProduct;
			s.Chassis = smbios.ChassisType;
			s.Processor = smbios.ProcessorVersion;
		}
		catch (Exception ex)
		{
			s.Warnings.Add($"SMBIOS read failed: {ex.Message} (falling back to registry values)");
			FillFromRegistry(s);
		}
		return s;
	}

	/// <summary>
	/// Fields stay as they are when the key is absent. Serial, UUID, chassis, processor and ROM
	/// size have no registry source here. Non-string values become "".
	/// </summary>
	private static void FillFromRegistry(SystemSummary s)
	{
		try
		{
			using var key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS");
			if (key == null) return;
			s.BiosVendor = key.GetValue("BIOSVendor") as string ?? "";
			s.BiosVersion = key.GetValue("BIOSVersion") as string ?? "";
			s.BiosReleaseDate = key.GetValue("BIOSReleaseDate") as string ?? "";
			s.SystemManufacturer = key.GetValue("SystemManufacturer") as string ?? "";
			s.SystemProduct = key.GetValue("SystemProductName") as string ?? "";
			s.BoardManufacturer = key.GetValue("BaseBoardManufacturer") as string ?? "";
			s.BoardProduct = key.GetValue("BaseBoardProduct") as string ?? "";
		}
		catch
		{
			// best effort
		}
	}

	private static string SecureBootState()
	{
		try
		{
			using var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\SecureBoot\State");
			// Only an integer value counts; a missing key, a missing value or another value type
			// all fall through to the empty result.
			if (key?.GetValue("UEFISecureBootEnabled") is int value)
				return value != 0 ? "enabled" : "disabled";
		}
		catch
		{
			// not available (BIOS systems)
		}
		return "";
	}

	private static string OsDescription()
	{
		try
		{
			using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
			var product = key?.GetValue("ProductName") as string ?? "Windows";
			var display = key?.GetValue("DisplayVersion") as string ?? "";
			var build = key?.GetValue("CurrentBuildNumber") as string ?? "";
			// Appends the update revision to the build, so build "22631" with UBR 3007 gives
			// "build 22631.3007".
			var ubr = key?.GetValue("UBR") is int v ? "." + v : "";
			// Collapses the double space left by an empty DisplayVersion, turning "Windows
			// (build" into "Windows (build".
			return $"{product} {display} (build {build}{ubr})".Replace("  ", " ");
		}
		catch
		{
			return Environment.OSVersion.VersionString;
		}
	}
}
