namespace GalteVio.Services;

/// <summary>The scheduled check: its Task Scheduler entries (schtasks) and its --background run.</summary>
internal static class BackgroundTask
{
    public const string DailyTask = "TurkAta Surucu Merkezi - Gunluk";
    public const string LogonTask = "TurkAta Surucu Merkezi - Acilis";

    /// <summary>Creates or removes the two tasks as the settings say; returns the settings page's status text.</summary>
    public static string Register(AppSettings s)
    {
        var off = s.BackgroundMode == BackgroundMode.Kapali;
        var daily = !off && s.Interval != BackgroundInterval.Acilista;
        var logon = !off && s.Interval != BackgroundInterval.Gunluk;
        var errors = new List<string>();
        Apply(DailyTask, daily, $"/SC DAILY /ST {s.DailyTime}", errors);
        Apply(LogonTask, logon, $"/SC ONLOGON /DELAY {s.LogonDelayMinutes:0000}:00", errors);

        if (errors.Count > 0) return "Zamanlanmış görev kaydedilemedi: " + string.Join(" ", errors);
        if (off) return "Arka plan denetimi kapalı; zamanlanmış görev kaldırıldı.";
        var when = new List<string>();
        if (daily) when.Add("her gün " + s.DailyTime);
        if (logon) when.Add("oturum açıldıktan " + s.LogonDelayMinutes + " dk sonra");
        return "Arka plan denetimi kaydedildi: " + string.Join(" ve ", when) + ".";
    }

    private static void Apply(string name, bool wanted, string schedule, List<string> errors)
    {
        if (!wanted)
        {
            // Fails harmlessly when the task does not exist.
            PnP.Run("schtasks", $"/Delete /TN \"{name}\" /F", 30_000);
            return;
        }
        var (code, output) = PnP.Exec("schtasks",
            $"/Create /TN \"{name}\" /TR \"\\\"{Environment.ProcessPath}\\\" --background\" {schedule} /RL HIGHEST /F", 30_000);
        if (code != 0) errors.Add(output);
    }

    /// <summary>The --background run; returns the message to show, or null when there is nothing to say.</summary>
    public static string? RunScheduledCheck()
    {
        var s = SettingsStore.Load();
        if (s.BackgroundMode == BackgroundMode.Kapali) return null;
        List<DeviceItem> devices;
        try { devices = DeviceScan.Scan(); }
        catch (Exception ex) { return "Arka plan taraması yapılamadı: " + ex.Message; }
        var updates = WindowsUpdateDrivers.SearchAvailable(devices, out var error);
        if (updates.Count == 0) return error;

        if (s.BackgroundMode == BackgroundMode.SadeceBildir)
            return $"{updates.Count} sürücü güncellemesi bekliyor. Kurmak için Sürücü Merkezi'ni açıp Tara'ya basın.";

        // OtomatikKur: installs only behind a successful backup; a restart is never forced.
        RestorePoint.Create();
        var (ok, message, _) = DriverBackup.Backup(DriverBackup.NewStampFolder(DriverBackup.DefaultRoot));
        if (!ok) return "Sürücü yedeği alınamadığı için güncellemeler kurulmadı.\n\n" + message;
        return WindowsUpdateDrivers.Install(updates, null, out _);
    }
}
