/*
 * Checks the driver backup helpers against the real file system. Stamp folders made one after
 * another must differ, and backup and restore must return a failure tuple with a message instead
 * of throwing when there is nothing to export or no .inf to install. Existing backups under the
 * default root must be listed newest first. Each test removes the folders it made in its finally
 * block.
 */
using GalteVio.Services;
using Xunit;

namespace GalteVio.Tests;

public class RestoreJobTests
{
    [Fact]
    public void Backup_and_restore_report_failures_and_stamp_folders_never_repeat()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        try
        {
            // Two calls made back to back must still return distinct paths, and both folders must
            // already exist.
            var first = DriverBackup.NewStampFolder(root);
            var second = DriverBackup.NewStampFolder(root);
            Assert.NotEqual(first, second);
            Assert.True(Directory.Exists(first) && Directory.Exists(second));

            // No pnputil here: nothing is exported, so the backup is not ok.
            var (ok, message, folder) = DriverBackup.Backup(first);
            Assert.False(ok);
            Assert.StartsWith("Sürücü yedeği alınamadı", message);
            Assert.Equal(first, folder);

            // The second folder is empty, so restore has no driver file to use and its reason must
            // mention .inf.
            var (restored, why) = DriverBackup.Restore(second);
            Assert.False(restored);
            Assert.Contains(".inf", why);
        }
        finally { Directory.Delete(root, true); }
    }

    [Fact]
    public void Existing_backups_are_listed_newest_first()
    {
        // Recorded so that finally deletes the default root only if this test created it, which
        // leaves an existing backup root in place.
        var rootExisted = Directory.Exists(DriverBackup.DefaultRoot);
        var older = DriverBackup.NewStampFolder(DriverBackup.DefaultRoot);
        var newer = DriverBackup.NewStampFolder(DriverBackup.DefaultRoot);
        try
        {
            var list = DriverBackup.ExistingBackups();
            // GetFullPath normalizes both paths so the lookup matches the listed form; the newer
            // folder must sort ahead of the older one.
            Assert.True(list.IndexOf(Path.GetFullPath(newer)) < list.IndexOf(Path.GetFullPath(older)));
            // Index 0 also needs the fresh folder to sort ahead of any backups already on the
            // machine.
            Assert.Equal(0, list.IndexOf(Path.GetFullPath(newer)));
        }
        finally
        {
            Directory.Delete(older);
            Directory.Delete(newer);
            if (!rootExisted) Directory.Delete(DriverBackup.DefaultRoot);
        }
    }
}
