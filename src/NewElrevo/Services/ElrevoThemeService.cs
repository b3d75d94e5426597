/*
 * Holds the app's theme colors as SkiaSharp values. UpdateColors reads the dark-mode setting and
 * then reloads every color from the application's resources for the current theme variant. A few
 * translucent variants are derived from a base color instead of being read. ThemeChanged is
 * withheld on the first successful load and raised on each later one, and the collaboration colors
 * are a fixed table independent of the theme.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Lunacy.Base;
using Lunacy.Canvas;
using Lunacy.Gdf;
using Lunacy.Gdf.Abstract;
using Lunacy.IO;
using Lunacy.Maths;
using NewElrevo.Settings;
using SkiaSharp;
using Avalonia.Skia;

namespace NewElrevo.Services;

public class ElrevoThemeService : IThemeService
{
    public bool IsDarkMode { get; set; }

    public SKColor WhiteColor { get; set; }
    public SKColor BlackColor { get; set; }

    public SKColor PinkColor { get; set; }
    public SKColor DarkPinkColor { get; set; }
    public SKColor DeepDarkPinkColor { get; set; }
    public SKColor PinkColor10 { get; set; }
    public SKColor PinkColor20 { get; set; }

    public SKColor AccentBlueColor { get; set; }
    public SKColor AccentBlueColor10 { get; set; }
    public SKColor AccentBlueColor60 { get; set; }

    public SKColor DarkGreyColor { get; set; }
    public SKColor MediumGreyColor { get; set; }

    public SKColor BlueColor { get; set; }
    public SKColor DarkBlueColor { get; set; }

    public SKColor RedColor { get; set; }
    public SKColor RedColor60 { get; set; }

    public SKColor GreenColor { get; set; }
    public SKColor DarkGreenColor { get; set; }
    public SKColor GreenColor60 { get; set; }

    public SKColor RedHoverColor { get; set; }
    public SKColor RedPressedColor { get; set; }
    public SKColor WorkspaceColor { get; set; }
    public SKColor AlmostTransparentGreyColor { get; set; }

    public SKColor TextColor { get; set; }

    public SKColor SelectionHighlightForegroundColor { get; private set; }
    public LunacyEvent ThemeChanged { get; } = new LunacyEvent();
    /// <summary>
    /// False until the first full color load, then true for the life of the service.
    /// </summary>
    private bool _initial;

    private static readonly SKColor[] CollaborationColors =
    {
        new(0xFF007AFF), new(0xFF34C759), new(0xFFFF3B30), new(0xFFEC407A), 
        new(0xFF36BAF5), new(0xFF5E5CE6), new(0xFFFF9500), new(0xFF607D8B), 
        new(0xFF2EC3C2), new(0xFFAF52DE)
    };

    /// <summary>
    /// The index must be 0 to 9. Other values throw IndexOutOfRangeException, since there is no
    /// wrapping.
    /// </summary>
    public SKColor GetCollaborationColor(int color)
    {
        return CollaborationColors[color];
    }

    public void UpdateColors()
    {
        // Returning early keeps every color at its previous value (the default on the first call).
        // It also leaves _initial unset and raises no event.
        if (Application.Current == null)
            return; // Headless mode

        // A missing setting (null) counts as light mode.
        IsDarkMode = IoC.Get<ISettingsService>().Get<bool?>(ElrevoSettings.DarkMode).GetValueOrDefault();

        AccentBlueColor = GetColor("AccentBlueColor");
        // Derived from the base color just loaded, so it must stay after that assignment.
        AccentBlueColor60 = AccentBlueColor.WithA(.6f);
        AccentBlueColor10 = AccentBlueColor.WithA(.1f);

        BlueColor = GetColor("BlueColor");
        DarkBlueColor = GetColor("DarkBlueColor");
        WhiteColor = GetColor("WhiteColor");

        PinkColor = GetColor("PinkColor");
        DarkPinkColor = GetColor("DarkPinkColor");
        DeepDarkPinkColor = GetColor("DeepDarkPinkColor");
        PinkColor10 = GetColor("PinkColor10");
        // Derived like the accent variants, while PinkColor10 is read from its own resource.
        PinkColor20 = PinkColor.WithA(.2f);
        BlackColor = GetColor("BlackColor");

        DarkGreyColor = GetColor("DarkGreyColor");
        MediumGreyColor = GetColor("MediumGreyColor");

        RedColor = GetColor("RedColor");
        RedColor60 = RedColor.WithA(.6f);

        GreenColor = GetColor("GreenColor");
        DarkGreenColor = GetColor("DarkGreenColor");
        GreenColor60 = GetColor("GreenColor60");

        RedHoverColor = GetColor("RedHoverColor");
        RedPressedColor = GetColor("RedPressedColor");

        // Read from the "LightGreyColor" resource, not from one named after the property.
        WorkspaceColor = GetColor("LightGreyColor");
        AlmostTransparentGreyColor = GetColor("AlmostTransparentGreyColor");

        TextColor = GetColor("TextColor");

        // ThemeChanged fires on every call after the first one that gets past the headless check.
        if (_initial)
            ThemeChanged.InvokeForAllTabs();

        _initial = true;
    }

    /// <summary>
    /// Searches resources for the application's actual theme variant. A missing resource or a value
    /// that is not a Color returns transparent, so a bad name draws nothing instead of throwing.
    /// </summary>
    private static SKColor GetColor(string resourceName)
    {
        var color = Application.Current?.FindResource(Application.Current.ActualThemeVariant, resourceName);
        if (color is Color c)
            return c.ToSKColor();

        return SKColors.Transparent;
    }
}
