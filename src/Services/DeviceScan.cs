using System.Globalization;
using System.Management;

namespace GalteVio.Services;

/// <summary>Reads the present devices and their drivers from WMI.</summary>
internal static class DeviceScan
{
    public static List<DeviceItem> Scan()
    {
        // Driver version and date per device, keyed by PNPDeviceID.
        var drivers = new Dictionary<string, (string version, DateTime? date)>(StringComparer.OrdinalIgnoreCase);
        using (var s = new ManagementObjectSearcher("SELECT DeviceID, DriverVersion, DriverDate FROM Win32_PnPSignedDriver"))
            foreach (ManagementObject o in s.Get())
                using (o)
                    if (o["DeviceID"] is string id)
                        drivers[id] = (o["DriverVersion"] as string ?? "", ParseDmtf(o["DriverDate"] as string));

        var list = new List<DeviceItem>();
        using var p = new ManagementObjectSearcher(
            "SELECT Name, PNPDeviceID, HardwareID, PNPClass, ConfigManagerErrorCode FROM Win32_PnPEntity WHERE Present = TRUE");
        foreach (ManagementObject o in p.Get())
        {
            using (o)
            {
                var pnpId = o["PNPDeviceID"] as string ?? "";
                // A nameless device is shown by its ID; an empty name would match every update by name.
                var name = o["Name"] as string ?? pnpId;
                drivers.TryGetValue(pnpId, out var driver);
                list.Add(new DeviceItem
                {
                    Name = name,
                    PnpId = pnpId,
                    HardwareId = (o["HardwareID"] as string[])?.FirstOrDefault() ?? "",
                    Category = Categories.FromClass(o["PNPClass"] as string, name),
                    Status = StatusFromCode(Convert.ToInt32(o["ConfigManagerErrorCode"] ?? 0)),
                    DriverVersion = driver.version ?? "",
                    DriverDate = driver.date
                });
            }
        }
        return list;
    }

    /// <summary>Device Manager's problem code: 28 no driver, 22 disabled, any other non-zero code a fault.</summary>
    public static DeviceStatus StatusFromCode(int code) => code switch
    {
        0 => DeviceStatus.Calisiyor,
        28 => DeviceStatus.SurucuEksik,
        22 => DeviceStatus.DevreDisi,
        _ => DeviceStatus.Hatali
    };

    /// <summary>
    /// True for the same ID in any case, or when one ID is the other followed by more segments,
    /// e.g. a device's PCI\VEN_8086&amp;DEV_A0F0&amp;SUBSYS_… against a catalog's PCI\VEN_8086&amp;DEV_A0F0.
    /// </summary>
    public static bool IdsMatch(string? a, string? b)
    {
        if (string.IsNullOrWhiteSpace(a) || string.IsNullOrWhiteSpace(b)) return false;
        if (a.Equals(b, StringComparison.OrdinalIgnoreCase)) return true;
        var (longer, shorter) = a.Length > b.Length ? (a, b) : (b, a);
        return longer.StartsWith(shorter, StringComparison.OrdinalIgnoreCase)
               && longer[shorter.Length] is '&' or '\\';
    }

    /// <summary>
    /// WMI's DMTF text (yyyyMMddHHmmss.ffffff±UUU, unknown fields as '*') as local time;
    /// parsed by hand because System.Management's converter throws off Windows.
    /// </summary>
    public static DateTime? ParseDmtf(string? text)
    {
        if (text == null || text.Length < 14
            || !DateTime.TryParseExact(text[..14], "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var time))
            return null;
        if (text.Length >= 21 && text[14] == '.'
            && int.TryParse(text.AsSpan(15, 6), NumberStyles.None, CultureInfo.InvariantCulture, out var micro))
            time = time.AddTicks(micro * 10L);
        // The offset is in minutes from UTC; without one the time is taken as written.
        if (text.Length >= 25 && text[21] is '+' or '-'
            && int.TryParse(text.AsSpan(22, 3), NumberStyles.None, CultureInfo.InvariantCulture, out var offset))
        {
            var utc = time.AddMinutes(text[21] == '-' ? offset : -offset);
            return DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime();
        }
        return time;
    }
}
