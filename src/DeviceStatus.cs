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
}
