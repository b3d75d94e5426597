using System.Windows;

namespace Velvotro.Views
{
    /// <summary>
    /// Interaction logic for PaidFeatureView.xaml
    /// </summary>
    public partial class PaidFeatureView
    {
        /// <summary>
        /// Loads the XAML content; this code-behind holds no other logic.
        /// </summary>
        public PaidFeatureView()
        {
            InitializeComponent();
        }
    }
}
