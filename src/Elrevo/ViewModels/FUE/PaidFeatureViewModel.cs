/*
 * Drives the popup shown when a user tries a paid feature. A PaidFeatureMessage fills the texts
 * and makes the popup visible. Its commands close the popup, request the login screen through the
 * messenger, or start the purchase flow. Two separate checks shape the flow: a non-null
 * IAuthService.Auth selects the expired-subscription wording and the logged-in pricing link, while
 * IsAuthentificated decides between a store purchase and a login request.
 */
using System.Windows.Input;
using Velvotro.Auth;
using Velvotro.Core;
using Velvotro.Core.Enums;
using Velvotro.Core.Interfaces;
using Lunacy.Base;
using Lunacy.License;
using Lunacy.Logging;
using Lunacy.Mvvm;
using Elrevo.Messages;
using Elrevo.Messages.FUE;

namespace Elrevo.ViewModels.FUE;

public class PaidFeatureViewModel : ViewModelBase
{
    private bool _isVisible;

    /// <summary>
    /// These auto-properties do not notify when set; call RaiseUpdates after changing them.
    /// </summary>
    public string? Title { get; set; }

    public string? Text { get; set; }

    public string? Text2 { get; set; }

    public string? UnlockText { get; set; }

    public ICommand CloseCommand { get; }

    public ICommand SeePricingCommand { get; }

    public ICommand LogInCommand { get; }

    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            _isVisible = value;
            RaisePropertyChanged(nameof(IsVisible));
        }
    }

    public PaidFeatureViewModel()
    {
        CloseCommand = new RelayCommand(OnCloseCommand);
        SeePricingCommand = new RelayCommand(OnSeePricingCommand);
        LogInCommand = new RelayCommand(OnLogInCommand);
        Messenger.Default.Register<PaidFeatureMessage>(this, OnPaidFeatureMessage);
    }

    private void OnLogInCommand()
    {
        // Asks the login view to appear, then hides this popup.
        Messenger.Default.Send(new NeedToShowLogin());
        IsVisible = false;
    }

    private void RaiseUpdates()
    {
        RaisePropertyChanged(nameof(Title));
        RaisePropertyChanged(nameof(Text));
        RaisePropertyChanged(nameof(Text2));
        RaisePropertyChanged(nameof(UnlockText));
    }

    /// <summary>
    /// On UWP, an authenticated user buys through the store service and anyone else gets a login
    /// request. On other platforms the pricing page opens with an analytics query for this popup,
    /// followed by a login request when the user is not authenticated. Every path ends by hiding
    /// the popup.
    /// </summary>
    private void OnSeePricingCommand()
    {
        if (Icons8Core.IsUWP)
        {
            if (Icons8Core.IsAuthentificated)
            {
                Logger.Log("purchase pressed", LogStatus.Completed, "Unknown");
                IoC.Get<IStoreService>().PurchaseUnlock();
            }
            else
            {
                Messenger.Default.Send(new NeedToShowLogin());
            }
        }
        else
        {
            Logger.Log("see pricing pressed", LogStatus.Completed, "Unknown");
            Icons8Core.NavigatePath((IoC.Get<IAuthService>().Auth != null
                ? Icons8Core.Urls.SeePricingLoggedIn
                : Icons8Core.Urls.SeePricing) + Icons8Core.Urls.GetQuery(AnalyticsEventType.ShowBecomeAProPopup));
            if (!Icons8Core.IsAuthentificated)
            {
                Messenger.Default.Send(new NeedToShowLogin());
            }
        }

        IsVisible = false;
    }

    private void OnCloseCommand()
    {
        IsVisible = false;
    }

    private void OnPaidFeatureMessage(PaidFeatureMessage msg)
    {
        Logger.Log("paid feature shown", LogStatus.Completed, "Unknown");
        // A non-null Auth selects the expired-subscription texts whatever the format.
        if (IoC.Get<IAuthService>().Auth != null)
        {
            Title = $"Subscription is expired";
            Text = $"Continue subscription for unlimited use of all the Velvotro icons";
            Text2 = $"for all your company's projects";
            UnlockText = "See Pricing";
        }
        else
        {
            if (msg.FormatType.HasValue)
            {
                // The title follows the requested format. A format without a case here keeps the
                // Title set by the previous message, and no format at all gives the SVG title.
                switch (msg.FormatType.Value)
                {
                    case FormatType.IOS:
                        Title = "Unlock Big ICO sizes";
                        break;
                    case FormatType.PNG:
                        Title = "Unlock Big PNGs";
                        break;
                    case FormatType.SVG:
                        Title = "Unlock SVGs";
                        break;
                    case FormatType.EPS:
                        Title = "Unlock EPS";
                        break;
                    case FormatType.PDF:
                        Title = "Unlock PDFs";
                        break;
                    case FormatType.XAML:
                        Title = "Unlock XAML";
                        break;
                }
            }
            else
            {
                Title = "Unlock SVGs";
            }

            // The wording is chosen only by IsAuthentificated.
            Text = Icons8Core.IsAuthentificated
                ? "Login and subscribe for unlimited use of all the Velvotro icons"
                : "Subscribe for unlimited use of all the Velvotro icons";
            Text2 = "for all your company's projects";
            UnlockText = "See Pricing";
        }

        // Visibility is set before the texts are published, so RaiseUpdates has to run afterwards
        // for the new texts to reach the view.
        IsVisible = true;
        RaiseUpdates();
    }
}
