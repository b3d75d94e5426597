/*
 * Declares every persisted application setting as a typed, named entry with a default value and
 * source-generated JSON type information, plus the record types that group related values. Each
 * entry is an ElrevoSetting, which hands its name, default and JsonTypeInfo to the Setting base
 * with the second base argument fixed to false. The static readonly fields are the keys that
 * callers pass to the settings service's Get and Set methods.
 */
using Avalonia.Controls;
using Lunacy.Canvas;
using Lunacy.Gdf;
using Lunacy.IO;
using Lunacy.Maths;
using Lunacy.Storage;
using System.Text.Json.Serialization.Metadata;

namespace NewElrevo.Settings;

public static class ElrevoSettings
{
    public static readonly ElrevoSetting<Guid> DeviceId = new("DeviceId", Guid.Empty, ElrevoSettingsJsonContext.Default.Guid);
    public static readonly ElrevoSetting<string> AccountEmail = new("AccountEmail", null, ElrevoSettingsJsonContext.Default.String);
    /// <summary>
    /// The default of bool? is null, so a value never set stays distinguishable from an explicit
    /// true or false, and readers must handle all three states.
    /// </summary>
    public static readonly ElrevoSetting<bool?> DarkMode = new("DarkMode", default, ElrevoSettingsJsonContext.Default.NullableBoolean);
    public static readonly ElrevoSetting<bool?> SimplifiedSVG = new("SimplifiedSVG", default, ElrevoSettingsJsonContext.Default.NullableBoolean);

    public static readonly ElrevoSetting<MainWindowSettings> MainWindow = new("MainWindow", MainWindowSettings.Default, ElrevoSettingsJsonContext.Default.MainWindowSettings);
    public static readonly ElrevoSetting<WorkspaceSettings> Workspace = new("Workspace", WorkspaceSettings.Default, ElrevoSettingsJsonContext.Default.WorkspaceSettings);
    public static readonly ElrevoSetting<PanelsSettings> Panels = new("Panels", PanelsSettings.Default, ElrevoSettingsJsonContext.Default.PanelsSettings);
    public static readonly ElrevoSetting<EditorSettings> Editor = new("Editor", EditorSettings.Default, ElrevoSettingsJsonContext.Default.EditorSettings);
    public static readonly ElrevoSetting<PagesSettings> Pages = new("Pages", PagesSettings.Default, ElrevoSettingsJsonContext.Default.PagesSettings);
    public static readonly ElrevoSetting<ExportSettings> Export = new("Export", ExportSettings.Default, ElrevoSettingsJsonContext.Default.ExportSettings);
    public static readonly ElrevoSetting<AppUpdateSettings> AppUpdate = new("AppUpdate", AppUpdateSettings.Default, ElrevoSettingsJsonContext.Default.AppUpdateSettings);
    /// <summary>
    /// Defaults to an empty array rather than null, so callers can enumerate it without a null
    /// check.
    /// </summary>
    public static readonly ElrevoSetting<Guid[]> NewsViewed = new("NewsViewed", [], ElrevoSettingsJsonContext.Default.GuidArray);
}

/// <summary>
/// Adds nothing to Setting&lt;T&gt; except fixing the base constructor's second argument to false
/// for every application setting.
/// </summary>
public sealed class ElrevoSetting<T> : Setting<T>
{
    public ElrevoSetting(string name, T defaultValue, JsonTypeInfo<T> jsonTypeInfo)
        : base(name, false, defaultValue, jsonTypeInfo)
    {
    }
}

public record WorkspaceSettings(string Background, string IconColor, string[] Palette)
{
    /// <summary>
    /// The default palette holds 27 hex colors: 11, then 12, then 4, grouped as the inline comments
    /// label them.
    /// </summary>
    private static readonly string[] DefaultPalette = [
        "#FF3B30","#FF9500","#FFCC00","#28CD41","#00C7BE","#59ADC4","#55BEF0","#007AFF","#AF52DE","#FF2D55","#A2845E", //Symbol
        "#D70015","#C93400","#A05A00","#007D1B","#0C817B","#008299","#0071A4","#0040DD","#3634A3","#AD44AB","#D30F45","#7F6545", //Symbol dark mode
        "#000000","#606060","#BFBFBF","#FFFFFF" //Black and White
    ];

    /// <summary>
    /// Background and IconColor default to empty strings rather than null.
    /// </summary>
    public static WorkspaceSettings Default { get; } = new(string.Empty, string.Empty, DefaultPalette);
}

public record PanelsSettings(double WidthLayersPanel)
{
    public static PanelsSettings Default { get; } = new(245d);
}

public record EditorSettings(int[] RecentIconSizes)
{
    /// <summary>
    /// Starts with no recent sizes, as an empty array rather than null.
    /// </summary>
    public static EditorSettings Default { get; } = new EditorSettings([]);
}

#pragma warning disable CA1416 // Validate platform compatibility
/// <summary>
/// The default position and size are NaN, and NaN compares unequal even to itself, so readers must
/// test with double.IsNaN rather than ==.
/// </summary>
public record MainWindowSettings(double Left, double Top, double Width, double Height, WindowStates State, string MonitorName)
{
    public static MainWindowSettings Default { get; } = new(double.NaN, double.NaN, double.NaN, double.NaN, default, string.Empty);
}
#pragma warning restore CA1416 // Validate platform compatibility

public record PagesSettings(string Page, string IconPlatform)
{
    /// <summary>
    /// Page defaults to an empty string, but IconPlatform defaults to null, so the two need
    /// different emptiness checks.
    /// </summary>
    public static PagesSettings Default { get; } = new(string.Empty, null);
}

public record AppUpdateSettings(string LastInstalledAppVersion, string LastShowedWhatsNewVersion, bool BetaUpdates)
{
    /// <summary>
    /// Both version strings start as null, and beta updates are off.
    /// </summary>
    public static AppUpdateSettings Default { get; } = new(null, null, false);
}
