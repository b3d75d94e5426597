using System.Windows;
using System.Windows.Controls;

namespace Elrevo.Views
{
    /// <summary>
    /// Interaction logic for OptionsPanel.xaml
    /// </summary>
    public partial class OptionsPanel : Border
    {
        public OptionsPanel()
        {
            // InitializeComponent loads the XAML; named elements are null before it runs.
            this.InitializeComponent();
        }
    }
}
