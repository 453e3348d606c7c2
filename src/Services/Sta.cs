/*
 * Runs a delegate on a new background STA thread for WMI/COM work and blocks until it ends. The
 * result is returned, or the captured exception is thrown again on the calling thread.
 */
namespace GalteVio.Services;

/// <summary>Arka plan iş parçacığında (STA) çalıştırıp sonucu döndürür — WMI/COM için.</summary>
internal static class Sta
{
    public static T Run<T>(Func<T> fn)
    {
        T? result = default;
        Exception? err = null;
        var t = new Thread(() =>
        {
            try { result = fn(); } catch (Exception ex) { err = ex; }
        });
        t.SetApartmentState(ApartmentState.STA);
        t.IsBackground = true;
        t.Start();
        t.Join();
        if (err != null) throw err;
        return result!;
    }

    /// <summary>
    /// The Action form wraps the work in a function that returns a dummy 0.
    /// </summary>
    public static void Run(Action fn) => Run<int>(() => { fn(); return 0; });
}
