/*
 * Runs the catalog search, driver install, restore point, Wi-Fi repair and report jobs where their
 * Windows components cannot be reached, and checks that each returns a message with an expected
 * prefix rather than throwing. The report test builds a ScanResult by hand and writes it twice.
 * The file extension selects plain text or HTML, and the HTML output must encode device names.
 */
using GalteVio.Services;
using Xunit;

namespace GalteVio.Tests;

/// <summary>The scan, install, report and Wi-Fi jobs where their Windows parts are absent.</summary>
public class ScanJobTests
{
    [Fact]
    public void Catalog_search_reports_a_message_instead_of_throwing()
    {
        // Even an empty device list reaches the failing search: it returns no updates and sets the
        // out error.
        var updates = WindowsUpdateDrivers.SearchAvailable(new List<DeviceItem>(), out var error);
        Assert.Empty(updates);
        Assert.StartsWith("Resmi güncelleme kataloğuna şu anda ulaşılamadı", error);
    }

    [Fact]
    public void Install_and_restore_point_report_a_message_instead_of_throwing()
    {
        // An item without ComUpdate counts as nothing selected, so the "none selected" message
        // comes back before any install is tried.
        Assert.Equal("Kurulacak güncelleme seçilmedi.",
            WindowsUpdateDrivers.Install(new[] { new DriverUpdateItem() }, null, out _));
        // A plain object in place of a real update gets past the selection check and fails at
        // install, and the reboot flag stays false.
        var report = WindowsUpdateDrivers.Install(new[] { new DriverUpdateItem { ComUpdate = new object() } }, null, out var reboot);
        Assert.StartsWith("Kurulum tamamlanamadı", report);
        Assert.False(reboot);

        // Restore point creation fails with a prefixed message, and listing restore points gives
        // an empty result instead of an error.
        var (ok, message) = RestorePoint.Create();
        Assert.False(ok);
        Assert.StartsWith("Geri yükleme noktası oluşturulamadı", message);
        Assert.Empty(RestorePoint.List());
    }

    [Fact]
    public void Wifi_fixes_report_a_message_instead_of_throwing()
    {
        Assert.Contains("Bağdaştırıcı listesi alınamadı", WifiFix.EnableAdaptersAndRadio());
        Assert.Contains("netsh çalıştırılamadı", WifiFix.ResetWinsockAndIp());
    }

    [Fact]
    public void Report_is_written_as_text_and_as_encoded_html()
    {
        // A fixed timestamp makes the day.month.year hour:minute text in the report deterministic.
        var scan = new ScanResult { At = new DateTime(2026, 12, 1, 9, 5, 0) };
        // The angle brackets and ampersand in this name test HTML encoding. In text output the
        // name appears unchanged.
        scan.Devices.Add(new DeviceItem { Name = "Intel <Wi-Fi> & BT", Category = Categories.Network, DriverVersion = "22.1.0.3" });
        // No DriverVersion is set here, so the report shows a dash. The Other category with the
        // missing-driver status supplies the missing count of 1 and a one-entry group.
        scan.Devices.Add(new DeviceItem { Name = "PCI Aygıtı", Category = Categories.Other, Status = DeviceStatus.SurucuEksik });
        scan.Updates.Add(new DriverUpdateItem
        {
            DeviceName = "Intel <Wi-Fi> & BT", Category = Categories.Network, CurrentVersion = "22.1.0.3",
            NewVersion = "23.0.0.1", SizeBytes = 3 << 20, Title = "Intel - Net - 23.0.0.1"
        });
        var dir = Directory.CreateTempSubdirectory().FullName;
        try
        {
            ReportWriter.Write(Path.Combine(dir, "r.txt"), scan);
            var text = File.ReadAllText(Path.Combine(dir, "r.txt"));
            Assert.Contains("01.12.2026 09:05", text);
            // Two devices and one update give the counts 2 and 1 in the summary line.
            Assert.Contains("2 aygıt · 1 sürücü güncellemesi · sürücü eksik: 1", text);
            Assert.Contains("Intel <Wi-Fi> & BT (Ağ): 22.1.0.3 → 23.0.0.1", text);
            Assert.Contains("Diğer (1)", text);
            Assert.Contains("PCI Aygıtı · Sürücü eksik · —", text);

            ReportWriter.Write(Path.Combine(dir, "r.html"), scan);
            var html = File.ReadAllText(Path.Combine(dir, "r.html"));
            Assert.StartsWith("<!DOCTYPE html>", html);
            // The HTML output contains only the encoded name, so the raw tag must not appear
            // anywhere.
            Assert.Contains("<li>Intel &lt;Wi-Fi&gt; &amp; BT ", html);
            Assert.DoesNotContain("<Wi-Fi>", html);
        }
        finally { Directory.Delete(dir, true); }
    }
}
