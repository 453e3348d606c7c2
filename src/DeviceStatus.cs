namespace GalteVio
{
    /// <summary>
    /// Values follow declaration order from zero, so reordering members changes any stored numbers.
    /// </summary>
    public enum DeviceStatus
    {
        Calisiyor,      // Sürücü güncel, cihaz çalışıyor
        SurucuEksik,    // Driver yok
        Hatali,         // Code 43 / error
        DevreDisi       // Disabled in Device Manager
    }

    public static class DeviceStatusText
    {
        public static string Label(DeviceStatus status) => status switch
        {
            DeviceStatus.Calisiyor => "Çalışıyor",
            DeviceStatus.SurucuEksik => "Sürücü eksik",
            DeviceStatus.Hatali => "Hatalı",
            DeviceStatus.DevreDisi => "Devre dışı",
            _ => status.ToString()
        };
    }
}
