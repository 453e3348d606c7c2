namespace GalteVio.Services;

/// <summary>Device categories in display order, from the device class or, failing that, from the name.</summary>
internal static class Categories
{
    public const string Display = "Ekran kartı";
    public const string Network = "Ağ";
    public const string Sound = "Ses";
    public const string Bluetooth = "Bluetooth";
    public const string Storage = "Depolama";
    public const string Input = "Giriş aygıtları";
    public const string Camera = "Kamera";
    public const string Printer = "Yazıcı ve tarayıcı";
    public const string Monitor = "Monitör";
    public const string Power = "Pil ve güç";
    public const string Usb = "USB";
    public const string Chipset = "Yonga seti ve sistem";
    public const string Other = "Diğer";

    public static readonly string[] Order =
    {
        Display, Network, Sound, Bluetooth, Storage, Input, Camera, Printer, Monitor, Power, Usb, Chipset, Other
    };

    private static readonly Dictionary<string, string> ByClass = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Display"] = Display,
        ["Net"] = Network, ["NetClient"] = Network, ["NetService"] = Network, ["NetTrans"] = Network,
        ["MEDIA"] = Sound, ["AudioEndpoint"] = Sound, ["AudioProcessingObject"] = Sound,
        ["Bluetooth"] = Bluetooth, ["BTHLEDevice"] = Bluetooth,
        ["DiskDrive"] = Storage, ["HDC"] = Storage, ["SCSIAdapter"] = Storage, ["CDROM"] = Storage,
        ["Volume"] = Storage, ["VolumeSnapshot"] = Storage, ["FloppyDisk"] = Storage,
        ["Keyboard"] = Input, ["Mouse"] = Input, ["HIDClass"] = Input,
        ["Camera"] = Camera, ["Image"] = Camera,
        ["Printer"] = Printer, ["PrintQueue"] = Printer,
        ["Monitor"] = Monitor,
        ["Battery"] = Power,
        ["USB"] = Usb, ["USBDevice"] = Usb,
        ["System"] = Chipset, ["Processor"] = Chipset, ["Firmware"] = Chipset, ["SecurityDevices"] = Chipset,
        ["Computer"] = Chipset, ["SoftwareDevice"] = Chipset, ["Ports"] = Chipset,
    };

    // Checked in this order, since names share words: "Wireless Bluetooth", "NVIDIA High Definition
    // Audio", "USB Audio". Short Turkish words are matched whole, with the spaces around them.
    private static readonly (string category, string[] words)[] ByWords =
    {
        (Bluetooth, new[] { "bluetooth" }),
        (Sound, new[] { "audio", "sound", "speaker", "microphone", " ses " }),
        (Display, new[] { "display", "graphics", "geforce", "radeon", "nvidia", "ekran kartı" }),
        (Network, new[] { "wi-fi", "wifi", "wireless", "wlan", "ethernet", "network", "kablosuz", "ağ bağdaştırıcısı" }),
        (Camera, new[] { "camera", "webcam", "kamera" }),
        (Storage, new[] { "storage", "nvme", "sata", "ahci", "raid", "disk", "ssd" }),
        (Input, new[] { "keyboard", "mouse", "touchpad", "touch pad", "klavye", " fare " }),
        (Printer, new[] { "printer", "scanner", "yazıcı", "tarayıcı" }),
        (Monitor, new[] { "monitor", "monitör" }),
        (Power, new[] { "battery", " pil " }),
        (Chipset, new[] { "chipset", "serial io", "management engine", "smbus", "firmware", "bios", "pci express" }),
        (Usb, new[] { "usb" }),
    };

    public static string FromClass(string? pnpClass, string text)
    {
        if (!string.IsNullOrWhiteSpace(pnpClass) && ByClass.TryGetValue(pnpClass, out var byClass))
            return byClass;
        var lower = " " + (text ?? "").ToLowerInvariant() + " ";
        foreach (var (category, words) in ByWords)
            if (words.Any(w => lower.Contains(w)))
                return category;
        return Other;
    }
}
