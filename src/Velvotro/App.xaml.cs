/*
 * Bootstraps the WPF application. The static constructor starts loading two icon indexes on pool
 * threads and sets up MvvmLight's DispatcherHelper. OnStartup hooks the unhandled-exception
 * handlers, exits if another instance is already running, fills the SimpleIoc container from three
 * modules, and then initializes the license service. OnExit releases resources in order: it
 * disposes the icon repository, stops any running sync and waits for it to finish, and only then
 * disposes the user repository and the single-instance helper. AppModule binds the user repository
 * to the static UserRepo, so the container and App share that one instance.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;
using Velvotro.AppTasks;
using Velvotro.Common;
using Velvotro.Core;
using Velvotro.Core.Interfaces;
using Velvotro.Core.License;
using Velvotro.Repository;
using Velvotro.Services;
using Velvotro.Settings;
using Velvotro.Sync;
using Velvotro.Api.Sync;

namespace Velvotro
{
    public sealed class AppModule : IConfigurable
    {
        public void Configure()
        {
            // The loader is passed as a factory method group, so settings are loaded only when
            // ISettingsService is first resolved.
            SimpleIoc.Default.Register<ISettingsService>(SettingsBase.Load<MainSettings>);
            SimpleIoc.Default.Register<ISyncService>(() => new SyncService());
            // Resolving IUserRepository returns the static App.UserRepo. OnExit disposes that same
            // shared object through the container.
            SimpleIoc.Default.Register<IUserRepository>(() => App.UserRepo);
        }
    }

    /// <summary>
    ///     Interaction logic for App.xaml /
    /// </summary>
    public partial class App
    {
        private readonly SingleInstanceHelper _singleInstanceHelper;
        private readonly AppTasksManager _tasksManager;

        /// <summary>
        /// This is assigned only in the static constructor, where it is always false.
        /// </summary>
        public static bool IsUWP { get; }
        public static readonly NewUserRepository UserRepo = new NewUserRepository();
        /// <summary>
        /// This completes when both icon index loads have finished, so callers can await it before
        /// they use either index.
        /// </summary>
        public static Task IndexLoadTask { get; }
        private static readonly SlackChannel slack = new SlackChannel(
            "https://hooks.slack.com/services/WORKSPACE_ID/CHANNEL_ID/WEBHOOK_TOKEN");

        static App()
        {
            IsUWP = false;
            // Both loads run in parallel on pool threads as soon as App's type initializer runs,
            // before any App instance exists.
            IndexLoadTask = Task.WhenAll(Task.Run(() => IconsService.Repo.LoadIconsIndex()),
                Task.Run(() => UserRepo.LoadIconsIndex()));
            DispatcherHelper.Initialize();

        }

        public App()
        {
            _singleInstanceHelper = new SingleInstanceHelper();
            _tasksManager = new AppTasksManager();
        }

        /// <summary>
        /// The order matters. Exception handlers go first so later failures are reported. The
        /// uniqueness check runs before any module is configured. ILicenseService can be resolved
        /// only after Configure has filled the container.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            SubscriptionOnAppUnhandledExceptions();
            AppCore.Log.Debug("App is starting.");
            UniquenessLaunchControl();
            Configure();
            SimpleIoc.Default.GetInstance<ILicenseService>().Initialize();
            base.OnStartup(e);
        }

        private void SubscriptionOnAppUnhandledExceptions()
        {
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += OnCurrentDomainUnhandledException;
        }

        private void UniquenessLaunchControl()
        {
            if (!_singleInstanceHelper.Init())
            {
                AppCore.Log.Debug("Another instance of app is running. Shutdown");
                // Exit code 1 ends the process here, before Configure and license initialization
                // run.
                Environment.Exit(1);
            }
        }

        private static void Configure()
        {
            // Modules are configured in array order: data, then license, then app bindings.
            var configurableModules = new IConfigurable[]
            {
                new DataModule(),
                new LicenseModule(),
                new AppModule()
            };

            foreach (var m in configurableModules)
                m.Configure();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            AppCore.Log.Debug("App is going to exit");
            IconsService.Repo.Dispose();
            // Clearing the flag asks the sync to stop. The wait then blocks the UI thread until
            // CompletionSource completes, so the user repository below is disposed only after sync
            // is done.
            if (SyncManager.IsRunning)
            {
                SyncManager.IsRunning = false;
                SyncManager.CompletionSource.Task.Wait();
            }

            SimpleIoc.Default.GetInstance<IUserRepository>().Dispose();
            _singleInstanceHelper.Dispose();
            base.OnExit(e);
        }

        /// <summary>
        /// This handler cannot keep the process alive. ExceptionObject is not guaranteed to be an
        /// Exception, which is why a null-safe cast and a message-only log branch exist.
        /// </summary>
        private static void OnCurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            var exception = args.ExceptionObject as Exception;
            slack.WriteToSlack(exception, $"Dispatcher {args.IsTerminating}");
            if (exception != null)
                AppCore.Log.Error(exception,
                    $"Unhandled exception occured. IsTerminating: '{args.IsTerminating}'");
            else
                AppCore.Log.Error($"Unhandled exception occured. IsTerminating: '{args.IsTerminating}'");
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the application running instead of letting the
            // dispatcher exception terminate it.
            e.Handled = true;
            slack.WriteToSlack(e.Exception, "Dispatcher");
            if (e.Exception != null)
                AppCore.Log.Error(e.Exception, "Unhandled exception occured");
            else
                AppCore.Log.Error("Unhandled exception occured");
        }
    }
}
