/*
 * Chooses the login panel template by the runtime type of the bound view model. Authorization,
 * login form, register form and license panel each map to one of the four template properties. Any
 * other item falls back to the base selector, and a template property left unset yields null for
 * its type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Velvotro.ViewModels.Login
{
    /// <summary>
    /// TemplateSelector for the login panel views
    /// </summary>
    public class Login2TemplateSelector : DataTemplateSelector
    {
        #region Props

        /// <summary>
        /// Login
        /// </summary>
        public DataTemplate Login { get; set; }

        /// <summary>
        /// Register
        /// </summary>
        public DataTemplate Register { get; set; }

        /// <summary>
        /// Authorize
        /// </summary>
        public DataTemplate Authorize { get; set; }

        /// <summary>
        /// Account
        /// </summary>
        public DataTemplate Account { get; set; }

        #endregion

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            switch (item)
            {
                case AuthorizationViewModel _: return Authorize;
                case LoginFormViewModel _: return Login;
                case RegisterFormViewModel _: return Register;
                case LicensePanelViewModel _: return Account;
                default:
                    return base.SelectTemplate(item, container);
            }
        }
    }
}
