/*
 * Holds the colors the canvas draws with, copied from the current Avalonia theme resources into
 * SkiaSharp colors. UpdateColors reads each named resource for the active theme variant, derives
 * some translucent shades from their base colors, and raises ThemeChanged on every call after the
 * first. The service also hands out a fixed palette for collaborators and one reused border style
 * for bounding boxes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Lunacy.Base;
using Lunacy.Canvas;
using Lunacy.Gdf.Abstract;
using Lunacy.Style;
using NewElrevo.Settings;
using SkiaSharp;

namespace NewElrevo.Services
{
    public class ThemeService : IThemeService
    {
        #region MaterialColors

        /// <summary>
        /// Ten fixed colors. GetCollaborationColor indexes them directly, so only 0 to 9 is valid
        /// and any other value throws.
        /// </summary>
        private static readonly SKColor[] CollaborationColors = new SKColor[]
        {
            new(0, 122, 255),
            new(52, 199, 89),
            new(255, 59, 48),
            new(236, 64, 122),
            new(54, 186, 245),
            new(94, 92, 230),
            new(255, 149, 0),
            new(96, 125, 139),
            new(46, 195, 194),
            new(175, 82, 222)
        };

        #endregion

        private readonly IAppSettings _appSettings;

        public LunacyEvent ThemeChanged { get; } = new();

        public ThemeService(IAppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        #region Application Theme Colors

        public SKColor WhiteColor { get; set; }

        public SKColor BlackColor { get; set; }
        public SKColor PinkColor { get; set; }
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
        public SKColor ArtboardSizeHoverColor { get; set; }
        public SKColor WorkspaceColor { get; set; }
        public SKColor ChequerColor { get; set; }
        public SKColor AlmostTransparentGreyColor { get; set; }
        public SKColor TextColor { get; set; }
        public SKColor ComponentPreviewBackgroundColor { get; private set; }
        public SKColor SelectionHighlightForegroundColor { get; private set; }

        #endregion

        private bool _initial;

        /// <summary>
        /// One shared instance. GetBoundingBorderStyle overwrites its first border on every call
        /// and returns it, so a caller must use the result before the next call changes it.
        /// </summary>
        private readonly GdfStyle _prevBoundingBorderStyle = new(new GdfBorder(SKColors.Black, 1f));

        public GdfStyle GetBoundingBorderStyle(float strokeThickness, bool isComponent)
        {
            _prevBoundingBorderStyle.Borders[0].Thickness = strokeThickness;
            // Components get the pink border, everything else the accent blue.
            _prevBoundingBorderStyle.Borders[0].Color = isComponent ? PinkColor : AccentBlueColor;
            return _prevBoundingBorderStyle;
        }

        public SKColor GetCollaborationColor(int color) => CollaborationColors[color];

        public void UpdateColors()
        {
            // Without a running application no resources can be read, so the colors keep their
            // values and _initial stays unset.
            if (Application.Current == null) return;

            AccentBlueColor = GetColor("AccentBlueColor");
            // Shades derived here follow their base color. Others, such as PinkColor10 and
            // GreenColor60, come from their own resources.
            AccentBlueColor60 = AccentBlueColor.WithAlpha(0.6f);
            AccentBlueColor10 = AccentBlueColor.WithAlpha(0.1f);
            BlueColor = GetColor("BlueColor");
            DarkBlueColor = GetColor("DarkBlueColor");
            WhiteColor = GetColor("WhiteColor");
            PinkColor = GetColor("PinkColor");
            PinkColor10 = GetColor("PinkColor10");
            PinkColor20 = PinkColor.WithAlpha(0.2f);
            BlackColor = GetColor("BlackColor");
            DarkGreyColor = GetColor("DarkGreyColor");
            MediumGreyColor = GetColor("MediumGreyColor");
            ArtboardSizeHoverColor = GetColor("AccentBlueColor40");
            RedColor = GetColor("RedColor");
            RedColor60 = RedColor.WithAlpha(0.6f);
            GreenColor = GetColor("GreenColor");
            DarkGreenColor = GetColor("DarkGreenColor");
            GreenColor60 = GetColor("GreenColor60");
            RedHoverColor = GetColor("RedHoverColor");
            RedPressedColor = GetColor("RedPressedColor");
            // The chequer color reuses the MediumGreyColor resource, and the workspace uses
            // LightGreyColor.
            ChequerColor = GetColor("MediumGreyColor");
            WorkspaceColor = GetColor("LightGreyColor");
            AlmostTransparentGreyColor = GetColor("AlmostTransparentGreyColor");
            TextColor = GetColor("TextColor");
            ComponentPreviewBackgroundColor = GetColor("ComponentPreviewBackgroundColor");
            // Selection highlight text is black in dark mode and white otherwise.
            SelectionHighlightForegroundColor = GetColor(_appSettings.DarkMode ? "BlackColor" : "WhiteColor");

            // The first call only initializes; later calls, such as after a theme switch, notify
            // all tabs.
            if (_initial) ThemeChanged.InvokeForAllTabs();
            _initial = true;
        }

        private static SKColor GetColor(string resourceName)
        {
            // A missing resource, or one that is not a Color, yields transparent, so drawing with
            // it shows nothing instead of throwing.
            return Application.Current?.FindResource(Application.Current.ActualThemeVariant, resourceName) is Color color ? color.ToSKColor() : SKColors.Transparent;
        }
    }
}
