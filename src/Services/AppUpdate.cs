using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;

namespace GalteVio.Services;

/// <summary>A release as the feed describes it.</summary>
public sealed class ProductRelease
{
    public string Version { get; set; } = "";
    public string Notes { get; set; } = "";
    public string Url { get; set; } = "";
    public string Sha256 { get; set; } = "";
}

/// <summary>The program's own update: feed check, download, SHA-256 and signature check, installer launch.</summary>
internal static class AppUpdate
{
    /// <summary>
    /// The release feed (a JSON ProductRelease). The maker's real address is not known, so this is a
    /// placeholder on the reserved .invalid domain, which never resolves.
    /// </summary>
    public static string FeedUrl { get; set; } = "https://updates.surucu-merkezi.invalid/release.json";

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromMinutes(5) };
    private static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };

    public static async Task<(ProductRelease? release, string? error)> CheckAsync()
    {
        try
        {
            var release = JsonSerializer.Deserialize<ProductRelease>(await Http.GetStringAsync(FeedUrl), Json);
            return release == null || string.IsNullOrWhiteSpace(release.Version)
                ? (null, "Güncelleme bilgisi okunamadı.")
                : (release, null);
        }
        catch (Exception ex)
        {
            return (null, "Güncelleme sunucusuna ulaşılamadı: " + ex.Message);
        }
    }

    public static bool IsNewer(ProductRelease release) =>
        Version.TryParse(release.Version, out var version)
        && version > (typeof(AppUpdate).Assembly.GetName().Version ?? new Version(0, 0));

    /// <summary>The verified installer's path, or null and the reason; a file that fails a check is deleted.</summary>
    public static async Task<(string? path, string? error)> DownloadAndVerifyAsync(ProductRelease release)
    {
        string path = "";
        try
        {
            var name = Path.GetFileName(new Uri(release.Url).LocalPath);
            path = Path.Combine(Path.GetTempPath(), string.IsNullOrEmpty(name) ? "SurucuMerkezi-Kurulum.exe" : name);
            using (var response = await Http.GetAsync(release.Url, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();
                await using var file = File.Create(path);
                await response.Content.CopyToAsync(file);
            }

            string hash;
            await using (var file = File.OpenRead(path))
                hash = Convert.ToHexString(await SHA256.HashDataAsync(file));
            if (!hash.Equals(release.Sha256.Trim(), StringComparison.OrdinalIgnoreCase))
                return Reject(path, "İndirilen dosyanın doğrulama kodu (SHA-256) yayınlananla eşleşmiyor.");

            var status = PnP.Run("powershell",
                $"-NoProfile -NonInteractive -Command \"(Get-AuthenticodeSignature -LiteralPath '{path.Replace("'", "''")}').Status\"",
                60_000).Trim();
            if (status != "Valid")
                return Reject(path, "İndirilen dosyanın imzası geçerli değil (" + status + ").");
            return (path, null);
        }
        catch (Exception ex)
        {
            return Reject(path, "Güncelleme indirilemedi: " + ex.Message);
        }
    }

    private static (string? path, string? error) Reject(string path, string reason)
    {
        try { if (path.Length > 0) File.Delete(path); } catch { }
        return (null, reason + " Dosya silindi.");
    }

    public static void LaunchInstaller(string path) =>
        Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
}
