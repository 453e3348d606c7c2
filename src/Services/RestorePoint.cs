/*
 * Creates a system restore point through the WMI SystemRestore class in root\default, lists
 * existing restore points newest first, and opens the Windows restore window. Failures in the WMI
 * calls or process start are caught and turned into a user message or a shorter list instead of
 * propagating. Create returns a success flag together with a Turkish message for the caller to
 * show.
 */
using System.Diagnostics;
using System.IO;
using System.Management;

namespace GalteVio.Services;

/// <summary>
/// Sürücü kurulumundan önce geri yükleme noktası. WMI ile; yönetici hakkı ister.
/// </summary>
internal static class RestorePoint
{
    public const string Description = "TürkAta Sürücü Merkezi — kurulum öncesi";

    public static (bool ok, string message) Create(string? description = null)
    {
        try
        {
            // A null, empty or whitespace-only argument falls back to the Description constant.
            var desc = string.IsNullOrWhiteSpace(description) ? Description : description;
            using var cls = new ManagementClass(@"\\.\root\default", "SystemRestore", null);
            var parms = cls.GetMethodParameters("CreateRestorePoint");
            parms["Description"] = desc;
            parms["RestorePointType"] = 0; // APPLICATION_INSTALL
            parms["EventType"] = 100;      // BEGIN_SYSTEM_CHANGE
            var outp = cls.InvokeMethod("CreateRestorePoint", parms, null);
            // A missing output object or ReturnValue becomes -1, so it counts as failure and its
            // code is shown in the message.
            var rv = Convert.ToInt32(outp?["ReturnValue"] ?? -1);
            return rv == 0
                ? (true, "Geri yükleme noktası oluşturuldu.")
                : (false, $"Geri yükleme noktası oluşturulamadı (kod {rv}). Sistem Geri Yükleme kapalı olabilir. İsterseniz sürücü yedeğiyle devam edebilirsiniz.");
        }
        catch (Exception ex)
        {
            // The exception text is appended to the fixed explanation.
            return (false, "Geri yükleme noktası oluşturulamadı. Sistem Geri Yükleme kapalı olabilir. " + ex.Message);
        }
    }

    public static List<RestorePointInfo> List()
    {
        var list = new List<RestorePointInfo>();
        try
        {
            // Any error is swallowed, so the caller may get an empty list, or the entries already
            // added before a failure.
            using var s = new ManagementObjectSearcher(@"\\.\root\default", "SELECT * FROM SystemRestore");
            foreach (ManagementObject o in s.Get())
                using (o)
                    list.Add(new RestorePointInfo
                    {
                        Sequence = Convert.ToInt32(o["SequenceNumber"] ?? 0),
                        Description = o["Description"] as string ?? "",
                        Created = DeviceScan.ParseDmtf(o["CreationTime"] as string)
                    });
        }
        catch { }
        // Points without a creation time sort as DateTime.MinValue and land last; e.g. times
        // 10:00, null and 12:00 come out as 12:00, 10:00, then null.
        return list.OrderByDescending(x => x.Created ?? DateTime.MinValue).ToList();
    }

    /// <summary>Sistem Geri Yükleme arayüzünü açar (birebir geri alma için).</summary>
    public static string OpenRestoreUi()
    {
        try
        {
            // The executable path is built from the system directory, and the program is started
            // through the shell.
            Process.Start(new ProcessStartInfo
            {
                FileName = Path.Combine(Environment.SystemDirectory, "rstrui.exe"),
                UseShellExecute = true
            });
            return "Sistem Geri Yükleme penceresi açıldı. Bir nokta seçip geri alabilirsiniz; işlem yeniden başlatma ister.";
        }
        catch (Exception ex)
        {
            return "Sistem Geri Yükleme açılamadı: " + ex.Message;
        }
    }
}

/// <summary>
/// One restore point as read by List; Created is whatever DeviceScan.ParseDmtf returns for the
/// CreationTime text.
/// </summary>
public sealed class RestorePointInfo
{
    public int Sequence { get; set; }
    public string Description { get; set; } = "";
    public DateTime? Created { get; set; }
}
