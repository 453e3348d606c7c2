using System.IO;

namespace GalteVio.Services;

internal static class FolderPick
{
    /// <summary>The folder the user chose, or null when the dialog was cancelled.</summary>
    public static string? Pick(string title, string? initialFolder = null)
    {
        var dialog = new Microsoft.Win32.OpenFolderDialog { Title = title };
        if (!string.IsNullOrEmpty(initialFolder) && Directory.Exists(initialFolder))
            dialog.InitialDirectory = initialFolder;
        return dialog.ShowDialog() == true ? dialog.FolderName : null;
    }
}
