/*
 * Code-behind for the ColorPicker Border; its constructor only loads the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using Lunacy.Logging;
using Elrevo.ViewModels;
using TextBox = System.Windows.Controls.TextBox;

namespace Elrevo.Views
{
    public partial class ColorPicker : Border
    {
        public ColorPicker()
        {
            InitializeComponent();
        }
    }
}
