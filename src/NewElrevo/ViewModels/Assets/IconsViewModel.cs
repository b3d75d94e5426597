/*
 * Drives the icons page, a loader-based list whose navigation object is built once and shared with
 * the base class. Activation sends a navigation message with the stored platform code. Each
 * finished load writes the navigation's current platform code back to the settings, so the next
 * activation asks for the platform last loaded. Switching between simplified and full SVG replaces
 * the loader and tries to keep the reader near the same place in the list.
 */
using Lunacy.ViewModels;
using Lunacy.Common.Messages;
using Lunacy.Mvvm;
using System.Threading.Tasks;
using Lunacy.IO;
using Lunacy.Base;
using Lunacy.Auth;
using Lunacy.Services;
using NewElrevo.Settings;
using NewElrevo.ViewModels.Subscriptions;
using NewElrevo.ViewModels.Icons;

namespace NewElrevo.ViewModels.Assets;

public class IconsViewModel : LoaderBaseViewModel
{
    private readonly ISettingsService _settingsService = IoC.Get<ISettingsService>();
        
    private double _scrollVerticalOffset;
        
    public double ScrollVerticalOffset
    {
        get => _scrollVerticalOffset;
        set => Set(ref _scrollVerticalOffset, value);
    }

    public IconNavigationViewModel Navigation { get; }
        
    /// <summary>
    /// The public constructor creates the navigation so that the private one can hand the same
    /// instance both to the base class and to Navigation.
    /// </summary>
    public IconsViewModel() : this(new IconNavigationViewModel())
    {
    }
        
    private IconsViewModel(IconNavigationViewModel navigation) : base(navigation,
        IoC.Get<ElrevoSubscriptionsViewModel>(), true)
    {
        Navigation = navigation;
    }
        
    protected override Task OnLicenseServiceUpdated()
    {
        return IoC.Get<IPurchaseClient>()
            .RestorePurchases(SubscriptionType.Icons);
    }
        
    public async Task SwitchSimplifiedSvg(bool isSimplified)
    {
        // Nothing happens when the flag already has the requested value or when no loader exists
        // yet.
        if(IconViewModel.IsSimplified == isSimplified || CurrentLoader == null)
            return;
            
        IconViewModel.IsSimplified = isSimplified;

        // Records the old loader's scroll position and item count before the loader is replaced,
        // so the offset can be looked up for the new loader afterwards.
        Navigation.ScrollState.Update(CurrentLoader, ScrollVerticalOffset, Collection.Count);
        var loader = Navigation.GetLoader();
        if (loader is not null)
        {
            var currentOffset = CurrentLoader.Offset;
            CurrentLoader = loader;
            // The condition passed on is true while the new loader's Offset is below the old
            // one's. For example, an old offset of 120 and a new offset of 40 give true.
            await ResetAsync(() => CurrentLoader.Offset < currentOffset);
            ScrollVerticalOffset = Navigation.ScrollState.GetVerticalOffset(CurrentLoader);
        }
    }
        
    protected override void OnActivate(bool isActivated)
    {
        if(isActivated == false)
            return;

        // Falls back to "all" when no platform has been stored yet.
        string platformCode = _settingsService.Get(ElrevoSettings.Pages).IconPlatform ?? "all";
        Messenger.Default.Send(new IconsNavigationMessage
        (
            platformCode,
            "free-icons",
            null
        ));
    }
        
    protected override Task PostLoad(ILoaderElement[] elements, System.Threading.CancellationToken token)
    {
        string platform = Navigation.GetPlatformCode();
        if (_settingsService.Get(ElrevoSettings.Pages).IconPlatform != platform)
        {
            _settingsService.Update(ElrevoSettings.Pages, x => x with { IconPlatform = platform });
        }
            
        return Task.CompletedTask;
    }
}
