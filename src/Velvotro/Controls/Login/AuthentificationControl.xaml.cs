/*
 * Code-behind whose only logic is loading the Grid's XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Velvotro.Controls.Login
{
    /// <summary>
    ///     Interaction logic for AuthentificationControl.xaml
    /// </summary>
    public partial class AuthentificationControl : Grid
    {
        public AuthentificationControl()
        {
            this.InitializeComponent();
        }
    }
}
