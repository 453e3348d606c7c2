using System.IO;

namespace GalteVio.Services;

/// <summary>Exports and reinstalls the third-party driver packages with pnputil.</summary>
internal static class DriverBackup
{
    public static string DefaultRoot => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "TürkAta Sürücü Yedekleri");

    /// <summary>Creates a new time-stamped subfolder of root; a taken name gets a counter.</summary>
    public static string NewStampFolder(string root)
    {
        var stamp = Path.Combine(root, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
        var folder = stamp;
        for (var i = 2; Directory.Exists(folder); i++) folder = stamp + "_" + i;
        // A folder that can't be made is reported by Backup, which tries again.
        try { Directory.CreateDirectory(folder); } catch { }
        return folder;
    }

    public static (bool ok, string message, string folder) Backup(string folder)
    {
        try { Directory.CreateDirectory(folder); }
        catch (Exception ex) { return (false, "Yedek klasörü oluşturulamadı: " + ex.Message, folder); }
        var output = PnP.Run("pnputil", $"/export-driver * \"{folder}\"", 1_800_000);
        var count = InfCount(folder);
        return count > 0
            ? (true, $"Sürücü yedeği alındı: {count} sürücü paketi.\n{folder}", folder)
            : (false, "Sürücü yedeği alınamadı.\n" + output, folder);
    }

    public static (bool ok, string message) Restore(string folder)
    {
        if (InfCount(folder) == 0)
            return (false, "Bu klasörde sürücü paketi (.inf) yok:\n" + folder);
        var (code, output) = PnP.Exec("pnputil", $"/add-driver \"{Path.Combine(folder, "*.inf")}\" /subdirs /install", 1_800_000);
        // 3010: installed, a restart finishes the job.
        return code is 0 or 3010
            ? (true, "Yedekteki sürücüler kuruldu." + (code == 3010 ? " Bilgisayarı yeniden başlatmanız gerekebilir." : "") + "\n\n" + output)
            : (false, "Yedekteki sürücüler kurulamadı.\n\n" + output);
    }

    /// <summary>The backup folders under DefaultRoot, newest first.</summary>
    public static List<string> ExistingBackups()
    {
        var root = new DirectoryInfo(DefaultRoot);
        if (!root.Exists) return new();
        return root.GetDirectories()
            .OrderByDescending(d => d.CreationTimeUtc)
            .ThenByDescending(d => d.Name, StringComparer.Ordinal)
            .Select(d => d.FullName)
            .ToList();
    }

    private static int InfCount(string folder) =>
        Directory.Exists(folder) ? Directory.EnumerateFiles(folder, "*.inf", SearchOption.AllDirectories).Count() : 0;
}
