using Avalonia.Controls.Primitives;

namespace Lunacy.Controls;

/// <summary>
/// A spinning arc in the foreground colour, shown while something loads (its theme is in
/// Themes.axaml; 16×16 unless sized).
/// </summary>
public class LoadingIndicator : TemplatedControl
{
}
