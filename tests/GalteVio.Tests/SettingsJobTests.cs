/*
 * Tests settings persistence, scheduled-task registration and the background check, using a
 * schtasks stub on PATH that logs its argument lines. xUnit creates a new instance for each test.
 * The field initializers snapshot the settings file and PATH and create an empty log. Dispose then
 * puts the settings file back, or deletes it if it did not exist before, restores PATH and deletes
 * the log. The tests write to the machine's real settings path and still leave it as they found
 * it.
 */
using GalteVio.Services;
using Xunit;

namespace GalteVio.Tests;

/// <summary>Settings, the scheduled task and its --background run; the machine's settings file is put back after each test.</summary>
public class SettingsJobTests : IDisposable
{
    /// <summary>
    /// Read at construction, before the test writes anything, so Dispose can restore the original
    /// contents.
    /// </summary>
    private readonly string? _savedSettings = File.Exists(SettingsStore.PathFile) ? File.ReadAllText(SettingsStore.PathFile) : null;
    private readonly string _path = Environment.GetEnvironmentVariable("PATH") ?? "";
    private readonly string _log = Path.GetTempFileName();

    public void Dispose()
    {
        if (_savedSettings != null) File.WriteAllText(SettingsStore.PathFile, _savedSettings);
        else File.Delete(SettingsStore.PathFile);
        Environment.SetEnvironmentVariable("PATH", _path);
        File.Delete(_log);
    }

    [Fact]
    public void Settings_round_trip_by_name_and_a_malformed_file_gives_defaults()
    {
        SettingsStore.Save(new AppSettings { BackgroundMode = BackgroundMode.OtomatikKur, Interval = BackgroundInterval.Acilista, DailyTime = "08:30" });
        // Enums are serialized by name, so the file contains the quoted member name instead of a
        // number.
        Assert.Contains("\"OtomatikKur\"", File.ReadAllText(SettingsStore.PathFile));
        var loaded = SettingsStore.Load();
        Assert.Equal((BackgroundMode.OtomatikKur, BackgroundInterval.Acilista, "08:30"), (loaded.BackgroundMode, loaded.Interval, loaded.DailyTime));

        // The JSON is cut off partway through. Load must return the defaults instead of throwing.
        File.WriteAllText(SettingsStore.PathFile, "{ \"BackgroundMode\": ");
        var fallback = SettingsStore.Load();
        Assert.Equal((BackgroundMode.SadeceBildir, BackgroundInterval.GunlukVeAcilista), (fallback.BackgroundMode, fallback.Interval));
    }

    /// <summary>
    /// Each row gives a mode, an interval and whether the daily and logon tasks should be created.
    /// Kapali deletes both tasks whatever the interval.
    /// </summary>
    [Theory]
    [InlineData(BackgroundMode.SadeceBildir, BackgroundInterval.Gunluk, true, false)]
    [InlineData(BackgroundMode.OtomatikKur, BackgroundInterval.Acilista, false, true)]
    [InlineData(BackgroundMode.SadeceBildir, BackgroundInterval.GunlukVeAcilista, true, true)]
    [InlineData(BackgroundMode.Kapali, BackgroundInterval.GunlukVeAcilista, false, false)]
    public void Register_creates_the_wanted_tasks_and_deletes_the_others(BackgroundMode mode, BackgroundInterval interval, bool daily, bool logon)
    {
        UseStubSchtasks();
        var status = BackgroundTask.Register(new AppSettings { BackgroundMode = mode, Interval = interval, DailyTime = "09:45", LogonDelayMinutes = 7 });
        var calls = File.ReadAllLines(_log);
        // The task action is the test host's own executable path, quoted, with --background added.
        var run = $"/TR \"{Environment.ProcessPath}\" --background";

        // Register always makes exactly two scheduler calls, daily first and then logon, and each
        // call either creates or deletes its task.
        Assert.Equal(2, calls.Length);
        Assert.Equal(daily ? $"/Create /TN {BackgroundTask.DailyTask} {run} /SC DAILY /ST 09:45 /RL HIGHEST /F" : $"/Delete /TN {BackgroundTask.DailyTask} /F", calls[0]);
        // LogonDelayMinutes 7 appears as /DELAY 0007:00, which is schtasks' mmmm:ss delay format.
        Assert.Equal(logon ? $"/Create /TN {BackgroundTask.LogonTask} {run} /SC ONLOGON /DELAY 0007:00 /RL HIGHEST /F" : $"/Delete /TN {BackgroundTask.LogonTask} /F", calls[1]);
        Assert.StartsWith(mode == BackgroundMode.Kapali ? "Arka plan denetimi kapalı" : "Arka plan denetimi kaydedildi", status);
    }

    [Fact]
    public void Register_reports_a_scheduler_that_cannot_run()
    {
        // PATH points to a directory that does not exist, so schtasks cannot start and Register
        // must return the failure message.
        Environment.SetEnvironmentVariable("PATH", "/nonexistent");
        Assert.StartsWith("Zamanlanmış görev kaydedilemedi", BackgroundTask.Register(new AppSettings()));
    }

    [Fact]
    public void Background_run_does_nothing_when_off_and_reports_a_failed_scan()
    {
        SettingsStore.Save(new AppSettings { BackgroundMode = BackgroundMode.Kapali });
        // In Kapali mode the check does nothing at all and returns null.
        Assert.Null(BackgroundTask.RunScheduledCheck());

        SettingsStore.Save(new AppSettings { BackgroundMode = BackgroundMode.SadeceBildir });
        // In SadeceBildir mode the check attempts a scan, which fails here and yields a message.
        Assert.StartsWith("Arka plan taraması yapılamadı", BackgroundTask.RunScheduledCheck());
    }

    private void UseStubSchtasks()
    {
        // Walks up from the test output folder to the first ancestor that has stubs/schtasks. If
        // no ancestor has it, dir becomes null at the file system root and the loop throws.
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "stubs", "schtasks"))) dir = dir.Parent!;
        // The stub directory goes in front of the saved PATH so the stub is found before the real
        // schtasks. SCHTASKS_LOG names the file where the stub appends each call's arguments.
        Environment.SetEnvironmentVariable("PATH", Path.Combine(dir.FullName, "stubs") + Path.PathSeparator + _path);
        Environment.SetEnvironmentVariable("SCHTASKS_LOG", _log);
    }
}
