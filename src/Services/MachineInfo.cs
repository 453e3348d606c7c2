using System.Management;

namespace GalteVio.Services;

public sealed class MachineFacts
{
    public string ComputerName { get; set; } = "";
    public string SystemVersion { get; set; } = "";
    public string Cpu { get; set; } = "";
    public string Ram { get; set; } = "";
    public string Gpu { get; set; } = "";
}

/// <summary>The home page's machine facts, from WMI.</summary>
internal static class MachineInfo
{
    public static MachineFacts Read()
    {
        var facts = new MachineFacts { ComputerName = Environment.MachineName };
        foreach (var o in Query("SELECT Caption, Version FROM Win32_OperatingSystem"))
            facts.SystemVersion = $"{o["Caption"]} ({o["Version"]})";
        facts.Cpu = string.Join(", ", Query("SELECT Name FROM Win32_Processor").Select(o => (o["Name"] as string ?? "").Trim()).Distinct());
        foreach (var o in Query("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem"))
            facts.Ram = Math.Round(Convert.ToDouble(o["TotalPhysicalMemory"] ?? 0) / (1L << 30)) + " GB";
        facts.Gpu = string.Join(", ", Query("SELECT Name FROM Win32_VideoController").Select(o => o["Name"] as string ?? ""));
        return facts;
    }

    private static List<ManagementObject> Query(string wql)
    {
        using var s = new ManagementObjectSearcher(wql);
        return s.Get().Cast<ManagementObject>().ToList();
    }
}
