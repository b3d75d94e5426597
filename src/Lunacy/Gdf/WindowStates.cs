namespace Lunacy.Gdf;

/// <summary>
/// The state a window is kept in; the values match Avalonia's WindowState, which is cast to it.
/// </summary>
public enum WindowStates
{
    Normal,
    Minimized,
    Maximized,
    Fullscreen
}
