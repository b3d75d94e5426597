/*
 * Empty view model whose type alone selects the account template in Login2TemplateSelector.
 */
using Lunacy.Mvvm;
using System.Windows;
using Elrevo.Messages;
using Velvotro.Core.Extensions;
using System.Windows.Threading;

namespace Elrevo.ViewModels.Login
{
    public class LicensePanelViewModel : ViewModelBase
    {
        public LicensePanelViewModel()
        {
        }
    }
}
