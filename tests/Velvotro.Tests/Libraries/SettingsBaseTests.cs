/*
 * Checks that SettingsBase keeps SyncSettings as JSON under AppFolders.Root and reads saved values
 * back. When the file is unreadable it falls back to defaults and rewrites the file.
 */
using Velvotro.Core;
using Velvotro.Sync;

namespace Velvotro.Tests.Libraries;

public class SettingsBaseTests
{
    /// <summary>
    /// Polls up to 100 times at 50 ms, about five seconds, until the file contains the text. After
    /// the limit it returns whatever the file holds without failing, so the caller's asserts
    /// decide.
    /// </summary>
    private static async Task<string> WaitForFile(string path, string text)
    {
        for (var i = 0; i < 100 && !(File.Exists(path) && File.ReadAllText(path).Contains(text)); i++)
            await Task.Delay(50);
        return File.ReadAllText(path);
    }

    [Fact]
    public async Task SettingsAreSavedToTheirFileAndLoadedBack()
    {
        var path = SettingsBase.GetFilePath<SyncSettings>();
        Assert.StartsWith(AppFolders.Root, path);

        var settings = SettingsBase.Load<SyncSettings>();
        Assert.Equal(DateTime.MinValue, settings.LastLaunch);
        settings.IsLoginToSyncPopupShown = true;
        settings.Save();
        await WaitForFile(path, "\"IsLoginToSyncPopupShown\":true");

        Assert.True(SettingsBase.Load<SyncSettings>().IsLoginToSyncPopupShown);

        // Broken JSON makes Load return the defaults, and the file is then rewritten with them,
        // which the final wait looks for.
        File.WriteAllText(path, "{ not json");
        Assert.False(SettingsBase.Load<SyncSettings>().IsLoginToSyncPopupShown);
        await WaitForFile(path, "\"IsLoginToSyncPopupShown\":false");
    }
}
