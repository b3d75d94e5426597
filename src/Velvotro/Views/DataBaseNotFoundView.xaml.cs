/*
 * Code-behind for a Border-based view that only loads its XAML.
 */
using System.Windows.Controls;

namespace Velvotro.Views
{
    public partial class DataBaseNotFoundView : Border
    {
        public DataBaseNotFoundView()
        {
            InitializeComponent();
        }
    }
}
