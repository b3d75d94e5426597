/*
 * Registers the application's view models with SimpleIoc and exposes each one as a property for
 * XAML bindings. Setting the locator provider first makes ServiceLocator.Current resolve through
 * SimpleIoc.Default. Each property asks the container on every read. Without a key, SimpleIoc
 * returns the same default instance each time, so a view model is created on first access and
 * shared after that. The constructors of view models that register message handlers therefore run
 * only when a binding first reads their property.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Velvotro.ViewModels.OptionsPanel;

namespace Velvotro.ViewModels
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator()
        {
            // This has to run before any property below is read, or ServiceLocator.Current has no
            // provider.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // Register<T>() without its immediate-creation flag only records the type. Instances
            // are built on the first GetInstance.
            SimpleIoc.Default.Register<IconsNavbarViewModel>();
            SimpleIoc.Default.Register<IconsListViewModel>();
            SimpleIoc.Default.Register<CollectionsListViewModel>();
            SimpleIoc.Default.Register<CheckForUpdatesViewModel>();
            SimpleIoc.Default.Register<PaidFeatureViewModel>();
            SimpleIoc.Default.Register<DataBaseNotFoundViewModel>();
            SimpleIoc.Default.Register<RegisterToStoreInCloudViewModel>();
            SimpleIoc.Default.Register<SettingsViewModel>();
            SimpleIoc.Default.Register<AboutViewModel>();
            SimpleIoc.Default.Register<OptionsPanelViewModel>();
            SimpleIoc.Default.Register<Login2ViewModel>();
        }

        /// <summary>
        /// The property name differs from the type name. XAML binds to "Categories".
        /// </summary>
        public IconsNavbarViewModel Categories => ServiceLocator.Current.GetInstance<IconsNavbarViewModel>();

        public IconsListViewModel IconsListViewModel => ServiceLocator.Current.GetInstance<IconsListViewModel>();

        public CollectionsListViewModel CollectionsList => ServiceLocator.Current.GetInstance<CollectionsListViewModel>();

        public CheckForUpdatesViewModel CheckForUpdates => ServiceLocator.Current.GetInstance<CheckForUpdatesViewModel>();

        public PaidFeatureViewModel PaidFeature => ServiceLocator.Current.GetInstance<PaidFeatureViewModel>();

        public DataBaseNotFoundViewModel DataBaseNotFound => ServiceLocator.Current.GetInstance<DataBaseNotFoundViewModel>();

        public RegisterToStoreInCloudViewModel RegisterToStoreInCloud => ServiceLocator.Current.GetInstance<RegisterToStoreInCloudViewModel>();

        public SettingsViewModel Settings => ServiceLocator.Current.GetInstance<SettingsViewModel>();

        public AboutViewModel About => ServiceLocator.Current.GetInstance<AboutViewModel>();

        public OptionsPanelViewModel OptionsPanel => ServiceLocator.Current.GetInstance<OptionsPanelViewModel>();

        public Login2ViewModel Login2 => ServiceLocator.Current.GetInstance<Login2ViewModel>();

        public static void Cleanup()
        {
        }
    }
}
