using GalteVio.Services;
using Xunit;

// Several tests share the settings file, PATH and AppUpdate.FeedUrl.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalteVio.Tests;

public class DeviceRulesTests
{
    [Theory]
    [InlineData(@"PCI\VEN_8086&DEV_A0F0&SUBSYS_00748086&REV_20", @"pci\ven_8086&dev_a0f0&subsys_00748086&rev_20", true)]
    [InlineData(@"PCI\VEN_8086&DEV_A0F0&SUBSYS_00748086&REV_20", @"PCI\VEN_8086&DEV_A0F0", true)]
    [InlineData(@"USB\VID_8087&PID_0026", @"USB\VID_8087&PID_0026\5&2B8F1C&0&10", true)]
    [InlineData(@"PCI\VEN_8086&DEV_A0F0", @"PCI\VEN_8086&DEV_A0F", false)]
    [InlineData(@"PCI\VEN_8086&DEV_A0F0", @"PCI\VEN_10EC&DEV_8168", false)]
    [InlineData("", "", false)]
    [InlineData(@"PCI\VEN_8086", " ", false)]
    public void IdsMatch_takes_the_same_id_or_a_longer_id_with_more_segments(string a, string b, bool expected)
    {
        Assert.Equal(expected, DeviceScan.IdsMatch(a, b));
        Assert.Equal(expected, DeviceScan.IdsMatch(b, a));
    }

    [Fact]
    public void ParseDmtf_reads_the_time_with_its_offset_and_refuses_malformed_text()
    {
        Assert.Equal(new DateTimeOffset(2024, 1, 15, 10, 30, 5, TimeSpan.FromMinutes(180)).LocalDateTime.AddTicks(1230),
            DeviceScan.ParseDmtf("20240115103005.000123+180"));
        // Driver dates leave the fraction unknown.
        Assert.Equal(new DateTimeOffset(2023, 6, 1, 0, 0, 0, TimeSpan.Zero).LocalDateTime,
            DeviceScan.ParseDmtf("20230601000000.******+000"));
        Assert.Null(DeviceScan.ParseDmtf(null));
        Assert.Null(DeviceScan.ParseDmtf("2023"));
        Assert.Null(DeviceScan.ParseDmtf("20231340000000.000000+000"));
        Assert.Null(DeviceScan.ParseDmtf("bozuk tarih metni, 14+"));
    }

    [Theory]
    [InlineData(0, DeviceStatus.Calisiyor)]
    [InlineData(28, DeviceStatus.SurucuEksik)]
    [InlineData(22, DeviceStatus.DevreDisi)]
    [InlineData(43, DeviceStatus.Hatali)]
    public void Status_follows_the_problem_code(int code, DeviceStatus expected) =>
        Assert.Equal(expected, DeviceScan.StatusFromCode(code));

    [Fact]
    public void Categories_come_from_the_class_then_the_words_and_are_all_shown()
    {
        Assert.Equal(Categories.Display, Categories.FromClass("display", "Intel Wireless"));
        Assert.Equal(Categories.Bluetooth, Categories.FromClass(null, "Intel(R) Wireless Bluetooth(R)"));
        Assert.Equal(Categories.Sound, Categories.FromClass(null, "NVIDIA High Definition Audio"));
        Assert.Equal(Categories.Input, Categories.FromClass("", "HID uyumlu fare"));
        Assert.Equal(Categories.Other, Categories.FromClass("Bilinmeyen", "Software update"));

        var inputs = new[] { "Net", "MEDIA", "DiskDrive", "Keyboard", "Camera", "Printer", "Monitor", "Battery", "USB", "System", "Xyz" };
        foreach (var cls in inputs)
            Assert.Contains(Categories.FromClass(cls, ""), Categories.Order);
        foreach (var text in new[] { "Realtek PCIe GbE", "Samsung NVMe SSD", "Intel Serial IO", "USB Root Hub", "Webcam", "Battery" })
            Assert.Contains(Categories.FromClass(null, text), Categories.Order);
    }
}
