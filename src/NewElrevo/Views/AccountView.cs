/*
 * Avalonia Grid whose child controls come from its markup, loaded in InitializeComponent.
 */
using Avalonia.Controls;

namespace NewElrevo.Views
{
    public partial class AccountView : Grid
    {
        public AccountView()
        {
            InitializeComponent();
        }
    }
}
