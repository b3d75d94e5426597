using System.Windows;

namespace Velvotro.Views

{
    /// <summary>
    /// Interaction logic for OptionsPanel.xaml
    /// </summary>
    public partial class OptionsPanel
    {
        /// <summary>
        /// Loads the XAML content; this code-behind holds no other logic.
        /// </summary>
        public OptionsPanel()
        {
            InitializeComponent();
        }
    }
}
