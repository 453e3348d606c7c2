/*
 * Queries the Windows Update Agent COM API for driver updates that are not yet installed, fills in
 * the driver fields of each one, pairs each with a scanned device by hardware ID or by name, and
 * sorts them by category order and then device name. Install builds an update collection from the
 * COM objects that search stored on each item, downloads it, installs it, rescans devices and
 * turns the result codes into a summary message. Both public entry points hand the COM work to
 * Sta.Run and turn exceptions raised there into a message.
 */
using System.Text.RegularExpressions;

namespace GalteVio.Services;

/// <summary>
/// Looks up the driver updates that the Windows Update catalog offers for this machine,
/// matches them to the scanned devices and installs the ones the user picks.
///
/// It never acts on its own: results are shown first, installation happens on request,
/// and the outcome is always read back.
///
/// COM objects are thread-bound, so the whole conversation runs on one STA thread.
/// </summary>
internal static class WindowsUpdateDrivers
{
    /// <summary>
    /// Set as ClientApplicationID on every update session opened by search and by install.
    /// </summary>
    public const string AppId = "TürkAta Sürücü Merkezi";

    public static List<DriverUpdateItem> SearchAvailable(List<DeviceItem> devices, out string? error)
    {
        error = null;
        try
        {
            // An out parameter cannot be captured inside a lambda, so the inner error goes through
            // this local and is copied out after Sta.Run returns.
            string? inner = null;
            var list = Sta.Run(() => SearchCore(devices, out inner));
            error = inner;
            return list;
        }
        catch (Exception ex)
        {
            // Reached when the ProgID is missing, the session cannot be created or the STA run
            // fails; the caller gets an empty list plus this message.
            error = "Resmi güncelleme kataloğuna şu anda ulaşılamadı. İnternet bağlantınızı kontrol edip yeniden tarayın. (" + Short(ex) + ")";
            return new();
        }
    }

    /// <summary>
    /// A failed catalog query is reported through error with an empty list, while other failures
    /// propagate to SearchAvailable's catch.
    /// </summary>
    private static List<DriverUpdateItem> SearchCore(List<DeviceItem> devices, out string? error)
    {
        error = null;
        var type = Type.GetTypeFromProgID("Microsoft.Update.Session")
                   ?? throw new InvalidOperationException("güncelleme oturumu açılamadı");
        dynamic session = Activator.CreateInstance(type)!;
        session.ClientApplicationID = AppId;

        dynamic searcher = session.CreateUpdateSearcher();
        dynamic result;
        try
        {
            // Driver updates that are not installed yet, and nothing else.
            result = searcher.Search("IsInstalled=0 and Type='Driver'");
        }
        catch (Exception ex)
        {
            error = "Resmi güncelleme kataloğu sorgulanamadı. " + Short(ex);
            return new();
        }

        var found = new List<DriverUpdateItem>();
        // Updates is indexed from zero through Item(i), up to Count.
        int count = (int)result.Updates.Count;
        for (int i = 0; i < count; i++)
        {
            dynamic u = result.Updates.Item(i);
            // The live COM update is kept on the item because InstallCore adds exactly these
            // objects to its collection.
            var item = new DriverUpdateItem { ComUpdate = u };

            item.Title = (string)(u.Title ?? "Sürücü güncellemesi");
            item.SizeBytes = TryLong(u, "MaxDownloadSize");
            TryDriverFields(u, item);
            MatchDevice(item, devices);
            found.Add(item);
        }

        // Categories missing from Categories.Order sort as 99. For example, a category at index 2
        // comes before an unknown one, and ties are ordered by DeviceName.
        return found
            .OrderBy(x => Array.IndexOf(Categories.Order, x.Category) < 0 ? 99 : Array.IndexOf(Categories.Order, x.Category))
            .ThenBy(x => x.DeviceName)
            .ToList();
    }

    private static void TryDriverFields(dynamic u, DriverUpdateItem item)
    {
        item.HardwareId = TryStr(u, "DriverHardwareID") ?? "";
        // Provider falls back to the manufacturer field, then to an empty string.
        item.Provider = TryStr(u, "DriverProvider") ?? TryStr(u, "DriverManufacturer") ?? "";

        var model = TryStr(u, "DriverModel");
        // DeviceName is set only when the update names a model, which gives MatchDevice a name to
        // fall back on.
        if (!string.IsNullOrWhiteSpace(model)) item.DeviceName = model;

        // Driver date/version live on the update itself.
        item.NewVersion = TryStr(u, "DriverVerVersion") ?? TryStr(u, "DriverVersion") ?? "";
        // If the driver date cannot be read, the update's last deployment change time is used
        // instead.
        item.NewDate    = TryDate(u, "DriverVerDate") ?? TryDate(u, "LastDeploymentChangeTime");

        if (string.IsNullOrWhiteSpace(item.NewVersion))
            item.NewVersion = GuessVersion(item.Title);
    }

    /// <summary>
    /// Hardware-ID matching is tried first, against both PnpId and HardwareId. Name matching
    /// follows: an exact case-insensitive match, or either lower-cased name containing the other.
    /// The first device in list order wins.
    /// </summary>
    private static void MatchDevice(DriverUpdateItem item, List<DeviceItem> devices)
    {
        DeviceItem? match = null;
        if (!string.IsNullOrWhiteSpace(item.HardwareId))
            match = devices.FirstOrDefault(d => DeviceScan.IdsMatch(d.PnpId, item.HardwareId)
                                             || DeviceScan.IdsMatch(d.HardwareId, item.HardwareId));

        // Fall back to matching by the device's own display name.
        if (match == null && !string.IsNullOrWhiteSpace(item.DeviceName))
        {
            var n = item.DeviceName.ToLowerInvariant();
            match = devices.FirstOrDefault(d =>
                d.Name.Equals(item.DeviceName, StringComparison.CurrentCultureIgnoreCase)
                || d.Name.ToLowerInvariant().Contains(n)
                || n.Contains(d.Name.ToLowerInvariant()));
        }

        if (match != null)
        {
            item.DeviceName     = match.Name;
            item.Category       = match.Category;
            item.CurrentVersion = match.DriverVersion;
            item.CurrentDate    = match.DriverDate;
            // When the update carried no hardware ID, the device's HardwareId is used, or its
            // PnpId if that is empty.
            if (string.IsNullOrWhiteSpace(item.HardwareId))
                item.HardwareId = string.IsNullOrWhiteSpace(match.HardwareId) ? match.PnpId : match.HardwareId;
        }
        else
        {
            // For an unmatched update, the title stands in for the device name, and the category
            // is inferred from the name and title text with no device class.
            if (string.IsNullOrWhiteSpace(item.DeviceName))
                item.DeviceName = item.Title;
            item.Category = Categories.FromClass(null, item.DeviceName + " " + item.Title);
        }
    }

    /// <summary>Installs the selected updates. Returns a readable summary.</summary>
    public static string Install(IEnumerable<DriverUpdateItem> items, Action<string>? log, out bool reboot)
    {
        reboot = false;
        // Items without a stored COM update are dropped, and an empty selection returns early
        // without opening a session.
        var selected = items.Where(i => i.ComUpdate != null).ToList();
        if (selected.Count == 0) return "Kurulacak güncelleme seçilmedi.";

        try
        {
            bool innerReboot = false;
            // Same lambda-capture pattern as in SearchAvailable, used here for the reboot flag.
            string message = Sta.Run(() => InstallCore(selected, log, out innerReboot));
            reboot = innerReboot;
            return message;
        }
        catch (Exception ex)
        {
            return "Kurulum tamamlanamadı: " + Short(ex);
        }
    }

    private static string InstallCore(List<DriverUpdateItem> selected, Action<string>? log, out bool reboot)
    {
        reboot = false;
        var type = Type.GetTypeFromProgID("Microsoft.Update.Session")
                   ?? throw new InvalidOperationException("güncelleme oturumu açılamadı");
        dynamic session = Activator.CreateInstance(type)!;
        session.ClientApplicationID = AppId;

        dynamic toInstall = Activator.CreateInstance(Type.GetTypeFromProgID("Microsoft.Update.UpdateColl")
                              ?? throw new InvalidOperationException("güncelleme listesi oluşturulamadı"))!;
        // Download must finish with code 2 or 3 before installation begins; any other code returns
        // early and nothing is installed.
        foreach (var it in selected) toInstall.Add(it.ComUpdate);

        log?.Invoke("Güncellemeler indiriliyor…");
        dynamic downloader = session.CreateUpdateDownloader();
        downloader.Updates = toInstall;
        dynamic dlResult = downloader.Download();
        int dlCode = (int)dlResult.ResultCode;
        // 2 = succeeded, 3 = succeeded with errors
        if (dlCode != 2 && dlCode != 3)
            return "İndirme tamamlanamadı (kod " + dlCode + ").";

        log?.Invoke("Güncellemeler kuruluyor…");
        dynamic installer = session.CreateUpdateInstaller();
        installer.Updates = toInstall;
        dynamic instResult = installer.Install();
        int code = (int)instResult.ResultCode;
        // If RebootRequired cannot be read, reboot stays false.
        try { reboot = (bool)instResult.RebootRequired; } catch { }

        // The rescan runs whatever the install code was, including partial failure.
        PnP.ScanDevices();  // pick up the new driver versions right away

        // Code 3 means some updates failed. Any other code, failures included, is reported with
        // its number.
        return code switch
        {
            2 => reboot ? "Kurulum tamamlandı. Değişikliklerin uygulanması için bilgisayarı yeniden başlatmanız gerekir."
                        : "Kurulum tamamlandı.",
            3 => "Kurulum bitti; bazı güncellemeler uygulanamadı. Ayrıntı için yeniden tarayın.",
            _ => "Kurulum tamamlanamadı (kod " + code + ").",
        };
    }

    // ---------- Small helpers for pulling values out of COM objects ----------

    // Property names are strings, so they are read through Type.InvokeMember.
    // A failed read throws inside the try block and we simply report "not available".
    private static string? TryStr(dynamic u, string name)
    {
        try
        {
            dynamic v = u.GetType().InvokeMember(name,
                System.Reflection.BindingFlags.GetProperty, null, u, null);
            // A null property yields null, and non-string values are turned into text with
            // ToString.
            return v?.ToString();
        }
        catch { return null; }
    }

    private static DateTime? TryDate(dynamic u, string name)
    {
        try
        {
            object? v = u.GetType().InvokeMember(name,
                System.Reflection.BindingFlags.GetProperty, null, u, null);
            // Only a DateTime or a string that parses under the current culture gives a date;
            // anything else gives null.
            if (v is DateTime d) return d;
            if (v is string s && DateTime.TryParse(s, out var parsed)) return parsed;
        }
        catch { }
        return null;
    }

    private static long TryLong(dynamic u, string name)
    {
        try
        {
            dynamic v = u.GetType().InvokeMember(name,
                System.Reflection.BindingFlags.GetProperty, null, u, null);
            // A missing or non-numeric value gives 0, so a size of 0 stands for unknown.
            return Convert.ToInt64(v);
        }
        catch { return 0; }
    }

    private static string GuessVersion(string title)
    {
        // Takes the first run of three or four dot-separated number groups. For example, "Display
        // - 31.0.101.4502" yields "31.0.101.4502", while a title containing only "1.2" yields "".
        var m = Regex.Match(title, @"\b(\d+\.\d+\.\d+(?:\.\d+)?)\b");
        return m.Success ? m.Groups[1].Value : "";
    }

    private static string Short(Exception ex)
    {
        string m = ex.Message?.Trim() ?? "";
        // Messages are capped at 180 characters: a 200-character message keeps its first 180
        // characters plus an ellipsis, and a null message becomes "".
        return m.Length > 180 ? m.Substring(0, 180) + "…" : m;
    }
}
