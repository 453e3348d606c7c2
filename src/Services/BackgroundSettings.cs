namespace GalteVio.Services
{
    /// <summary>
    /// Members are implicitly 0 to 2, so an unset mode reads as Kapali.
    /// </summary>
    public enum BackgroundMode
    {
        Kapali,          // Arkaplan işlemi tamamen kapalı
        SadeceBildir,    // Yeni sürücü olunca uyarı göster, kurma
        OtomatikKur      // Sessizce indir + kur
    }

    /// <summary>
    /// Gunluk is 0, so an unset interval reads as daily.
    /// </summary>
    public enum BackgroundInterval
    {
        Gunluk,          // Günde bir kez
        Acilista,        // Sadece açılışta
        GunlukVeAcilista // Günde bir kez ve açılışta
    }
}
