/*
 * Code-behind that turns two clicks into outward signals. A mouse-down on pricing raises
 * NeedToSeePricing for the parent, and the login click posts a NeedToShowLogin message through
 * AppCore.Post.
 */
namespace Velvotro.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Core;
    using Messages;

    /// <summary>
    /// Interaction logic for BuyFormatControl.xaml
    /// </summary>
    public partial class BuyFormatControl : Grid
    {
        /// <summary>
        /// Starts with an empty handler, so the Invoke in SeePricing_MouseDown never meets null.
        /// </summary>
        public event NeedToSeePricingHandler NeedToSeePricing = delegate { };

        public BuyFormatControl()
        {
            InitializeComponent();
        }

        private void SeePricing_MouseDown(object sender, MouseButtonEventArgs e)
        {
            NeedToSeePricing.Invoke();
        }

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            AppCore.Post.Send(new NeedToShowLogin());
        }
    }

    public delegate void NeedToSeePricingHandler();
}
