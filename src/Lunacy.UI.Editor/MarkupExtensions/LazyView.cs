using Avalonia;
using Avalonia.Controls;

namespace Lunacy.MarkupExtensions;

/// <summary>The views a <see cref="LazyView"/> can create.</summary>
public enum LazyViewType
{
    Toast
}

/// <summary>When a <see cref="LazyView"/> creates its view.</summary>
public enum LazyViewLoad
{
    /// <summary>The first time the LazyView has a DataContext.</summary>
    OnDataContext
}

/// <summary>
/// Holds the place of a view that is built only when it is first needed (see Load): then the view
/// registered for Type is created once and kept, and takes the LazyView's DataContext.
/// </summary>
public class LazyView : Decorator
{
    private static readonly Dictionary<LazyViewType, Func<Control>> Views = new();

    public static readonly StyledProperty<LazyViewType> TypeProperty =
        AvaloniaProperty.Register<LazyView, LazyViewType>(nameof(Type));

    public static readonly StyledProperty<LazyViewLoad> LoadProperty =
        AvaloniaProperty.Register<LazyView, LazyViewLoad>(nameof(Load));

    public LazyViewType Type
    {
        get => GetValue(TypeProperty);
        set => SetValue(TypeProperty, value);
    }

    public LazyViewLoad Load
    {
        get => GetValue(LoadProperty);
        set => SetValue(LoadProperty, value);
    }

    /// <summary>Names the view that LazyViews of this type create; the program registers them at start.</summary>
    public static void Register(LazyViewType type, Func<Control> create) => Views[type] = create;

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (Child == null && Load == LazyViewLoad.OnDataContext && DataContext != null)
            Child = Views.TryGetValue(Type, out var create)
                ? create()
                : throw new InvalidOperationException($"No view is registered for LazyView type {Type}");
    }
}
