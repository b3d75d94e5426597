/*
 * Replaces the platform title bar with a templated header and hosts an in-window dialog. Pressing
 * the header with the left button drags the window, and double-tapping it toggles between
 * maximized and normal. On Windows only, the system buttons are shown and wired to the four
 * command fields. Setting DialogContent forwards the new value to the template's HostDialog
 * through its OpenCommand. A left-button press on the dialog overlay is raised as the bubbling
 * HostDialogOverlayClick event. CustomWindowCommand is the delegate-backed ICommand that both this
 * window and HostDialog use.
 */
using System;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Metadata;

namespace NewElrevo.Controls.CustomWindow;

/// <summary>
/// Declares the named parts that OnApplyTemplate looks up; each lookup is checked, so a template
/// may leave any part out.
/// </summary>
[TemplatePart(HeaderGrid, typeof(Grid))]
[TemplatePart(SystemButtonsStackPanel, typeof(StackPanel))]
[TemplatePart(MinimizeButton, typeof(Button))]
[TemplatePart(MaximizeButton, typeof(Button))]
[TemplatePart(RestoreButton, typeof(Button))]
[TemplatePart(CloseButton, typeof(Button))]
[TemplatePart(Dialog, typeof(HostDialog))]
[TemplatePart(HostDialogOverlay, typeof(Panel))]
public class CustomWindow : Window
{
    #region Properties

    /// <summary>
    /// These names must match the x:Name values in the control template, or the matching lookup
    /// finds nothing.
    /// </summary>
    private const string HeaderGrid = "PART_HeaderGrid";
    private const string SystemButtonsStackPanel = "PART_SystemButtonsStackPanel";
    private const string MinimizeButton = "PART_MinimizeButton";
    private const string MaximizeButton = "PART_MaximizeButton";
    private const string RestoreButton = "PART_RestoreButton";
    private const string CloseButton = "PART_CloseButton";
    private const string Dialog = "PART_HostDialog";
    private const string HostDialogOverlay = "PART_HostDialogOverlay";

    #endregion

    #region Fields

    /// <summary>
    /// These are assigned only in OnApplyTemplate, and _hostDialog may stay null when the template
    /// has no dialog part, which is why DialogContentChanged uses a null-conditional call.
    /// </summary>
    private Grid _headerGrid = null!;
    private HostDialog _hostDialog = null!;
    private Panel _hostDialogOverlay = null!;

    /// <summary>
    /// The button handlers read these fields when clicked rather than capturing them, so assigning
    /// a new command through a property also changes what the matching button does.
    /// </summary>
    private ICommand _hideCommand;
    
    private ICommand _minimizeCommand;
    
    private ICommand _maximizeCommand;
    
    private ICommand _restoreCommand;

    #endregion

    #region StyledProperties

    public static readonly StyledProperty<object> HeaderContentProperty =
        AvaloniaProperty.Register<CustomWindow, object>(nameof(HeaderContent));

    /// <summary>
    /// Makes the XAML loader set HeaderContentTemplate before HeaderContent.
    /// </summary>
    [DependsOn(nameof(HeaderContentTemplate))]
    public object HeaderContent
    {
        get => GetValue(HeaderContentProperty);
        set => SetValue(HeaderContentProperty, value);
    }
    
    // HeaderContentTemplate
    public static readonly StyledProperty<IDataTemplate> HeaderContentTemplateProperty =
        AvaloniaProperty.Register<CustomWindow, IDataTemplate>(nameof(HeaderContentTemplate));

    public IDataTemplate HeaderContentTemplate
    {
        get => GetValue(HeaderContentTemplateProperty);
        set => SetValue(HeaderContentTemplateProperty, value);
    }
    
    // HeaderBackground
    public static readonly StyledProperty<IBrush> HeaderBackgroundProperty =
        AvaloniaProperty.Register<CustomWindow, IBrush>(nameof(HeaderBackground));

    public IBrush HeaderBackground
    {
        get => GetValue(HeaderBackgroundProperty);
        set => SetValue(HeaderBackgroundProperty, value);
    }

    #endregion

    #region DirectProperties

    public static readonly DirectProperty<CustomWindow, ICommand> HideCommandProperty =
        AvaloniaProperty.RegisterDirect<CustomWindow, ICommand>(nameof(HideCommand), o => o.HideCommand);

    public ICommand HideCommand
    {
        get => _hideCommand;
        set => SetAndRaise(HideCommandProperty, ref _hideCommand, value);
    }
    
    public static readonly DirectProperty<CustomWindow, ICommand> MinimizeCommandProperty =
        AvaloniaProperty.RegisterDirect<CustomWindow, ICommand>(nameof(MinimizeCommand), o => o.MinimizeCommand);

    public ICommand MinimizeCommand
    {
        get => _minimizeCommand;
        set => SetAndRaise(MinimizeCommandProperty, ref _minimizeCommand, value);
    }

    public static readonly DirectProperty<CustomWindow, ICommand> MaximizeCommandProperty =
        AvaloniaProperty.RegisterDirect<CustomWindow, ICommand>(nameof(MaximizeCommand), o => o.MaximizeCommand);

    public ICommand MaximizeCommand
    {
        get => _maximizeCommand;
        set => SetAndRaise(MaximizeCommandProperty, ref _maximizeCommand, value);
    }

    public static readonly DirectProperty<CustomWindow, ICommand> RestoreCommandProperty =
        AvaloniaProperty.RegisterDirect<CustomWindow, ICommand>(nameof(RestoreCommand), o => o.RestoreCommand);

    public ICommand RestoreCommand
    {
        get => _restoreCommand;
        set => SetAndRaise(RestoreCommandProperty, ref _restoreCommand, value);
    }

    #endregion
    
    public static readonly StyledProperty<object> DialogContentProperty = AvaloniaProperty.Register<CustomWindow, object>(nameof(DialogContent));
    
    public object DialogContent
    {
        get => GetValue(DialogContentProperty);
        set => SetValue(DialogContentProperty, value);
    }

    public static readonly StyledProperty<bool> IsDialogOpenProperty = AvaloniaProperty.Register<CustomWindow, bool>(nameof(IsDialogOpen));

    public bool IsDialogOpen
    {
        get => GetValue(IsDialogOpenProperty);
        set => SetValue(IsDialogOpenProperty, value);
    }
    
    /// <summary>
    /// Subclasses of this window still resolve the CustomWindow style and template instead of
    /// needing their own.
    /// </summary>
    protected override Type StyleKeyOverride => typeof(CustomWindow);

    #region Events

    /// <summary>
    /// The event is raised on the window itself and bubbles up from there.
    /// </summary>
    public static readonly RoutedEvent<RoutedEventArgs> HostDialogOverlayClickEvent =
        RoutedEvent.Register<CustomWindow, RoutedEventArgs>(nameof(HostDialogOverlayClick), RoutingStrategies.Bubble);

    public event EventHandler<RoutedEventArgs> HostDialogOverlayClick
    {
        add => AddHandler(HostDialogOverlayClickEvent, value);
        remove => RemoveHandler(HostDialogOverlayClickEvent, value);
    }

    #endregion

    #region Constructors

    static CustomWindow()
    {
        // This registers one class-wide handler on the shared Changed observable, and it serves
        // every window instance.
        DialogContentProperty.Changed.AddClassHandler<CustomWindow>((o, e) => o.DialogContentChanged(e));
    }

    public CustomWindow()
    {
        // The default commands have no CanExecute predicate, so CanExecute always returns true for
        // them.
        _hideCommand = new CustomWindowCommand(_ => Hide());
        _minimizeCommand = new CustomWindowCommand(_ => WindowState = WindowState.Minimized);
        _maximizeCommand = new CustomWindowCommand(_ => WindowState = WindowState.Maximized);
        _restoreCommand = new CustomWindowCommand(_ => WindowState = WindowState.Normal);
    }

    #endregion

    #region Private methods

    private void DialogContentChanged(AvaloniaPropertyChangedEventArgs e)
    {
        // For example, setting DialogContent to a view makes HostDialog show it and set IsOpen.
        // Setting it to null makes HostDialog close and clear its content. A change made before
        // the template is applied is dropped, and the value is not sent again later.
        _hostDialog?.OpenCommand.Execute(DialogContent);
    }

    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        // The header handlers check sender against e.Source, so only presses on the bare grid
        // count, not presses on content inside it.
        if (e.NameScope.Find<Grid>(HeaderGrid) is {} header)
        {
            _headerGrid = header;
            header.PointerPressed += HeaderGridOnPointerPressed;
            header.DoubleTapped += OnDoubleTapped;
        }

        if (e.NameScope.Find<StackPanel>(SystemButtonsStackPanel) is {} systemButtons)
        {
            // On other systems the panel is hidden, and the block below leaves the buttons
            // unwired.
            systemButtons.IsVisible = OperatingSystem.IsWindows();
        }

        if (OperatingSystem.IsWindows())
        {
            if (e.NameScope.Find<Button>(MinimizeButton) is {} minimize)
            {
                minimize.Click += (_, _) =>
                {
                    // Execute is called directly, so the command's CanExecute is not consulted.
                    _minimizeCommand.Execute(null);
                };
            }
            
            if (e.NameScope.Find<Button>(MaximizeButton) is {} maximize)
            {
                maximize.Click += (_, _) =>
                {
                    _maximizeCommand.Execute(null);
                };
            }
            
            if (e.NameScope.Find<Button>(RestoreButton) is {} restore)
            {
                restore.Click += (_, _) =>
                {
                    _restoreCommand.Execute(null);
                };
            }
            
            if (e.NameScope.Find<Button>(CloseButton) is {} close)
            {
                close.Click += (_, _) =>
                {
                    // The close button runs the hide command, so the window is hidden rather than
                    // closed.
                    _hideCommand.Execute(null);
                };
            }
        }
        
        // This may be null, and DialogContentChanged allows for that.
        _hostDialog = e.NameScope.Find<HostDialog>(Dialog);

        if (e.NameScope.Find<Panel>(HostDialogOverlay) is {} overlay)
        {
            _hostDialogOverlay = overlay;
            _hostDialogOverlay.PointerPressed += HostDialogOverlayOnPointerPressed;
        }

        base.OnApplyTemplate(e);
    }

    private void HostDialogOverlayOnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (e.Source is Visual visual)
        {
            // Only a left-button press counts. Right or middle presses on the overlay raise
            // nothing.
            if (e.GetCurrentPoint(visual).Properties.PointerUpdateKind == PointerUpdateKind.LeftButtonPressed)
            {
                RaiseEvent(new RoutedEventArgs(HostDialogOverlayClickEvent));
            }
        }
    }


    private void OnDoubleTapped(object? sender, TappedEventArgs e)
    {
        // A double-tap that reaches the grid from a child element is ignored.
        if (sender != e.Source)
        {
            return;
        }
        
        // Any state other than Normal, including Minimized, goes back to Normal; only Normal
        // becomes Maximized.
        WindowState = WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal;
    }
    
    private void HeaderGridOnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Both conditions must hold before a drag starts: the left button is down, and the press
        // landed on the grid itself.
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed || sender != e.Source)
        {
            return;
        }

        BeginMoveDrag(e);
    }

    #endregion
}

/// <summary>
/// A delegate-backed ICommand whose CanExecuteChanged fires only when OnCanExecuteChanged is
/// called; HostDialog calls it each time its IsOpen changes.
/// </summary>
internal sealed class CustomWindowCommand : ICommand
{
    private readonly Action<object?> _executeFunc = null!;
    private readonly Func<object?, bool> _canExecuteFunc = null!;

    public CustomWindowCommand(Action<object?> executeFunc, Func<object?, bool>? canExecuteFunc = null)
    {
        // With no predicate given, CanExecute returns true for every parameter.
        _canExecuteFunc = canExecuteFunc ?? (_ => true);
        _executeFunc = executeFunc;
    }

    public bool CanExecute(object? parameter) => _canExecuteFunc.Invoke(parameter);

    public void Execute(object? parameter) => _executeFunc.Invoke(parameter);

    public event EventHandler? CanExecuteChanged;

    /// <summary>
    /// This is internal so that only code in this assembly, such as HostDialog, can make listeners
    /// re-query CanExecute.
    /// </summary>
    internal void OnCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}
