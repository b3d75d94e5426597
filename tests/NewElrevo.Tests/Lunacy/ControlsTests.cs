/*
 * Headless Avalonia tests of Lunacy's DraggablePopup, CheckableContextMenu and value converters.
 * The popup test reuses BehaviorsView, Model and Command, which it imports from BehaviorsTests. It
 * opens and closes the popup through Model.Popup and steers it with mouse input, then reads its
 * PART_Popup border's position in window coordinates. The menu and converter tests build their own
 * controls or call the converters directly.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Lunacy.Controls;
using Lunacy.Resources;
using SkiaSharp;
using static NewElrevo.Tests.Lunacy.BehaviorsTests;

namespace NewElrevo.Tests.Lunacy;

/// <summary>The framework's controls and converters.</summary>
public class ControlsTests
{
    [AvaloniaFact]
    public void DraggablePopup_opens_at_the_pressed_point_stays_inside_and_follows_a_drag()
    {
        var model = new Model();
        var view = new BehaviorsView { DataContext = model };
        var window = new Window { Width = 400, Height = 600, Content = view };
        window.Show();
        var popup = view.Get<DraggablePopup>("Popup");
        // Part finds the template border named PART_Popup among the popup's visual descendants.
        // TopLeft runs queued jobs first, so layout reflects the latest open or drag before the
        // border's origin is translated to window coordinates.
        Border Part() => popup.GetVisualDescendants().OfType<Border>().First(x => x.Name == "PART_Popup");
        Point TopLeft() { Dispatcher.UIThread.RunJobs(); return Part().TranslatePoint(default, window)!.Value; }

        window.MouseDown(new Point(50, 30), MouseButton.Left);
        window.MouseUp(new Point(50, 30), MouseButton.Left);
        model.Popup = new object();
        Assert.True(Part().IsVisible);
        Assert.Equal(new Point(50, 50), TopLeft());

        // The thumb is the popup's top strip: dragging it by (30, 40) moves the popup as much.
        window.MouseDown(new Point(60, 55), MouseButton.Left);
        window.MouseMove(new Point(75, 75));
        window.MouseMove(new Point(90, 95));
        window.MouseUp(new Point(90, 95), MouseButton.Left);
        // The drag runs from (60, 55) to (90, 95), which is (30, 40), so the popup moves from (50,
        // 50) to (80, 90).
        Assert.Equal(new Point(80, 90), TopLeft());

        model.Popup = null;
        Assert.False(Part().IsVisible);
        window.MouseDown(new Point(390, 590), MouseButton.Right);
        model.Popup = new object();
        // The press at (390, 590) is near the 400 x 600 window's corner; the popup opens at (300,
        // 520) instead of at the press, which keeps it inside. The press uses the right button,
        // yet it still changes where the next popup opens.
        Assert.Equal(new Point(300, 520), TopLeft());
    }

    [AvaloniaFact]
    public void CheckableContextMenu_shows_auto_hide_items_only_while_their_command_can_run()
    {
        var canRun = false;
        var autoHide = new MenuItem { Header = "Delete", Command = new Command(() => canRun), Classes = { CheckableContextMenu.AutoHideClass } };
        var always = new MenuItem { Header = "Add", Command = new Command(() => false) };
        var menu = new CheckableContextMenu { Items = { autoHide, always } };
        var target = new Border { Width = 50, Height = 50, Background = Brushes.White, ContextMenu = menu };
        new Window { Content = target }.Show();

        // Visibility of the auto-hide item is decided when the menu opens, because Command never
        // raises CanExecuteChanged. The "Add" item stays visible although its command cannot run,
        // since it lacks AutoHideClass.
        menu.Open(target);
        Assert.False(autoHide.IsVisible);
        Assert.True(always.IsVisible);
        menu.Close();
        // The change takes effect only on the next Open, which is why the menu is closed and
        // reopened.
        canRun = true;
        menu.Open(target);
        Assert.True(autoHide.IsVisible);
        menu.Close();
    }

    [AvaloniaFact]
    public void Converters_compare_values_types_and_colours()
    {
        var culture = System.Globalization.CultureInfo.InvariantCulture;
        object Convert(Avalonia.Data.Converters.IValueConverter converter, object? value, object? parameter) =>
            converter.Convert(value, typeof(object), parameter, culture)!;

        // A Model compared with typeof(object) gives false, so IsEqual matches the exact type, not
        // assignability; a null value gives false.
        Assert.Equal(true, Convert(Converters.IsEqual, new Model(), typeof(Model)));
        Assert.Equal(false, Convert(Converters.IsEqual, new Model(), typeof(object)));
        Assert.Equal(false, Convert(Converters.IsEqual, null, typeof(Model)));
        Assert.Equal(true, Convert(Converters.IsEnumEqual, PlacementMode.Pointer, PlacementMode.Pointer));
        Assert.Equal(false, Convert(Converters.IsEnumNotEqual, PlacementMode.Pointer, PlacementMode.Pointer));
        Assert.Equal(true, Convert(Converters.IsEnumNotEqual, PlacementMode.Top, PlacementMode.Pointer));

        var brush = Assert.IsType<SolidColorBrush>(Convert(Converters.SKColorToBrush, new SKColor(1, 2, 3, 4), null));
        // SKColor takes red, green, blue, alpha, while Avalonia's FromArgb takes alpha first, so
        // both describe the same colour.
        Assert.Equal(Color.FromArgb(4, 1, 2, 3), brush.Color);
    }
}
