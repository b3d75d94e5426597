/*
 * Exposes view models for data binding by resolving them from the IoC container on every property
 * read. The static constructor registers each type with RegisterSingleton, and it runs before any
 * member of this class is used. Resolution therefore always happens after registration, and
 * repeated reads are meant to return one shared instance per type. Getters hold no state of their
 * own.
 */
using System.ComponentModel.Design;
using Lunacy.Base;
using Elrevo.Common;
using Elrevo.Services;
using Elrevo.ViewModels.FUE;
using Elrevo.ViewModels.Login;
using Elrevo.ViewModels.OptionsPanel;

namespace Elrevo.ViewModels
{
    public class ViewModelLocator
    {
        /// <summary>
        /// This static property and the instance IconsListViewModel property below resolve the same
        /// registered type, so both give the same list.
        /// </summary>
        public static IconsListViewModel IconsList => IoC.Get<IconsListViewModel>();
        /// <summary>
        /// The property is named Categories, but it resolves the navbar view model, which owns both
        /// platforms and categories.
        /// </summary>
        public IconsNavbarViewModel Categories => IoC.Get<IconsNavbarViewModel>();
        public IconsListViewModel IconsListViewModel => IoC.Get<IconsListViewModel>();
        public CollectionsListViewModel CollectionsList => IoC.Get<CollectionsListViewModel>();

        public CheckForUpdatesViewModel CheckForUpdates => IoC.Get<CheckForUpdatesViewModel>();
        public PaidFeatureViewModel PaidFeature => IoC.Get<PaidFeatureViewModel>();
        public PaidIconViewModel PaidIcon => IoC.Get<PaidIconViewModel>();
        public DataBaseNotFoundViewModel DataBaseNotFound => IoC.Get<DataBaseNotFoundViewModel>();
        public RegisterToStoreInCloudViewModel RegisterToStoreInCloud => IoC.Get<RegisterToStoreInCloudViewModel>();
        public ClipboardFailedViewModel ClipboardFailed => IoC.Get<ClipboardFailedViewModel>();
        public NoConnectionViewModel NoConnection => IoC.Get<NoConnectionViewModel>();
        public RateUsViewModel RateUs => IoC.Get<RateUsViewModel>();
        public ErrorMessageViewModel ErrorMessage => IoC.Get<ErrorMessageViewModel>();
        public WhatsNewViewModel WhatsNew => IoC.Get<WhatsNewViewModel>();
        public NewsViewModel News => IoC.Get<NewsViewModel>();

        public SettingsViewModel Settings => IoC.Get<SettingsViewModel>();
        public AboutViewModel About => IoC.Get<AboutViewModel>();
        public OptionsPanelViewModel OptionsPanel => IoC.Get<OptionsPanelViewModel>();
        public Login2ViewModel Login2 => IoC.Get<Login2ViewModel>();

        /// <summary>
        /// Every type resolved by a property above is registered here; a type resolved without
        /// being registered would fail or behave as the container decides.
        /// </summary>
        static ViewModelLocator()
        {
            var container = IoC.Container;
            container.RegisterSingleton<IconsNavbarViewModel>();
		    container.RegisterSingleton<IconsListViewModel>();
            container.RegisterSingleton<CollectionsListViewModel>();

		    container.RegisterSingleton<CheckForUpdatesViewModel>();
            container.RegisterSingleton<PaidFeatureViewModel>();
            container.RegisterSingleton<PaidIconViewModel>();
            container.RegisterSingleton<DataBaseNotFoundViewModel>();
            container.RegisterSingleton<RegisterToStoreInCloudViewModel>();
            container.RegisterSingleton<ClipboardFailedViewModel>();
            container.RegisterSingleton<NoConnectionViewModel>();
            container.RegisterSingleton<RateUsViewModel>();
            container.RegisterSingleton<ErrorMessageViewModel>();
            container.RegisterSingleton<WhatsNewViewModel>();
            container.RegisterSingleton<NewsViewModel>();

            container.RegisterSingleton<SettingsViewModel>();
            container.RegisterSingleton<AboutViewModel>();
            container.RegisterSingleton<OptionsPanelViewModel>();

            container.RegisterSingleton<Login2ViewModel>();
        }


        /// <summary>
        /// Cleanup currently does nothing; singletons stay in the container.
        /// </summary>
        public static void Cleanup()
        {
        }
    }
}
