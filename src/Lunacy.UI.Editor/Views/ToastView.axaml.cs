using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Lunacy.Notifications;

namespace Lunacy.Views;

/// <summary>
/// The view of <see cref="Lunacy.ViewModels.ToastViewModel"/>; the program registers it for
/// LazyView's Toast type.
/// </summary>
public partial class ToastView : UserControl
{
    private static readonly Geometry Check = Geometry.Parse("M1,8 L3,6 L6,9 L13,2 L15,4 L6,13 Z");
    private static readonly Geometry Exclamation = Geometry.Parse("M7,1 H9 V10 H7 Z M7,12 H9 V14 H7 Z");
    private static readonly Geometry Arrow = Geometry.Parse("M7,1 H9 V9 L12,6 L13.5,7.5 L8,13 L2.5,7.5 L4,6 L7,9 Z M2,14 H14 V15.5 H2 Z");
    private static readonly Geometry QuestionMark = Geometry.Parse("M5,5 A3,3 0 1 1 9,7.8 V10 H7 V6.5 A1.5,1.5 0 1 0 7,5 Z M7,12 H9 V14 H7 Z");

    /// <summary>The glyph drawn for each kind of toast.</summary>
    public static readonly IValueConverter IconGeometry = new FuncValueConverter<ToastIconType, Geometry>(type => type switch
    {
        ToastIconType.Error or ToastIconType.InternetOff or ToastIconType.Warning or ToastIconType.WarningTriangle => Exclamation,
        ToastIconType.Question => QuestionMark,
        ToastIconType.Update or ToastIconType.UpdateAvailable => Arrow,
        _ => Check
    });

    /// <summary>Its colour: red for failures, orange for warnings, blue for updates, green otherwise.</summary>
    public static readonly IValueConverter IconBrush = new FuncValueConverter<ToastIconType, IBrush>(type => type switch
    {
        ToastIconType.Error or ToastIconType.InternetOff => Brushes.IndianRed,
        ToastIconType.Warning or ToastIconType.WarningTriangle or ToastIconType.Question => Brushes.Orange,
        ToastIconType.Update or ToastIconType.UpdateAvailable => Brushes.DodgerBlue,
        _ => Brushes.MediumSeaGreen
    });

    public ToastView()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
