using System.Windows;

namespace Velvotro.Views
{
    /// <summary>
    /// Interaction logic for RegisterToStoreInCloudView.xaml
    /// </summary>
    public partial class RegisterToStoreInCloudView
    {
        /// <summary>
        /// Loads the XAML content; this code-behind holds no other logic.
        /// </summary>
        public RegisterToStoreInCloudView()
        {
            InitializeComponent();
        }
    }
}
