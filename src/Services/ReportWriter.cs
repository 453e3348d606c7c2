using System.IO;
using System.Net;
using System.Text;

namespace GalteVio.Services;

/// <summary>Saves a scan as plain text, or as a simple HTML page when the path ends in .html.</summary>
internal static class ReportWriter
{
    public static void Write(string path, ScanResult scan)
    {
        var sections = Sections(scan);
        var sb = new StringBuilder();
        if (path.EndsWith(".html", StringComparison.OrdinalIgnoreCase))
        {
            sb.Append("<!DOCTYPE html>\n<html lang=\"tr\"><head><meta charset=\"utf-8\"><title>Sürücü raporu</title></head><body>\n");
            foreach (var (heading, lines) in sections)
            {
                sb.Append("<h2>").Append(WebUtility.HtmlEncode(heading)).Append("</h2>\n<ul>\n");
                foreach (var line in lines) sb.Append("<li>").Append(WebUtility.HtmlEncode(line)).Append("</li>\n");
                sb.Append("</ul>\n");
            }
            sb.Append("</body></html>\n");
        }
        else
        {
            foreach (var (heading, lines) in sections)
            {
                sb.AppendLine(heading).AppendLine(new string('=', heading.Length));
                foreach (var line in lines) sb.AppendLine(line);
                sb.AppendLine();
            }
        }
        File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
    }

    private static List<(string heading, List<string> lines)> Sections(ScanResult scan)
    {
        var d = scan.Devices;
        var summary = new List<string>
        {
            "Tarih: " + scan.At.ToString("dd.MM.yyyy HH:mm"),
            $"{d.Count} aygıt · {scan.Updates.Count} sürücü güncellemesi · sürücü eksik: {d.Count(x => x.Status == DeviceStatus.SurucuEksik)}"
                + $" · hatalı: {d.Count(x => x.Status == DeviceStatus.Hatali)} · devre dışı: {d.Count(x => x.Status == DeviceStatus.DevreDisi)}"
        };
        if (!string.IsNullOrEmpty(scan.CatalogError)) summary.Add(scan.CatalogError);

        var sections = new List<(string, List<string>)>
        {
            ("Sürücü Merkezi — tarama raporu", summary),
            ("Sürücü güncellemeleri", scan.Updates.Count == 0
                ? new List<string> { "Bekleyen sürücü güncellemesi yok." }
                : scan.Updates.Select(u => $"{u.DeviceName} ({u.Category}): {u.CurrentText} → {u.NewText}"
                    + (u.SizeText.Length > 0 ? $" · {u.SizeText}" : "") + " · " + u.Title).ToList())
        };
        foreach (var category in Categories.Order)
        {
            var group = d.Where(x => x.Category == category).ToList();
            if (group.Count > 0)
                sections.Add(($"{category} ({group.Count})",
                    group.Select(x => $"{x.Name} · {DeviceStatusText.Label(x.Status)} · {x.VersionDateText}").ToList()));
        }
        return sections;
    }
}
