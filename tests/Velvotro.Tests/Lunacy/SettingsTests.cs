/*
 * Tests SettingsService over LocalSettingsStorage. Typed Setting values change in memory and are
 * written to the JSON file only on Flush, then read back by a fresh service. An unreadable file
 * yields the defaults, and each change is announced by name through SettingChanged.
 */
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Lunacy.IO;

namespace Velvotro.Tests.Lunacy;

public class SettingsTests
{
    public record PanelsSettings(double Width, string[] Recent);

    /// <summary>
    /// A setting named Panels whose default is width 245 with no recent items. The JsonTypeInfo
    /// taken from the default options lets the service serialize the record.
    /// </summary>
    private static readonly Setting<PanelsSettings> Panels = new("Panels", false, new PanelsSettings(245, []),
        (JsonTypeInfo<PanelsSettings>)JsonSerializerOptions.Default.GetTypeInfo(typeof(PanelsSettings)));

    /// <summary>
    /// Each call makes a fresh temporary folder, so tests never share a settings file.
    /// </summary>
    private static string NewFilePath() => Path.Combine(Directory.CreateTempSubdirectory().FullName, "settings.json");

    [Fact]
    public void SettingIsReadBackFromTheFileByANewStorageAfterFlush()
    {
        var path = NewFilePath();
        var storage = new LocalSettingsStorage(path);
        var settings = new SettingsService(storage);
        // DeviceId is read before any flush. The reread service must return the same non-empty
        // Guid, so the id is created once and stored with the file.
        var deviceId = settings.Get(BaseSetting.DeviceId);

        settings.Update(Panels, x => x with { Width = 300, Recent = ["64", "128"] });
        // Update changes only memory, and the file appears only after Flush.
        Assert.False(File.Exists(path));
        storage.Flush();

        var reread = new SettingsService(new LocalSettingsStorage(path));
        Assert.Equal(300, reread.Get(Panels).Width);
        Assert.Equal(["64", "128"], reread.Get(Panels).Recent);
        Assert.NotEqual(Guid.Empty, deviceId);
        Assert.Equal(deviceId, reread.Get(BaseSetting.DeviceId));
    }

    [Fact]
    public void UnreadableFileGivesTheDefaults()
    {
        var path = NewFilePath();
        File.WriteAllText(path, "{ not json");

        var settings = new SettingsService(new LocalSettingsStorage(path));

        // The unreadable file gives the default width 245 rather than an exception.
        Assert.Equal(245, settings.Get(Panels).Width);
    }

    [Fact]
    public void SettingChangedCarriesTheNameUntilUnsubscribed()
    {
        var settings = new SettingsService(new LocalSettingsStorage(NewFilePath()));
        var names = new List<string>();
        Action<string> handler = names.Add;
        settings.SettingChanged.SubscribeGlobal(handler);

        settings.Set(Panels, new PanelsSettings(100, []));
        // After unsubscribing, the second Set records nothing, so only one name is collected.
        settings.SettingChanged.UnsubscribeGlobal(handler);
        settings.Set(Panels, new PanelsSettings(200, []));

        Assert.Equal(["Panels"], names);
    }
}
