/*
 * Keeps AppSettings as indented JSON in settings.json under the machine-wide application data
 * folder. Load falls back to default settings when the file is missing, unreadable, or
 * deserializes to null. Save creates the folder first and then overwrites the file.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GalteVio.Services;

public sealed class AppSettings
{
    public BackgroundMode BackgroundMode { get; set; } = BackgroundMode.SadeceBildir;
    public BackgroundInterval Interval { get; set; } = BackgroundInterval.GunlukVeAcilista;
    public int LogonDelayMinutes { get; set; } = 15;
    public string DailyTime { get; set; } = "10:00";
    public DateTime? LastSelfUpdateCheck { get; set; }
    public string? LastBackupFolder { get; set; }
}

internal static class SettingsStore
{
    /// <summary>
    /// The enum converter stores enum values by name, and they are read back by name.
    /// </summary>
    private static readonly JsonSerializerOptions Opt = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    public static string Dir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DorviVik", "SurucuMerkezi");
    public static string PathFile => Path.Combine(Dir, "settings.json");

    public static AppSettings Load()
    {
        try
        {
            // Any read or parse error is swallowed and defaults are returned, so a damaged file is
            // replaced by the next Save.
            if (File.Exists(PathFile))
                return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(PathFile), Opt) ?? new AppSettings();
        }
        catch { }
        return new AppSettings();
    }

    public static void Save(AppSettings s)
    {
        // This does nothing if the folder already exists.
        Directory.CreateDirectory(Dir);
        File.WriteAllText(PathFile, JsonSerializer.Serialize(s, Opt));
    }
}
