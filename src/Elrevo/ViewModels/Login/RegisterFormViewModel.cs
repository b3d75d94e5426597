/*
 * Empty view model whose type selects the register form template.
 */
using Lunacy.Mvvm;
using System.Windows;
using Velvotro.Core;

namespace Elrevo.ViewModels.Login
{
    public class RegisterFormViewModel : ViewModelBase
    {
        public RegisterFormViewModel()
        {
        }
    }
}
