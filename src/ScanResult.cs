namespace GalteVio;

/// <summary>One scan: the devices found and the catalog's driver updates for them.</summary>
public sealed class ScanResult
{
    public DateTime At { get; set; }
    public List<DeviceItem> Devices { get; } = new();
    public List<DriverUpdateItem> Updates { get; } = new();
    public string? CatalogError { get; set; }
}

public sealed class DeviceItem
{
    public string Name { get; set; } = "";
    public string Category { get; set; } = "";
    public DeviceStatus Status { get; set; }
    public string PnpId { get; set; } = "";
    public string HardwareId { get; set; } = "";
    public string DriverVersion { get; set; } = "";
    public DateTime? DriverDate { get; set; }
    public string VersionDateText => VersionDate(DriverVersion, DriverDate);

    /// <summary>"version · date", either part alone, or "—" when neither is known.</summary>
    internal static string VersionDate(string version, DateTime? date)
    {
        var parts = new[] { version, date?.ToString("dd.MM.yyyy") ?? "" }.Where(p => !string.IsNullOrWhiteSpace(p));
        var text = string.Join(" · ", parts);
        return text.Length == 0 ? "—" : text;
    }
}

public sealed class DriverUpdateItem
{
    /// <summary>The update agent's IUpdate, handed back to it on install.</summary>
    public object? ComUpdate { get; set; }
    public string Title { get; set; } = "";
    public long SizeBytes { get; set; }
    public string HardwareId { get; set; } = "";
    public string Provider { get; set; } = "";
    public string DeviceName { get; set; } = "";
    public string Category { get; set; } = "";
    public string CurrentVersion { get; set; } = "";
    public DateTime? CurrentDate { get; set; }
    public string NewVersion { get; set; } = "";
    public DateTime? NewDate { get; set; }
    public string CurrentText => DeviceItem.VersionDate(CurrentVersion, CurrentDate);
    public string NewText => DeviceItem.VersionDate(NewVersion, NewDate);
    public string SizeText => SizeBytes <= 0 ? ""
        : SizeBytes < 1L << 30 ? (SizeBytes / 1048576.0).ToString("0.0") + " MB"
        : (SizeBytes / 1073741824.0).ToString("0.00") + " GB";
}
