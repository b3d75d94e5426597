using System;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;

namespace NewElrevo.Controls.CustomWindow;

[TemplatePart(ContentPresenterName, typeof(ContentPresenter))]
[PseudoClasses(PseudoDialogOpened, PseudoDialogClosed)]
public class HostDialog : ContentControl
{
    private const string PseudoDialogOpened = ":opened";
    private const string PseudoDialogClosed = ":closed";
    
    private const string ContentPresenterName = "PART_ContentPresenter";

    public static readonly StyledProperty<bool> IsOpenProperty = 
        AvaloniaProperty.Register<HostDialog, bool>(nameof(IsOpen));

    public bool IsOpen
    {
        get => GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }

    public static readonly DirectProperty<HostDialog, ICommand> OpenCommandProperty = 
        AvaloniaProperty.RegisterDirect<HostDialog, ICommand>(nameof(OpenCommand), o => o.OpenCommand);

    private ICommand _openCommand;

    public ICommand OpenCommand
    {
        get => _openCommand;
        set => SetAndRaise(OpenCommandProperty, ref _openCommand, value);
    }
    
    public static readonly DirectProperty<HostDialog, ICommand> CloseCommandProperty = 
        AvaloniaProperty.RegisterDirect<HostDialog, ICommand>(nameof(CloseCommand), o => o.CloseCommand);

    private ICommand _closeCommand;

    public ICommand CloseCommand
    {
        get => _closeCommand;
        set => SetAndRaise(CloseCommandProperty, ref _closeCommand, value);
    }

    // ContentMaxHeight
    public static readonly AttachedProperty<double> ContentMaxHeightProperty =
        AvaloniaProperty.RegisterAttached<HostDialog, double>("ContentMaxHeight", typeof(double));

    public static void SetContentMaxHeight(AvaloniaObject element, double value) =>
        element.SetValue(ContentMaxHeightProperty, value);

    public static double GetContentMaxHeight(AvaloniaObject element) =>
        element.GetValue(ContentMaxHeightProperty);

    private ContentPresenter? _contentPresenter;

    /// <summary>
    /// This registers one class-wide IsOpen handler, and it serves every HostDialog.
    /// </summary>
    static HostDialog()
    {
        IsOpenProperty.Changed.AddClassHandler<HostDialog>((o, e) => o.IsOpenChanged(e));
    }

    public HostDialog()
    {
        // Open is allowed only while closed and Close only while open. IsOpenChanged raises
        // CanExecuteChanged so bound controls re-query these.
        _openCommand = new CustomWindowCommand(Open, _ => !IsOpen);
        _closeCommand = new CustomWindowCommand(_ => Close(), _ => IsOpen);
    }

    private void IsOpenChanged(AvaloniaPropertyChangedEventArgs e)
    {
        UpdatePseudoClasses();
        // Raising this after each IsOpen change keeps the open and close predicates in step with
        // the new state.
        RaiseCommandsCanExecuteChanged();
    }
    
    private void UpdatePseudoClasses()
    {
        PseudoClasses.Set(PseudoDialogOpened, IsOpen);
        PseudoClasses.Set(PseudoDialogClosed, !IsOpen);
    }

    private void RaiseCommandsCanExecuteChanged()
    {
        (_openCommand as CustomWindowCommand)?.OnCanExecuteChanged();
        (_closeCommand as CustomWindowCommand)?.OnCanExecuteChanged();
    }

    private void Open(object? content)
    {
        // Opening with null content is treated as a close, so a caller can dismiss the dialog by
        // passing null.
        if (content == null)
        {
            Close();
            
            return;
        }
        
        Content = content;
        IsOpen = true;
    }

    private void Close()
    {
        // IsOpen is cleared before Content so the :closed state applies while the old content is
        // still present.
        IsOpen = false;
        Content = null;
    }

    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        // The presenter is kept so ArrangeCore can read the ContentMaxHeight attached property
        // from the presented child.
        _contentPresenter = e.NameScope.Find<ContentPresenter>(ContentPresenterName);
    }

    /// <summary>
    /// This mirrors the framework arrange logic, but the vertical offset is computed from
    /// ContentMaxHeight when that is set. This keeps the dialog's top edge fixed at the position a
    /// dialog of that height would have, no matter how tall the content actually is.
    /// </summary>
    protected override void ArrangeCore(Rect finalRect)
    {
        // A hidden control is not arranged, so Bounds keeps its last value.
        if (!IsVisible)
        {
            return;
        }
        
        var useLayoutRounding = UseLayoutRounding;
        var scale = LayoutHelper.GetLayoutScale(this);
        var margin = Margin;

        Rect originalBounds;

        // The origin uses the unrounded margin, while the available size below uses the rounded
        // margin when layout rounding is on.
        var originX = finalRect.X + margin.Left;
        var originY = finalRect.Y + margin.Top;

        if (useLayoutRounding)
        {
            margin = LayoutHelper.RoundLayoutThickness(margin, scale, scale);
        }

        var widthAvailable = Math.Max(0.0, finalRect.Width - margin.Left - margin.Right);
        var heightAvailable = Math.Max(0.0, finalRect.Height - margin.Top - margin.Bottom);
        // Here we will be arranging for the desired size to be
        // the constraint. So we need to massage the size to
        // work nicely with alignments.
        var constraint = new Size(widthAvailable, heightAvailable);
        var effectiveHorizontalAlignment = HorizontalAlignment;
        var effectiveVerticalAlignment = VerticalAlignment;
        var frameworkAvailableSize = constraint;

        if (effectiveHorizontalAlignment != HorizontalAlignment.Stretch)
        {
            // A non-stretch alignment arranges at the desired size minus margin, limited to the
            // space available.
            constraint = constraint.WithWidth(Math.Min(constraint.Width, DesiredSize.Width - margin.Left - margin.Right));
        }

        if (effectiveVerticalAlignment != VerticalAlignment.Stretch)
        {
            constraint = constraint.WithHeight(Math.Min(constraint.Height, DesiredSize.Height - margin.Top - margin.Bottom));
        }

        constraint = LayoutHelper.ApplyLayoutConstraints(this, constraint);

        if (useLayoutRounding)
        {
            constraint = LayoutHelper.RoundLayoutSizeUp(constraint, scale, scale);
            frameworkAvailableSize = LayoutHelper.RoundLayoutSizeUp(frameworkAvailableSize, scale, scale);
        }

        // Now we can arrange.
        var arrangeSize = ArrangeOverride(constraint).Constrain(constraint);

        // The client wants us to arrange ourselves in a certain layout. But we might want to
        // be a different size, and we don't have to follow the client's wishes. To illustrate
        // let's say that the client wants to us to arrange ourselves at the center of a 200x200 rect,
        // like LayoutRoot does. But we want to be only 100x100 in middle of that 200x200 rect.
        //
        // So therefore we must assume that the clients wish to be top-left aligned, and to work
        // from there. Let's tweak the origin and size to match our size if we really need to
        // arrange at different location.

        switch (effectiveHorizontalAlignment)
        {

            // Stretch is centered like Center because the arranged size can be smaller than the
            // slot. Left alignment keeps the origin unchanged.
            case HorizontalAlignment.Center:
            case HorizontalAlignment.Stretch:
                originX += (frameworkAvailableSize.Width - arrangeSize.Width) / 2;
                break;
            case HorizontalAlignment.Right:
                originX += frameworkAvailableSize.Width - arrangeSize.Width;
                break;
        }
        
        var contentMaxHeight = _contentPresenter?.Child is not null ? GetContentMaxHeight(_contentPresenter.Child) : 0;
        // With ContentMaxHeight set to 400 in a 1000-high slot and centered, originY is offset by
        // 300. This holds even if the content is only 200 high, so the dialog stays anchored at
        // the same top.
        var contentHeight = contentMaxHeight > 0 ? contentMaxHeight : arrangeSize.Height;

        switch (effectiveVerticalAlignment)
        {
            case VerticalAlignment.Center:
            case VerticalAlignment.Stretch:
                originY += (frameworkAvailableSize.Height - contentHeight) / 2;
                break;
            case VerticalAlignment.Bottom:
                originY += frameworkAvailableSize.Height - contentHeight;
                break;
        }

        if (useLayoutRounding)
        {
            originX = LayoutHelper.RoundLayoutValue(originX, scale);
            originY = LayoutHelper.RoundLayoutValue(originY, scale);
        }

        originalBounds = new Rect(originX, originY, arrangeSize.Width, arrangeSize.Height);

        // Bounds is assigned directly and the arrange size is kept unchanged, so ContentMaxHeight
        // moves only the origin and never changes the height.
        Bounds = originalBounds;
    }
}
