/*
 * Main window of a WPF driver-update tool. It scans devices and asks an update catalog for driver
 * updates, both on worker threads. It then builds the results page from code-made cards and
 * installs updates after a one-time restore point and driver backup. It also manages restore
 * points, driver backups, background-task settings and its own update. `_scan` holds the last
 * successful scan and is read by `BindResults`, `UpdateSummaryCards`, the report and the install
 * handlers. `_sessionPrepared` and `_sessionBackupFolder` make preparation run once per window,
 * and `_appRelease` passes a found release from the update check to the offer dialog. Every
 * install path ends with a fresh scan, so the pages always reflect the machine after the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using GalteVio.Services;

namespace GalteVio;

/// <summary>Ana pencere.</summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// Loaded once here and loaded again by LoadSettingsUi during construction, so the instance
    /// that later handlers edit and save is the one LoadSettingsUi assigned.
    /// </summary>
    private AppSettings _settings = SettingsStore.Load();
    /// <summary>
    /// Null until the first scan finishes both phases; a failed scan leaves the previous result in
    /// place, so every reader must handle null.
    /// </summary>
    private ScanResult? _scan;
    /// <summary>
    /// Root folder for the driver backup of this window session; it is set after the first backup
    /// attempt, even a failed one, and is reused as the root on later attempts.
    /// </summary>
    private string? _sessionBackupFolder;
    /// <summary>
    /// Set once the user has gone through restore-point and backup preparation; after that,
    /// installs only ask for confirmation.
    /// </summary>
    private bool _sessionPrepared;
    /// <summary>
    /// Set when a check finds a newer release; a later check that finds none only hides the button
    /// and leaves this value as it was.
    /// </summary>
    private ProductRelease? _appRelease;
    /// <summary>
    /// Built lazily on the first scan and reused by each later one.
    /// </summary>
    private Storyboard? _scanSpin;

    public MainWindow()
    {
        InitializeComponent();

        try
        {
            // A failure to load the header image is ignored, so the window still opens without it.
            HeaderMark.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/app-512.png", UriKind.Absolute));
        }
        catch { }
        Icon = BitmapFrame.Create(new Uri("pack://application:,,,/Assets/app.ico", UriKind.Absolute));

        // Runs before any scan exists, so the summary cards start with their placeholder values.
        LoadSettingsUi();
        RefreshRestoreLists();
        UpdateSummaryCards();
        // Loaded is raised after the window is shown, so the machine facts fill in after the
        // window appears rather than delaying its construction.
        Loaded += async (_, _) =>
        {
            await LoadMachineFactsAsync();
            // In capture mode the handler stops here, so it neither registers the background task
            // nor checks for an app update.
            if (App.CaptureMode) return;
            // Registration errors are swallowed at startup; the settings page is where its status
            // text is shown.
            try { BackgroundTask.Register(_settings); } catch { }
            await CheckAppUpdateSilentAsync();
        };
    }

    // ---------------- Gezinme ----------------
    private void Nav_Click(object sender, RoutedEventArgs e)
    {
        // The page name comes from the clicked element's Tag; a sender without a string Tag falls
        // back to the home page.
        var name = (sender as FrameworkElement)?.Tag as string ?? "home";
        ShowPage(name);
    }

    /// <summary>
    /// Each of the four known names shows exactly one page and marks its nav button active; any
    /// other name hides all pages and leaves no button active.
    /// </summary>
    private void ShowPage(string name)
    {
        PageHome.Visibility = name == "home" ? Visibility.Visible : Visibility.Collapsed;
        PageResults.Visibility = name == "results" ? Visibility.Visible : Visibility.Collapsed;
        PageRestore.Visibility = name == "restore" ? Visibility.Visible : Visibility.Collapsed;
        PageSettings.Visibility = name == "settings" ? Visibility.Visible : Visibility.Collapsed;

        // FindResource throws if either style key is missing from the resources.
        var navStyle = (Style)FindResource("NavBtn");
        var navActive = (Style)FindResource("NavBtnActive");
        NavHome.Style = name == "home" ? navActive : navStyle;
        NavResults.Style = name == "results" ? navActive : navStyle;
        NavRestore.Style = name == "restore" ? navActive : navStyle;
        NavSettings.Style = name == "settings" ? navActive : navStyle;

        // Restore points and backups change outside this window, so the lists are reloaded on
        // every visit to that page.
        if (name == "restore") RefreshRestoreLists();
    }

    // ---------------- Tarama ----------------
    private async void BtnTara_Click(object sender, RoutedEventArgs e) => await ScanAsync();

    /// <summary>
    /// Two phases run on the thread pool: device enumeration, then the catalog query, with the
    /// status text updated between them on the UI thread. The scan button stays disabled until the
    /// finally block, which prevents overlapping scans.
    /// </summary>
    private async Task ScanAsync()
    {
        BtnTara.IsEnabled = false;
        SetScanning(true);
        HomeStatus.Text = "Aygıtlar taranıyor…";
        ShowPage("home");
        try
        {
            // Scan work runs off the UI thread so the spinner keeps animating.
            var result = await Task.Run(() =>
            {
                var r = new ScanResult { At = DateTime.Now };
                r.Devices.AddRange(DeviceScan.Scan());
                return r;
            });
            HomeStatus.Text = "Resmi güncelleme kataloğu soruluyor…";
            string? catalogError = null;
            // `catalogError` is a captured local that is assigned inside the lambda; it holds the
            // value once the awaited task completes.
            var updates = await Task.Run(() => WindowsUpdateDrivers.SearchAvailable(result.Devices, out catalogError));
            result.CatalogError = catalogError;
            result.Updates.AddRange(updates);
            // The result is published only after both phases succeed; an exception jumps to the
            // catch and keeps the old `_scan` and the current page.
            _scan = result;
            BindResults();
            ShowPage("results");
        }
        catch (Exception ex)
        {
            HomeStatus.Text = "Tarama tamamlanamadı: " + ex.Message;
        }
        finally
        {
            SetScanning(false);
            BtnTara.IsEnabled = true;
        }
    }

    /// <summary>
    /// Rebuilds the results page from `_scan`; an empty ScanResult stands in when no scan exists
    /// yet.
    /// </summary>
    private void BindResults()
    {
        var r = _scan ?? new ScanResult();
        int upd = r.Updates.Count;
        int missing = r.Devices.Count(d => d.Status == DeviceStatus.SurucuEksik);
        int bad = r.Devices.Count(d => d.Status == DeviceStatus.Hatali);
        int disabled = r.Devices.Count(d => d.Status == DeviceStatus.DevreDisi);

        // Summary parts are joined with " · ". For example, 40 devices, 2 updates and 1 missing
        // driver give three parts: the device count, the update count and the missing count; zero
        // counts for missing, faulty or disabled devices add nothing.
        var summary = new List<string> { r.Devices.Count + " aygıt" };
        if (upd > 0) summary.Add(upd == 1 ? "1 sürücü güncellemesi" : upd + " sürücü güncellemesi");
        else summary.Add("bekleyen sürücü güncellemesi yok");
        if (missing > 0) summary.Add("sürücü eksik: " + missing);
        if (bad > 0) summary.Add("hatalı: " + bad);
        if (disabled > 0) summary.Add("devre dışı: " + disabled);
        ResultsSummary.Text = string.Join(" · ", summary);
        // A catalog error replaces the default note, so the user sees why the update list may be
        // empty.
        ResultsNote.Text = string.IsNullOrEmpty(r.CatalogError)
            ? "Sayılar bu taramanın gerçek sonucudur. Sürücüler yalnızca resmi güncelleme kataloğundan kurulur."
            : r.CatalogError;

        BtnUpdateAll.IsEnabled = upd > 0;
        // The missing-driver button is also enabled when only updates exist, because its action
        // installs the pending updates.
        BtnInstallMissing.IsEnabled = missing > 0 || upd > 0;

        UpdatesPanel.Children.Clear();
        if (upd == 0)
        {
            UpdatesPanel.Children.Add(Mute("Resmi güncelleme kataloğunda bu bilgisayar için bekleyen sürücü güncellemesi yok."));
        }
        else
        {
            foreach (var u in r.Updates)
                UpdatesPanel.Children.Add(UpdateCard(u));
        }

        DevicesPanel.Children.Clear();
        // Groups follow Categories.Order, so a device whose category is not in that list is not
        // shown here.
        foreach (var cat in Categories.Order)
        {
            var group = r.Devices.Where(d => d.Category == cat).ToList();
            if (group.Count == 0) continue;
            DevicesPanel.Children.Add(new System.Windows.Controls.TextBlock { Text = cat + "  (" + group.Count + ")", FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 10, 0, 6), Foreground = (SolidColorBrush)FindResource("RedDark") });
            foreach (var d in group) DevicesPanel.Children.Add(DeviceRow(d));
        }
        // Keeps the dashboard cards in step with the newly bound scan.
        UpdateSummaryCards();
    }

    /// <summary>
    /// Builds a two-column card: the device text takes the star column and the button takes the
    /// auto column. The button installs only this one update through the same confirm-and-prepare
    /// path as a bulk install.
    /// </summary>
    private UIElement UpdateCard(DriverUpdateItem u)
    {
        var card = Card();
        var grid = new System.Windows.Controls.Grid();
        grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = GridLength.Auto });

        var left = new System.Windows.Controls.StackPanel();
        left.Children.Add(new System.Windows.Controls.TextBlock { Text = u.DeviceName, FontWeight = FontWeights.SemiBold, FontSize = 15, TextWrapping = TextWrapping.Wrap });
        left.Children.Add(new System.Windows.Controls.TextBlock { Text = u.Category, Foreground = (SolidColorBrush)FindResource("Mute"), FontSize = 12 });
        var row = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 6, 0, 0) };
        row.Children.Add(Kv("Kurulu", u.CurrentText));
        row.Children.Add(new System.Windows.Controls.TextBlock { Text = "  →  ", VerticalAlignment = System.Windows.VerticalAlignment.Center, Foreground = (SolidColorBrush)FindResource("Gold"), FontWeight = FontWeights.Bold });
        // The size is appended in parentheses only when `SizeText` is non-empty.
        row.Children.Add(Kv("Yeni", u.NewText + (string.IsNullOrEmpty(u.SizeText) ? "" : "  (" + u.SizeText + ")")));
        left.Children.Add(row);
        // The update title is shown only when it adds something beyond the device name.
        if (!string.IsNullOrEmpty(u.Title) && u.Title != u.DeviceName)
            left.Children.Add(new System.Windows.Controls.TextBlock { Text = u.Title, Foreground = (SolidColorBrush)FindResource("Mute"), FontSize = 12, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) });
        System.Windows.Controls.Grid.SetColumn(left, 0);

        var btn = new System.Windows.Controls.Button { Content = "Güncelle", Style = (Style)FindResource("PrimaryBtn"), Tag = u, VerticalAlignment = System.Windows.VerticalAlignment.Center, Margin = new Thickness(12, 0, 0, 0) };
        // The handler captures `u` directly; the Tag holds the same item.
        btn.Click += async (_, _) => await InstallAsync(new[] { u });
        System.Windows.Controls.Grid.SetColumn(btn, 1);

        grid.Children.Add(left);
        grid.Children.Add(btn);
        card.Child = grid;
        return card;
    }

    /// <summary>
    /// Builds a row with three columns: the name wraps in the star column, and the status label and
    /// version/date take auto columns.
    /// </summary>
    private UIElement DeviceRow(DeviceItem device)
    {
        var border = Card();
        border.Padding = new Thickness(12, 8, 12, 8);
        var g = new System.Windows.Controls.Grid();
        g.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        g.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = GridLength.Auto });
        g.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = GridLength.Auto });

        var name = new System.Windows.Controls.TextBlock { Text = device.Name, TextWrapping = TextWrapping.Wrap };
        name.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        var status = new System.Windows.Controls.TextBlock { Text = DeviceStatusText.Label(device.Status), FontWeight = FontWeights.SemiBold, Margin = new Thickness(12, 0, 16, 0) };
        status.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        status.Foreground = StatusBrush(device.Status);
        var versionDate = new System.Windows.Controls.TextBlock { Text = device.VersionDateText, Foreground = (SolidColorBrush)FindResource("Mute") };
        versionDate.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        System.Windows.Controls.Grid.SetColumn(status, 1);
        System.Windows.Controls.Grid.SetColumn(versionDate, 2);
        g.Children.Add(name);
        g.Children.Add(status);
        g.Children.Add(versionDate);
        border.Child = g;
        return border;
    }

    /// <summary>
    /// A new brush is created on every call. The default branch gives any other status the same
    /// grey as DevreDisi.
    /// </summary>
    private static SolidColorBrush StatusBrush(DeviceStatus s) => s switch
    {
        DeviceStatus.Calisiyor => new SolidColorBrush(Color.FromRgb(0x6F, 0xC2, 0x8A)),
        DeviceStatus.SurucuEksik => new SolidColorBrush(Color.FromRgb(0x9B, 0x0C, 0x24)),
        DeviceStatus.Hatali => new SolidColorBrush(Color.FromRgb(0xC8, 0x10, 0x2E)),
        DeviceStatus.DevreDisi => new SolidColorBrush(Color.FromRgb(0x5C, 0x66, 0x70)),
        _ => new SolidColorBrush(Color.FromRgb(0x5C, 0x66, 0x70))
    };

    /// <summary>
    /// Each call returns a fresh Border, because one element instance can have only one visual
    /// parent.
    /// </summary>
    private System.Windows.Controls.Border Card() => new()
    {
        Background = (SolidColorBrush)FindResource("Paper"),
        BorderBrush = (SolidColorBrush)FindResource("Line"),
        BorderThickness = new Thickness(1),
        CornerRadius = new CornerRadius(10),
        Padding = new Thickness(14, 12, 14, 12),
        Margin = new Thickness(0, 0, 0, 8)
    };

    /// <summary>
    /// Returns a small stacked pair with a muted label above a semibold value.
    /// </summary>
    private System.Windows.Controls.StackPanel Kv(string k, string v) => new() { Margin = new Thickness(0, 0, 8, 0), Children =
    {
        new System.Windows.Controls.TextBlock { Text = k, FontSize = 11, Foreground = (SolidColorBrush)FindResource("Mute") },
        new System.Windows.Controls.TextBlock { Text = v, FontWeight = FontWeights.SemiBold }
    }};

    private System.Windows.Controls.TextBlock Mute(string t) => new() { Text = t, Foreground = (SolidColorBrush)FindResource("Mute"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };

    private async void BtnUpdateAll_Click(object sender, RoutedEventArgs e)
    {
        // Does nothing when there is no scan or no pending update.
        if (_scan == null || _scan.Updates.Count == 0) return;
        await InstallAsync(_scan.Updates);
    }

    /// <summary>
    /// Installs every pending update from the last scan, not only updates for devices with missing
    /// drivers. With no updates it explains that the catalog may have no package for those devices.
    /// </summary>
    private async void BtnInstallMissing_Click(object sender, RoutedEventArgs e)
    {
        if (_scan == null) return;
        if (_scan.Updates.Count == 0)
        {
            MessageBox.Show(this, "Resmi güncelleme kataloğunda kurulacak sürücü güncellemesi yok. Eksik aygıtlar için katalogda paket bulunmamış olabilir.", "Eksikleri kur", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        await InstallAsync(_scan.Updates);
        // After InstallAsync, which already rescans on its own, this asks for a device
        // re-enumeration and then runs one more scan, so newly bound drivers show up.
        await Task.Run(() => PnP.ScanDevices());
        await ScanAsync();
    }

    /// <summary>
    /// Copies the items into a list first so the count and the install use the same set. An empty
    /// list or a declined confirmation returns before anything changes and before any rescan.
    /// </summary>
    private async Task InstallAsync(IEnumerable<DriverUpdateItem> items)
    {
        var list = items.ToList();
        if (list.Count == 0) return;
        if (!ConfirmAndPrepare(list.Count)) return;
        HomeStatus.Text = "Kurulum sürüyor…";
        // The whole window is disabled while installing, which blocks every other action until the
        // finally block.
        IsEnabled = false;
        string report;
        bool reboot = false;
        try
        {
            // The install runs on the thread pool; `reboot` is written through the out parameter
            // and stays false if the call throws.
            report = await Task.Run(() => WindowsUpdateDrivers.Install(list, null, out reboot));
        }
        catch (Exception ex)
        {
            report = "Kurulum tamamlanamadı: " + ex.Message;
        }
        finally
        {
            IsEnabled = true;
        }
        // A reboot is only recommended in the message; nothing here restarts the machine.
        if (reboot) report += "\n\nDeğişikliklerin uygulanması için bilgisayarı yeniden başlatmanız önerilir. Program sizi yeniden başlatmaya zorlamaz.";
        MessageBox.Show(this, report, "Kurulum", MessageBoxButton.OK, MessageBoxImage.Information);
        // A new scan follows every install, successful or failed, so the results page shows the
        // state after the install.
        await ScanAsync();
    }

    /// <summary>
    /// Asks for confirmation on every call, but does the restore point and backup only until
    /// `_sessionPrepared` is set. For example, a first install of 3 updates runs both steps, and a
    /// later single update only asks to confirm.
    /// </summary>
    private bool ConfirmAndPrepare(int count)
    {
        var warn = (count == 1
            ? "1 sürücü güncellemesi kurulacak."
            : count + " sürücü güncellemesi kurulacak.") +
            "\n\nKurulumdan önce bir geri yükleme noktası oluşturulacak ve mevcut sürücüler yedeklenecek.\nYeniden başlatma zorlanmaz.\n\nDevam edilsin mi?";
        if (MessageBox.Show(this, warn, "Kurulum öncesi", MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK) return false;
        if (_sessionPrepared) return true;

        var root = _sessionBackupFolder;
        // With no session folder yet, the user picks a parent folder, defaulting to DefaultRoot if
        // nothing is chosen, and NewStampFolder derives a new subfolder under it.
        if (string.IsNullOrEmpty(root))
        {
            // Creating the default root is best effort so the picker can open there; failures are
            // ignored.
            try { System.IO.Directory.CreateDirectory(DriverBackup.DefaultRoot); } catch { }
            var chosen = FolderPick.Pick("Sürücü yedeği için klasör seçin", DriverBackup.DefaultRoot);
            root = DriverBackup.NewStampFolder(string.IsNullOrEmpty(chosen) ? DriverBackup.DefaultRoot : chosen);
        }
        // The restore point is created before the backup; both run even if the first one fails.
        var (rpOk, rpMsg) = RestorePoint.Create();
        var (backupOk, backupMsg, backupPath) = DriverBackup.Backup(root);
        _sessionBackupFolder = backupPath;
        var prepMsg = rpMsg + "\n\n" + backupMsg;
        // If either step failed, the user can still continue; continuing counts as prepared, so
        // neither step is retried in this session.
        if (!rpOk || !backupOk)
        {
            if (MessageBox.Show(this, prepMsg + "\n\nYine de kuruluma devam edilsin mi?", "Hazırlık", MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK)
                return false;
        }
        else
        {
            MessageBox.Show(this, prepMsg, "Hazırlık", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        _sessionPrepared = true;
        // The restore page lists the new point and backup on its next display without needing a
        // page switch.
        RefreshRestoreLists();
        return true;
    }

    private void BtnReport_Click(object sender, RoutedEventArgs e)
    {
        // A report needs a scan result, so it is refused until one exists.
        if (_scan == null) { MessageBox.Show(this, "Önce tarama yapın.", "Rapor", MessageBoxButton.OK, MessageBoxImage.Information); return; }
        // The suggested name ends in .txt whatever filter is chosen; the path the user confirms is
        // passed to ReportWriter as is.
        var dlg = new Microsoft.Win32.SaveFileDialog { Title = "Rapor kaydet", Filter = "Metin (*.txt)|*.txt|HTML (*.html)|*.html", FileName = "dorvivik-surucu-rapor-" + DateTime.Now.ToString("yyyyMMdd-HHmm") + ".txt" };
        if (dlg.ShowDialog() == true)
        {
            ReportWriter.Write(dlg.FileName, _scan);
            MessageBox.Show(this, "Rapor kaydedildi:\n" + dlg.FileName, "Rapor", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }

    private void BtnWifiEnable_Click(object sender, RoutedEventArgs e)
    {
        var result = WifiFix.EnableAdaptersAndRadio();
        // An empty or whitespace-only result is replaced by a generic completion message.
        MessageBox.Show(this, string.IsNullOrWhiteSpace(result) ? "İşlem tamam." : result, "Kablosuz ağ", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    private void BtnWifiReset_Click(object sender, RoutedEventArgs e)
    {
        // The reset runs only after an explicit OK; a reboot is mentioned in the prompt but never
        // triggered.
        if (MessageBox.Show(this,
            "Ağ yığını sıfırlanacak (Winsock ve IP). Bu işlem yalnızca onayınızla yapılır ve genellikle yeniden başlatma ister. Program sizi yeniden başlatmaya zorlamaz.\n\nDevam edilsin mi?",
            "Ağ yığınını sıfırla", MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK) return;
        var result = WifiFix.ResetWinsockAndIp();
        MessageBox.Show(this, result, "Ağ yığını", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    // ---------------- Geri al ----------------
    private void RefreshRestoreLists()
    {
        // Shows at most 12 restore points and 15 backup folders, in the order their sources return
        // them, and then refreshes the backup count card.
        RestorePointsPanel.Children.Clear();
        var rps = RestorePoint.List();
        if (rps.Count == 0)
            RestorePointsPanel.Children.Add(Mute("Geri yükleme noktası listesi alınamadı veya hiç nokta yok. Sistem Geri Yükleme kapalı olabilir."));
        else
            foreach (var rp in rps.Take(12))
            {
                // A missing creation time shows as a dash, and an empty description falls back to
                // the sequence number.
                var line = (rp.Created?.ToString("dd.MM.yyyy HH:mm") ?? "—") + "  ·  " + (string.IsNullOrWhiteSpace(rp.Description) ? "Nokta " + rp.Sequence : rp.Description);
                RestorePointsPanel.Children.Add(new System.Windows.Controls.TextBlock { Text = line, Margin = new Thickness(0, 2, 0, 2) });
            }

        BackupsPanel.Children.Clear();
        var baks = DriverBackup.ExistingBackups();
        if (baks.Count == 0)
            BackupsPanel.Children.Add(Mute("Kayıtlı yedek klasörü yok (Belgelerim\\TürkAta Sürücü Yedekleri)."));
        else
            foreach (var b in baks.Take(15))
            {
                var row = new System.Windows.Controls.DockPanel { Margin = new Thickness(0, 0, 0, 6) };
                var btn = new System.Windows.Controls.Button { Content = "Yedekten kur", Style = (Style)FindResource("GhostBtn"), Tag = b, Margin = new Thickness(8, 0, 0, 0) };
                // The path is read back from the Tag of the button that raised the click.
                btn.Click += (_, ev) => RestoreBackup((string)((System.Windows.Controls.Button)ev.Source).Tag);
                System.Windows.Controls.DockPanel.SetDock(btn, System.Windows.Controls.Dock.Right);
                row.Children.Add(btn);
                row.Children.Add(new System.Windows.Controls.TextBlock { Text = b, VerticalAlignment = System.Windows.VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap });
                BackupsPanel.Children.Add(row);
            }
        UpdateSummaryCards();
    }

    private void BtnOpenRestoreUi_Click(object sender, RoutedEventArgs e)
    {
        // The result text of opening the system restore UI is shown to the user as is.
        var result = RestorePoint.OpenRestoreUi();
        MessageBox.Show(this, result, "Geri al", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    private void BtnRestoreFromFolder_Click(object sender, RoutedEventArgs e)
    {
        // Cancelling the picker, which gives an empty result, does nothing.
        var folder = FolderPick.Pick("Yedek klasörünü seçin");
        if (!string.IsNullOrEmpty(folder)) RestoreBackup(folder);
    }

    /// <summary>
    /// A manual backup always goes into a new stamped folder and does not touch the session folder
    /// or `_sessionPrepared`.
    /// </summary>
    private void BtnBackupNow_Click(object sender, RoutedEventArgs e)
    {
        try { System.IO.Directory.CreateDirectory(DriverBackup.DefaultRoot); } catch { }
        var pick = FolderPick.Pick("Yedek klasörü", DriverBackup.DefaultRoot);
        var root = DriverBackup.NewStampFolder(string.IsNullOrEmpty(pick) ? DriverBackup.DefaultRoot : pick);
        // Only the message is used; success is not checked before the lists are refreshed.
        var (_, msg, _) = DriverBackup.Backup(root);
        MessageBox.Show(this, msg, "Yedek", MessageBoxButton.OK, MessageBoxImage.Information);
        RefreshRestoreLists();
    }

    /// <summary>
    /// Restores only after confirmation; the message icon is a warning when the restore reports
    /// failure.
    /// </summary>
    private void RestoreBackup(string folder)
    {
        if (MessageBox.Show(this, "Bu klasördeki sürücüler kurulacak:\n" + folder + "\n\nDevam edilsin mi?", "Yedekten kur", MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK) return;
        var (ok, msg) = DriverBackup.Restore(folder);
        MessageBox.Show(this, msg, "Yedekten kur", MessageBoxButton.OK, ok ? MessageBoxImage.Information : MessageBoxImage.Warning);
    }

    // ---------------- Ayarlar ----------------
    private void LoadSettingsUi()
    {
        // Reloads settings from the store and checks the radio button matching each stored value;
        // a value that matches none leaves that group unchecked.
        _settings = SettingsStore.Load();
        ModeNotify.IsChecked = _settings.BackgroundMode == BackgroundMode.SadeceBildir;
        ModeAuto.IsChecked = _settings.BackgroundMode == BackgroundMode.OtomatikKur;
        ModeOff.IsChecked = _settings.BackgroundMode == BackgroundMode.Kapali;
        IntBoth.IsChecked = _settings.Interval == BackgroundInterval.GunlukVeAcilista;
        IntDaily.IsChecked = _settings.Interval == BackgroundInterval.Gunluk;
        IntLogon.IsChecked = _settings.Interval == BackgroundInterval.Acilista;
    }

    private void BtnSaveSettings_Click(object sender, RoutedEventArgs e)
    {
        // If no radio button is checked, the mode falls back to SadeceBildir and the interval to
        // GunlukVeAcilista.
        _settings.BackgroundMode = ModeAuto.IsChecked == true ? BackgroundMode.OtomatikKur :
                                    ModeOff.IsChecked == true ? BackgroundMode.Kapali : BackgroundMode.SadeceBildir;
        _settings.Interval = IntDaily.IsChecked == true ? BackgroundInterval.Gunluk :
                             IntLogon.IsChecked == true ? BackgroundInterval.Acilista : BackgroundInterval.GunlukVeAcilista;
        // Settings are saved before task registration, so they persist even if registration
        // throws.
        SettingsStore.Save(_settings);
        try
        {
            // Registration returns the status text that is shown on the page.
            SettingsStatus.Text = BackgroundTask.Register(_settings);
        }
        catch (Exception ex)
        {
            SettingsStatus.Text = "Görev kaydı: " + ex.Message;
        }
    }

    /// <summary>
    /// The manual check reports the outcome even when no newer version exists.
    /// </summary>
    private async void BtnCheckAppUpdate_Click(object sender, RoutedEventArgs e) =>
        await CheckAppUpdateSilentAsync(showIfNone: true);

    private async void BtnAppUpdate_Click(object sender, RoutedEventArgs e)
    {
        await OfferAppUpdateAsync();
    }

    /// <summary>
    /// Records the check time and saves it even when the check returns an error. If the release is
    /// newer, the update button appears, and a manual check goes straight to the offer dialog.
    /// Exceptions are shown only for a manual check and stay silent at startup.
    /// </summary>
    private async Task CheckAppUpdateSilentAsync(bool showIfNone = false)
    {
        try
        {
            var (rel, err) = await AppUpdate.CheckAsync();
            _settings.LastSelfUpdateCheck = DateTime.Now;
            SettingsStore.Save(_settings);
            if (rel != null && AppUpdate.IsNewer(rel))
            {
                _appRelease = rel;
                BtnAppUpdate.Visibility = Visibility.Visible;
                BtnAppUpdate.Content = "Yeni sürüm var: " + rel.Version;
                if (showIfNone) await OfferAppUpdateAsync();
            }
            else
            {
                BtnAppUpdate.Visibility = Visibility.Collapsed;
                if (showIfNone)
                    MessageBox.Show(this,
                        string.IsNullOrEmpty(err) ? "Kullandığınız sürüm güncel (1.0.1)." : err,
                        "Güncelleme", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            if (showIfNone)
                MessageBox.Show(this, "Güncelleme kontrolü yapılamadı: " + ex.Message, "Güncelleme", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    /// <summary>
    /// Reads machine facts on the thread pool; any failure falls back to an empty MachineFacts, so
    /// every card shows a dash.
    /// </summary>
    private async Task LoadMachineFactsAsync()
    {
        MachineFacts facts;
        try
        {
            facts = await Task.Run(MachineInfo.Read);
        }
        catch
        {
            facts = new MachineFacts();
        }
        SetFact(FactName, facts.ComputerName);
        SetFact(FactOs, facts.SystemVersion);
        SetFact(FactCpu, facts.Cpu);
        SetFact(FactRam, facts.Ram);
        SetFact(FactGpu, facts.Gpu);
    }

    /// <summary>Pano kartı — boş değer "—" olur, tam değer tooltip.</summary>
    private static void SetFact(System.Windows.Controls.TextBlock block, string value)
    {
        var text = string.IsNullOrWhiteSpace(value) ? "—" : value.Trim();
        block.Text = text;
        block.ToolTip = text == "—" ? null : text;
    }

    /// <summary>Pano kartlarındaki sayaçlar yalnızca gerçek tarama sonucundan beslenir.</summary>
    private void UpdateSummaryCards()
    {
        // A failure to list backups counts as zero rather than breaking the dashboard.
        var backups = 0;
        try { backups = DriverBackup.ExistingBackups().Count; } catch { }
        CardYedek.Text = backups.ToString();
        CardYedekSub.Text = backups switch
        {
            0 => "kayıtlı yedek yok",
            1 => "kayıtlı yedek",
            _ => "kayıtlı yedek"
        };

        // Before the first scan every scan-based card shows a placeholder.
        if (_scan == null)
        {
            FactDevices.Text = "—";
            FactDevices.ToolTip = null;
            CardGuncel.Text = "—";
            CardGuncelSub.Text = "tarama bekleniyor";
            CardGuncelleme.Text = "—";
            CardGuncellemeSub.Text = "tarama bekleniyor";
            return;
        }
        var totalDevices = _scan.Devices.Count;
        FactDevices.Text = totalDevices.ToString();
        FactDevices.ToolTip = totalDevices == 1 ? "1 aygıt" : totalDevices + " aygıt";

        // A machine with a pending driver update can have zero raw issue flags (the published package matches by
        // PNP name/hardware ID), so count devices by those update identifiers too — otherwise an update would be
        // counted as both "updates pending" and "all drivers installed" at the same time.
        var pendingIds = new HashSet<string>(
            _scan.Updates.Select(u => u.HardwareId).Where(id => !string.IsNullOrWhiteSpace(id)),
            StringComparer.OrdinalIgnoreCase);
        // Device names are matched as well, case-insensitively, for updates whose hardware ID is
        // blank.
        var pendingNames = new HashSet<string>(
            _scan.Updates.Select(u => u.DeviceName).Where(n => !string.IsNullOrWhiteSpace(n)),
            StringComparer.OrdinalIgnoreCase);
        // A device counts as up to date only if its status is Calisiyor and it matches no pending
        // update by hardware ID, PnP ID or name. For example, a working device whose PnpId equals
        // an update's HardwareId is left out of this count.
        var upToDate = _scan.Devices.Count(d => d.Status == DeviceStatus.Calisiyor &&
                                               !pendingIds.Contains(d.HardwareId) &&
                                               !pendingIds.Contains(d.PnpId) &&
                                               !pendingNames.Contains(d.Name));
        var updates = _scan.Updates.Count;
        CardGuncel.Text = upToDate.ToString();
        CardGuncelSub.Text = upToDate == 1 ? "aygıt" : "aygıt";
        CardGuncelleme.Text = updates.ToString();
        CardGuncellemeSub.Text = updates switch
        {
            0 => "bekleyen yok",
            1 => "bekleyen güncelleme",
            _ => "bekleyen güncelleme"
        };
    }

    /// <summary>
    /// Turns the scan spinner and subtitle on or off; ScanAsync calls it with true before scanning
    /// and with false in its finally block.
    /// </summary>
    private void SetScanning(bool on)
    {
        if (on)
        {
            TaraSub.Text = "Taranıyor…";
            ScanSpin.Visibility = Visibility.Visible;
            if (_scanSpin == null)
            {
                // Rotates from 0 to 360 degrees every 1.15 seconds without end, targeting the
                // rotate transform directly instead of a named element path.
                var anim = new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1.15)) { RepeatBehavior = RepeatBehavior.Forever };
                Storyboard.SetTarget(anim, ScanSpinRot);
                Storyboard.SetTargetProperty(anim, new PropertyPath(RotateTransform.AngleProperty));
                _scanSpin = new Storyboard();
                _scanSpin.Children.Add(anim);
            }
            _scanSpin.Begin();
        }
        else
        {
            // Stopping the storyboard removes the animated value, so the spinner returns to its
            // base angle before it is hidden.
            _scanSpin?.Stop();
            ScanSpin.Visibility = Visibility.Collapsed;
            TaraSub.Text = "Aygıtları ve kataloğu tara";
        }
    }

    /// <summary>Sayfa değiştirir (home, results, restore, settings).</summary>
    internal void OpenCapturePage(string name) => ShowPage(name);

    /// <summary>Yeni sürüm onayı, indirme, doğrulama ve kurulum.</summary>
    private async Task OfferAppUpdateAsync()
    {
        // Does nothing if no newer release was recorded; otherwise it shows the version and any
        // release notes and waits for the user's OK.
        if (_appRelease == null) return;
        var body = string.IsNullOrWhiteSpace(_appRelease.Notes) ? "" : "\n\n" + _appRelease.Notes;
        if (MessageBox.Show(this, "Yeni sürüm: " + _appRelease.Version + body + "\n\nDosya indirilip doğrulama kodu (SHA-256) ve imza kontrolünden sonra kurulacak. Devam edilsin mi?", "Yeni sürüm var", MessageBoxButton.OKCancel, MessageBoxImage.Information) != MessageBoxResult.OK) return;
        var (path, err) = await AppUpdate.DownloadAndVerifyAsync(_appRelease);
        // A null path means the download or verification failed; the error text is shown, or a
        // default message if it is null.
        if (path == null)
        {
            MessageBox.Show(this, err ?? "İndirme başarısız.", "Güncelleme", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        try
        {
            AppUpdate.LaunchInstaller(path);
            // The window closes only after the installer has started without an exception;
            // otherwise it stays open and shows the error.
            Close();
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Kurulum başlatılamadı: " + ex.Message, "Güncelleme", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
