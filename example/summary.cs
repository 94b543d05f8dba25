/*
 * Prints each field of one collected system summary as a "label: value" line, then one line for
 * each warning that Collect gathered.
 */
#:project ../src/RomBios.csproj
using RomBios.Backup;

var s = SystemSummary.Collect();
foreach (var (label, value) in new[]
{
	("Host", s.Hostname), ("User", s.UserName), ("OS", s.OsVersion), ("Firmware", s.FirmwareSummary),
	("Elevation", s.ElevationText), ("SMBIOS", s.SmbiosVersion), ("BIOS vendor", s.BiosVendor),
	("BIOS version", s.BiosVersion), ("BIOS date", s.BiosReleaseDate), ("BIOS ROM size", s.BiosRomSize),
	("System", s.SystemModel), ("Serial", s.SystemSerial), ("UUID", s.SystemUuid), ("Board", s.Board),
	("Chassis", s.Chassis), ("Processor", s.Processor),
})
	Console.WriteLine($"{label}: {value}");
// Warnings are printed after the values.
foreach (var warning in s.Warnings)
	Console.WriteLine($"Warning: {warning}");
