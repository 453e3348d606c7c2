/*
 * Tries to bring Wi-Fi back by enabling, through WMI, each network adapter whose name or
 * connection ID looks wireless. Each step adds a line to a text report. The report also holds the
 * output of a netsh command that enables an interface named "Wi-Fi". ResetWinsockAndIp runs two
 * netsh reset commands and joins their outputs under a fixed notice.
 */
using System.Management;
using System.Text;

namespace GalteVio.Services;

/// <summary>Wi-Fi adaptörü ve radyo: etkinleştir (yönetici hakkı gerektirir).</summary>
internal static class WifiFix
{
    public static string EnableAdaptersAndRadio()
    {
        var sb = new StringBuilder();
        // 1) WMI ile adaptörleri etkinleştir
        try
        {
            // Only adapters that have a connection name are checked.
            using var s = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapter WHERE NetConnectionID IS NOT NULL");
            foreach (ManagementObject o in s.Get())
            {
                using (o)
                {
                    var name = o["Name"] as string ?? "";
                    var code = Convert.ToInt32(o["ConfigManagerErrorCode"] ?? 0);
                    var id = o["NetConnectionID"] as string ?? "";
                    // The checks are case-insensitive substring matches; e.g. a name containing
                    // "Wireless" is enough.
                    bool isWifi = name.Contains("Wi-Fi", StringComparison.OrdinalIgnoreCase)
                               || name.Contains("WiFi", StringComparison.OrdinalIgnoreCase)
                               || name.Contains("Wireless", StringComparison.OrdinalIgnoreCase)
                               || id.Contains("Wi-Fi", StringComparison.OrdinalIgnoreCase);
                    if (!isWifi) continue;
                    // A nonzero device error code is taken to mean the adapter needs Enable; code
                    // 0 is reported as already enabled.
                    if (code != 0)
                    {
                        try
                        {
                            // Enable reports failure (e.g. 5, access denied) through its return value.
                            var rv = Convert.ToInt32(o.InvokeMethod("Enable", null) ?? -1);
                            sb.AppendLine(rv == 0 ? name + " etkinleştirildi." : $"{name} etkinleştirilemedi (kod {rv}).");
                        }
                        catch (Exception ex) { sb.AppendLine(name + " etkinleştirilemedi: " + ex.Message); }
                    }
                    else sb.AppendLine(name + " zaten etkin.");
                }
            }
        }
        catch (Exception ex) { sb.AppendLine("Bağdaştırıcı listesi alınamadı: " + ex.Message); }

        // 2) Radyo için standart netsh
        sb.AppendLine(PnP.Run("netsh", "interface set interface name=\"Wi-Fi\" admin=enabled", 900_000));
        // Trim drops the trailing line break left by AppendLine.
        return sb.ToString().Trim();
    }

    /// <summary>Winsock ve IP yığınını sıfırlar.</summary>
    public static string ResetWinsockAndIp()
    {
        // The winsock reset runs first and the IP reset second; both outputs are kept whatever
        // they say.
        var a = PnP.Run("netsh", "winsock reset", 900_000);
        var b = PnP.Run("netsh", "int ip reset", 900_000);
        return "Winsock ve IP yığını sıfırlandı. Bilgisayarı yeniden başlatmanız gerekebilir; program sizi yeniden başlatmaya zorlamaz.\r\n\r\n" + a + "\r\n" + b;
    }
}
