using System.Windows;
using GalteVio.Services;

namespace GalteVio;

/// <summary>
/// Starts the window, or with --background runs the scheduled check with no window.
/// --capture PAGE opens the window on that page without task registration or the update check.
/// </summary>
public partial class App : Application
{
    public static bool CaptureMode { get; private set; }

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        var args = e.Args;
        if (args.Contains("--background", StringComparer.OrdinalIgnoreCase))
        {
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            var message = BackgroundTask.RunScheduledCheck();
            if (!string.IsNullOrWhiteSpace(message))
                MessageBox.Show(message, "Sürücü Merkezi", MessageBoxButton.OK, MessageBoxImage.Information);
            Shutdown();
            return;
        }

        var capture = Array.FindIndex(args, a => a.Equals("--capture", StringComparison.OrdinalIgnoreCase));
        CaptureMode = capture >= 0;
        var window = new MainWindow();
        MainWindow = window;
        window.Show();
        if (CaptureMode && capture + 1 < args.Length) window.OpenCapturePage(args[capture + 1]);
    }
}
