using Avalonia.Controls;

namespace Lunacy.Controls;

/// <summary>
/// The framework's combo box: items shown through the DataTemplates given to it, in the combo
/// box theme of the application.
/// </summary>
public class MixedComboBox : ComboBox
{
    protected override Type StyleKeyOverride => typeof(ComboBox);
}
