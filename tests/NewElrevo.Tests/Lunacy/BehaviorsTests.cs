/*
 * Drives BehaviorsView in a headless Avalonia window through the Model view-model, then checks
 * what the model's commands recorded or how the view's controls changed. Show builds each test's
 * starting state: Text is "name", the view is bound to a fresh model, and the window is shown.
 * Tests then simulate mouse and key input, scroll offsets and property changes. After each step
 * they assert the commands' Runs lists or the controls' visibility, size or focus. Model raises
 * PropertyChanged on every set, so each assignment in a test reaches the view's bindings.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace NewElrevo.Tests.Lunacy;

/// <summary>The framework's behaviours and markup, as NewElrevo's views use them (BehaviorsView.axaml).</summary>
public class BehaviorsTests
{
    /// <summary>
    /// CanExecute asks the given function and is true when none is given. CanExecuteChanged never
    /// raises, since add and remove are empty, so controls learn the state only when they query it.
    /// Execute records each parameter in Runs, letting tests check which input ran the command and
    /// with what argument.
    /// </summary>
    public sealed class Command(Func<bool>? canExecute = null) : ICommand
    {
        public List<object?> Runs { get; } = new();
        public event EventHandler? CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object? parameter) => canExecute?.Invoke() ?? true;
        public void Execute(object? parameter) => Runs.Add(parameter);
    }

    public sealed class Model : INotifyPropertyChanged
    {
        private bool _a, _b, _c, _renaming;
        private string? _text, _preview;
        private object? _popup;

        public bool A { get => _a; set => Set(ref _a, value); }
        public bool B { get => _b; set => Set(ref _b, value); }
        public bool C { get => _c; set => Set(ref _c, value); }
        public bool Renaming { get => _renaming; set => Set(ref _renaming, value); }
        public string? Text { get => _text; set => Set(ref _text, value); }
        public string? Preview { get => _preview; set => Set(ref _preview, value); }
        public object? Popup { get => _popup; set => Set(ref _popup, value); }
        public Command Open { get; } = new();
        public Command LoadMore { get; } = new();

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged even when the new value equals the old one. CallerMemberName
        /// supplies the calling property's name, so setting A notifies bindings on "A".
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string name = "")
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// RunJobs processes the dispatcher's queued work, so bindings and layout are in place before a
    /// test reads bounds or visibility.
    /// </summary>
    private static (Window, BehaviorsView, Model) Show()
    {
        var model = new Model { Text = "name" };
        var view = new BehaviorsView { DataContext = model };
        var window = new Window { Width = 400, Height = 600, Content = view };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        return (window, view, model);
    }

    /// <summary>
    /// Gives the middle of the control in window coordinates, where simulated mouse input is aimed.
    /// The ! assumes TranslatePoint finds a common visual tree, which holds once Show has put the
    /// view in the window.
    /// </summary>
    private static Point Center(Window window, Control control) =>
        control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;

    [AvaloniaFact]
    public void Command_behaviours_run_their_command_with_its_parameter_on_their_input_only()
    {
        var (window, view, model) = Show();

        var pressable = Center(window, view.Get<Border>("Pressable"));
        window.MouseDown(pressable, MouseButton.Right);
        window.MouseUp(pressable, MouseButton.Right);
        Assert.Empty(model.Open.Runs);
        window.MouseDown(pressable, MouseButton.Left);
        window.MouseUp(pressable, MouseButton.Left);
        Assert.Equal(new object?[] { "left" }, model.Open.Runs);

        // Behaviours given by a style bind to the view's model, not to the item's DataContext; a
        // double tap on an item inside another styled item runs the command once.
        model.Open.Runs.Clear();
        var inner = Center(window, view.Get<Border>("Inner"));
        window.MouseDown(inner, MouseButton.Left);
        window.MouseUp(inner, MouseButton.Left);
        window.MouseDown(inner, MouseButton.Left);
        window.MouseUp(inner, MouseButton.Left);
        Assert.Equal(new object?[] { null }, model.Open.Runs);
    }

    [AvaloniaFact]
    public void And_Or_and_IsNotNullOrEmpty_follow_their_bindings()
    {
        var (_, view, model) = Show();
        var combined = view.Get<TextBlock>("Combined");

        // The three steps show that A alone leaves Combined hidden, that adding C shows it, and
        // that clearing A hides it again.
        model.A = true;
        Assert.False(combined.IsVisible);
        model.C = true;
        Assert.True(combined.IsVisible);
        model.A = false;
        Assert.False(combined.IsVisible);

        var photo = view.Get<Border>("Photo");
        Assert.True(photo.IsVisible);
        // Photo starts visible because Show sets Text to "name"; an empty string hides it just as
        // a missing value would.
        model.Text = "";
        Assert.False(photo.IsVisible);
    }

    [AvaloniaFact]
    public void DataTrigger_sets_the_matching_value_or_the_default()
    {
        var (_, view, model) = Show();
        var photo = view.Get<Border>("Photo");

        // Setting Preview back to null restores 60, so the trigger's default is reapplied rather
        // than the last matched value kept.
        Assert.Equal(60, photo.MinHeight);
        model.Preview = "loaded";
        Assert.Equal(0, photo.MinHeight);
        model.Preview = null;
        Assert.Equal(60, photo.MinHeight);
    }

    [AvaloniaFact]
    public void Rename_box_takes_focus_and_escape_hides_and_clears_it_without_reaching_window_keys()
    {
        var (window, view, model) = Show();
        var windowKeys = 0;
        window.KeyDown += (_, _) => windowKeys++;

        model.Renaming = true;
        // Lets the bound change and any queued focus work finish before IsFocused is read.
        Dispatcher.UIThread.RunJobs();
        var rename = view.Get<TextBox>("Rename");
        Assert.True(rename.IsFocused);

        // Delete and Escape both go to the focused rename box; windowKeys staying 0 shows neither
        // key bubbles up to the window's KeyDown. Escape also turns Text from "name" into "".
        window.KeyPress(Key.Delete, RawInputModifiers.None, PhysicalKey.Delete, null);
        window.KeyPress(Key.Escape, RawInputModifiers.None, PhysicalKey.Escape, null);
        Assert.False(model.Renaming);
        Assert.Equal("", model.Text);
        Assert.Equal(0, windowKeys);
    }

    [AvaloniaFact]
    public void Scroll_end_runs_the_command_only_at_the_end()
    {
        var (_, view, model) = Show();
        var scroller = view.Get<ScrollViewer>("Scroller");

        // With the view's content, an offset of 100 stops short of the end and 200 reaches it.
        // RunJobs lets each scroll change be handled before the check.
        scroller.Offset = new Vector(0, 100);
        Dispatcher.UIThread.RunJobs();
        Assert.Empty(model.LoadMore.Runs);
        scroller.Offset = new Vector(0, 200);
        Dispatcher.UIThread.RunJobs();
        Assert.Single(model.LoadMore.Runs);
    }
}
