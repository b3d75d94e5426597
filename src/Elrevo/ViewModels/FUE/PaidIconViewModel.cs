/*
 * Drives the popup shown for a premium icon. A PaidIconMessage stores the icon, picks the wording
 * from the account state and the store's purchase counts, and makes the popup visible. The
 * commands buy the single icon or a subscription through the store service, open the pricing page,
 * or ask for login. An IconPurchasedMessage that arrives while the popup is open marks the stored
 * icon exportable and closes the popup. The stored icon is shared by the buy and purchased
 * handlers and is set only by OnPaidIconMessage.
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

public class PaidIconViewModel : ViewModelBase
{
    /// <summary>
    /// The icon the popup was opened for; each PaidIconMessage replaces it and it is never cleared.
    /// </summary>
    private IconViewModel? _currentIconViewModel;
    private bool _isVisible;

    public string? Title { get; set; }

    public string? Text { get; set; }

    public string? Text2 { get; set; }

    public string? BuyText { get; set; }

    /// <summary>
    /// Like the other texts, these auto-properties do not notify, so RaiseUpdates publishes them.
    /// </summary>
    public string? BuySubscriptionText { get; set; }

    public ICommand CloseCommand { get; }

    public ICommand SeePricingCommand { get; }

    public ICommand BuyIconCommand { get; }

    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            _isVisible = value;
            RaisePropertyChanged(nameof(IsVisible));
        }
    }

    public PaidIconViewModel()
    {
        CloseCommand = new RelayCommand(OnCloseCommand);
        SeePricingCommand = new RelayCommand(OnSeePricingCommand);
        BuyIconCommand = new RelayCommand(OnBuyIconCommand);
        Messenger.Default.Register<PaidIconMessage>(this, OnPaidIconMessage);
        Messenger.Default.Register<IconPurchasedMessage>(this, OnIconPurchased);
    }

    private void RaiseUpdates()
    {
        RaisePropertyChanged(nameof(Title));
        RaisePropertyChanged(nameof(Text));
        RaisePropertyChanged(nameof(Text2));
        RaisePropertyChanged(nameof(BuyText));
        RaisePropertyChanged(nameof(BuySubscriptionText));
    }

    /// <summary>
    /// Acts only on UWP, buying the icon stored by the last PaidIconMessage; on other platforms the
    /// command does nothing.
    /// </summary>
    private void OnBuyIconCommand()
    {
        if (Icons8Core.IsUWP)
        {
            IoC.Get<IStoreService>().PurchaseIcon(_currentIconViewModel!.Icon!.Id);
            return;
        }
    }

    /// <summary>
    /// On UWP this makes a store purchase or sends a login request. On other platforms it opens the
    /// pricing page and sends a login request when the user is not authenticated. The popup is then
    /// hidden.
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

    private void OnIconPurchased(IconPurchasedMessage obj)
    {
        // Ignored while the popup is hidden, so the stored icon changes only when a purchase lands
        // during an open popup.
        if (IsVisible)
        {
            _currentIconViewModel!.IsExportable = true;
            OnCloseCommand();
        }
    }

    private void OnCloseCommand()
    {
        IsVisible = false;
    }

    private void OnPaidIconMessage(PaidIconMessage msg)
    {
        Logger.Log("paid icon shown", LogStatus.Completed, "Unknown");
        _currentIconViewModel = msg.Icon;
        // Three wordings are possible. A non-null Auth means an expired subscription; otherwise
        // IsAuthentificated chooses between the login prompt and the subscribe prompt.
        if (IoC.Get<IAuthService>().Auth != null)
        {
            Title = "Your Subscription has expired";
            Text = $"Please renew your subscription to continue using";
            Text2 = $"our design resources";
            BuySubscriptionText = "See Pricing";
        }
        else if (!Icons8Core.IsAuthentificated)
        {
            Title = "Premium Content";
            Text = $"Login or subscribe for unlimited access";
            Text2 = $"to all our design resources";
            BuySubscriptionText = "Login";
        }
        else
        {
            Title = "Premium Content";
            Text = $" This asset requires a subscription.";
            Text2 = $"Subscribe now for unlimited access to every resource";
            BuySubscriptionText = "See Pricing";
        }

        var storeService = IoC.Get<IStoreService>();
        // Offers a free take when consumable purchases outnumber icons already in the purchased
        // list. With 3 bought and 2 listed the label is "Take this icon"; with 2 and 2 it is the
        // paid label.
        if (storeService.PurchasedIconsConsumableCount > (uint)storeService.PurchasedIconsList.Count)
        {
            BuyText = $"Take this icon";
        }
        else
        {
            BuyText = "Buy Icon for 1$";
        }

        // The texts are published after IsVisible through RaiseUpdates because the auto-properties
        // do not notify.
        IsVisible = true;
        RaiseUpdates();
    }
}
