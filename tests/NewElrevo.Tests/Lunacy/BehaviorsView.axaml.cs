/*
 * The constructor's InitializeComponent loads BehaviorsView.axaml, which declares the named
 * controls and behaviours the tests look up.
 */
using Avalonia.Controls;

namespace NewElrevo.Tests.Lunacy;

public partial class BehaviorsView : UserControl
{
    public BehaviorsView() => InitializeComponent();
}
