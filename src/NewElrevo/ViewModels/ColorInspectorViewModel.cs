/*
 * Edits two workspace colors, the background and the icons, and keeps a palette of recent colors,
 * all persisted in the workspace settings. Each ColorInspector is built from a stored hex string
 * and then given its theme default. Its change callback writes the new value back into settings.
 * Opening an inspector shows it as a popup. Closing clears the popup and adds the chosen color to
 * the palette. The DarkMode setting triggers a re-apply of the theme defaults. CleanUp must be
 * called to drop the global settings subscription.
 */
using SkiaSharp;
using System.Windows.Input;
using Lunacy.Mvvm;
using Lunacy.Base;
using Lunacy.Gdf.Abstract;
using Lunacy.IO;
using NewElrevo.Settings;
using System.Linq;

namespace NewElrevo.ViewModels;

public class ColorInspectorViewModel : ViewModelBase
{
    private static readonly ISettingsService SettingsService = IoC.Get<ISettingsService>();
    private static readonly IThemeService ThemeService = IoC.Get<IThemeService>();

    public ColorInspector Background { get; }
    public ColorInspector IconsColor { get; }
    public ColorCollection ColorCollection { get; }

    public ICommand SwapColorsCommand => swapColorsCommand ??= Make(OnSwapColors);
    public ICommand CloseCommand => closeCommand ??= Make(OnClose);
    public ICommand OpenCommand => openCommand ??= Make<ColorInspector>(OnOpen);
    public ICommand ResetCommand => resetCommand ??= Make<ColorInspector>(OnReset);

    private ColorInspector _currentColorInspector;
    private ICommand? swapColorsCommand;
    private ICommand? closeCommand;
    private ICommand? openCommand;
    private ICommand? resetCommand;

    public ColorInspectorViewModel()
    {
        SKColor backgroundColor;
        // A missing or unparsable stored color becomes Empty, which the UpdateColor call below
        // then replaces with the theme color, because DefaultColor also starts as Empty.
        Background = new ColorInspector("Workspace background", SKColor.TryParse(SettingsService.Get(ElrevoSettings.Workspace).Background, out backgroundColor)
            ? backgroundColor
            : SKColor.Empty, OnWorkspaceBackgroundValueChanged);

        SKColor iconsColor;
        IconsColor = new ColorInspector("Icons color", SKColor.TryParse(SettingsService.Get(ElrevoSettings.Workspace).IconColor, out iconsColor)
            ? iconsColor
            : SKColor.Empty, OnIconsColorValueChanged);

        Background.UpdateColor(ThemeService.WhiteColor);
        IconsColor.UpdateColor(ThemeService.BlackColor);
        // Background is the inspector whose color goes into the palette if the popup is closed
        // before any inspector has been opened.
        _currentColorInspector = Background;

        ColorCollection = new ColorCollection(SettingsService.Get(ElrevoSettings.Workspace).Palette);

        // The global subscription keeps this instance reachable until CleanUp unsubscribes it.
        SettingsService.SettingChanged.SubscribeGlobal(AppSettingsOnSettingChanged);
    }

    public override void CleanUp()
    {
        SettingsService.SettingChanged.UnsubscribeGlobal(AppSettingsOnSettingChanged);
    }

    private void AppSettingsOnSettingChanged(string arg)
    {
        // Only the dark mode setting is handled here; every other setting change is ignored.
        if (arg == ElrevoSettings.DarkMode.Name)
            OnChangeTheme();
    }

    private static void OnWorkspaceBackgroundValueChanged(SKColor backgroundColor)
    {
        // The with expression copies the workspace record with only Background replaced. The color
        // is stored in SKColor's ToString form.
        SettingsService.Update(ElrevoSettings.Workspace, x => x with { Background = backgroundColor.ToString() });
    }

    private static void OnIconsColorValueChanged(SKColor color)
    {
        SettingsService.Update(ElrevoSettings.Workspace, x => x with { IconColor = color.ToString() });
    }

    /// <summary>
    /// Each assignment goes through the Value setter, so both change callbacks run and both swapped
    /// colors are saved.
    /// </summary>
    private void OnSwapColors()
    {
        (Background.Value, IconsColor.Value) = (IconsColor.Value, Background.Value);
    }

    private void OnClose()
    {
        // A popup message with null content makes MainViewModel clear its popup.
        Messenger.Default.Send(new PopupMessage(null));

        // The palette is saved only when AddColor reports a new color, so closing on a color
        // already in the palette writes nothing.
        if (ColorCollection.AddColor(_currentColorInspector.Value))
        {
            SettingsService.Update(ElrevoSettings.Workspace, x => x with { Palette = ColorCollection.ToHexStrings().ToArray() });
        }
    }

    private void OnOpen(ColorInspector colorInspector)
    {
        _currentColorInspector = colorInspector;
        Messenger.Default.Send(new PopupMessage(_currentColorInspector));
    }

    private void OnReset(ColorInspector colorInspector)
    {
        // Going through the Value setter means the reset color is also saved to settings.
        colorInspector.Value = colorInspector.DefaultColor;
    }

    private void OnChangeTheme()
    {
        Background.UpdateColor(ThemeService.WhiteColor);
        IconsColor.UpdateColor(ThemeService.BlackColor);
    }
}
