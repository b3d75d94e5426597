/*
 * Picks a DataTemplate by the runtime type of the bound view model, mapping each of the four
 * login-area view models to its template property. The templates are assigned from outside, so an
 * unset one yields null.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elrevo.ViewModels.Login
{
    public class Login2TemplateSelector : DataTemplateSelector
    {
        public DataTemplate Login { get; set; }
        public DataTemplate Register { get; set; }
        public DataTemplate Authorize { get; set; }

        public DataTemplate Account { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item as AuthorizationViewModel != null)
            {
                return Authorize;
            } 
            else if (item as LoginFormViewModel != null)
            {
                return Login;
            }
            else if (item as RegisterFormViewModel != null)
            {
                return Register;
            }
            else if (item as LicensePanelViewModel != null)
            {
                return Account;
            }
            else
            {
                // Any other item, null included, falls back to the default DataTemplateSelector
                // behavior.
                return base.SelectTemplate(item, container);
            }
        }
    }
}
