/*
 * Builds the application's services at startup and handles its process-wide events. Main calls
 * Ctor before the WPF App exists. Ctor loads settings and registers services in both the app
 * container and the framework's global container. It also adds file and analytics log targets,
 * points ObservableObject at the UI thread and starts the icon index load on a worker thread.
 * OnStartup hooks three unhandled-exception sources, which log the exception and post a report
 * built by CreatePayload, then shows the main window. OnExit waits for a running sync to stop,
 * flushes the logs and kills the process.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Velvotro.Core;
using Velvotro.Core.Extensions;
using Velvotro.Core.Interfaces;
using Velvotro.Core.Messages;
using Velvotro.Icons.Common.Model;
using Velvotro.Repository;
using Velvotro.Sync;
using Lunacy.Base;
using Lunacy.License;
using Lunacy.Logging;
using Lunacy.Mvvm;
using Elrevo.AppTasks;
using Elrevo.Messages;
using Elrevo.Messages.FUE;
using Elrevo.Services;
using Elrevo.Settings;
using Elrevo.ViewModels;
using Elrevo.Views;

namespace Elrevo
{
    public static class IconsApp
    {
        public static Task IndexLoadTask { get; private set; }
        
        private static AppTasksManager _tasksManager;

        public static readonly NewUserRepository UserRepo = new NewUserRepository();
        /// <summary>
        /// Static initializers like this one run during type initialization, before Ctor's worker
        /// thread calls LoadIconsIndex on this repository.
        /// </summary>
        public static NewIconsRepository Repo = new NewIconsRepository("FullIconsIndex.ldb", "FullIconsSearchIndex.ldb", "FullIcons.ldb");

        /// <summary>
        /// Captured during type initialization; GetAppInfo reports whole seconds since then, so
        /// 125.9 s of uptime shows as 125s because of the int cast.
        /// </summary>
        private static readonly DateTime _launchTime = DateTime.UtcNow;
        private static FileLogTarget _logFileTarget;
        private static GoogleAnalyticsLogTarget _googleAnalyticsLogTarget;
        /// <summary>
        /// Hex RGB without '#', used as the theme colour of every exception report in
        /// CreatePayload.
        /// </summary>
        public const string ExceptionColor = "FF8888";
        
        public static void Ctor()
        {
            Icons8Core.IsUWP = false;
            // Applies to all ServicePoint-based HTTP in the process: it removes the per-host
            // connection cap and sends request bodies without first waiting for a 100-continue
            // reply.
            ServicePointManager.DefaultConnectionLimit = int.MaxValue;
            ServicePointManager.Expect100Continue = false;
            
            SimpleContainer container = IoC.Container;
            // A single MainSettings instance is registered as both IMainSettings and
            // IAuthSettingsService, so both interfaces see the same values.
            var settings = SettingsBase.Load<MainSettings>();
            container.RegisterInstance<IMainSettings>(settings);
            container.RegisterInstance<IAuthSettingsService>(settings);
            
            // Must be registered before the next line, which resolves it at once through IoC.Get.
            container.RegisterSingleton<ILaunchService, LaunchService>();
            // Velvotro.Auth's sign-in flows and the framework's AuthService take these from the
            // framework's container.
            Lunacy.Base.IoC.Global.Register(IoC.Get<ILaunchService>());
            Lunacy.Base.IoC.Global.Register<IAuthSettingsService>(settings);
            container.RegisterSingleton<INetworkService, NetworkService>();
            var authService = new AuthService();
            // The task returned by Initialize is handed to DoNotWait instead of being awaited, so
            // Ctor carries on while the auth service starts.
            authService.Initialize(() => Messenger.Default.Send(new BringMainWindowToForegroundMessage()))
                .DoNotWait();

            // Screen size in device-independent units, truncated to int (for example "1920x1080"),
            // and captured by the analytics view lambda below.
            var rez = $"{(int)SystemParameters.PrimaryScreenWidth}x{(int)SystemParameters.PrimaryScreenHeight}";

            // Both targets are kept in fields so OnExit can flush the file log and dispose the
            // analytics target.
            Logger.AddTarget(_logFileTarget = new FileLogTarget(Icons8Core.FileSystem.GetLogsDirectory().FullName));
            Logger.AddTarget(_googleAnalyticsLogTarget = new GoogleAnalyticsLogTarget("UA-XXXXXX-XX", "https://vendor.example/app/", view =>
            {
                view.ApplicationName = "Elrevo";
                view.ApplicationId = "com.example.elrevo";
                view.ApplicationVersion = "9.6.8.0";
                view.ApplicationInstallerId = "com.windows.installer";
                view.ScreenResolution = rez;
                // 0 for a free licence and 1 otherwise; the processor count goes in the second
                // metric.
                view.CustomMetric1 = Icons8Core.LicenseIsFree ? 0 : 1;
                view.CustomMetric2 = Environment.ProcessorCount;
            }));
            container.RegisterInstance<IAuthService>(authService);
            container.RegisterInstance<NewUserRepository>(UserRepo);
            // Registered before the subscription two lines down, which resolves it.
            container.RegisterSingleton<ILicenseService, LicenseService>();
            // The views and collections read the account and licence through Icons8Core.
            IoC.Get<ILicenseService>().Updated.SubscribeGlobal(UpdateCoreLicense);
            container.RegisterSingleton<ISyncService, SyncService>();
            container.RegisterSingleton<IStoreService, StoreService>();
            container.RegisterSingleton<ISelectionService, SelectionService>();
            container.RegisterSingleton<IDispatcherHelper, UiThread>();
            // Ctor runs on Main's STA thread, which later runs the App, so ObservableObject's main
            // thread is the UI thread; its dispatcher is UiThread, which forwards to
            // DispatcherHelper.
            ObservableObject.Dispatcher = IoC.Get<IDispatcherHelper>();
            ObservableObject.MainThread = System.Threading.Thread.CurrentThread;
            ObservableObject.LogError = x => Logger.Log(x, LogStatus.Error);
            // Must come before Task.Run below, because the worker calls DispatcherHelper.RunAsync,
            // which needs the captured dispatcher.
            DispatcherHelper.Initialize();
            IndexLoadTask = Task.Run(() =>
            {
                // The load is started but not awaited, so InitIcons is queued without waiting for
                // it. IndexLoadTask completes once both calls are issued. The load reads at once, so
                // a damaged index is known here; its notice is queued like InitIcons, after the
                // window that shows it is made.
                var load = Repo.LoadIconsIndex();
                load.DoNotWait();
                // InnerException is used because Task.Exception wraps the fault in an
                // AggregateException.
                if (load.Exception?.InnerException is DatabaseCorruptedException)
                    DispatcherHelper.RunAsync(() => Messenger.Default.Send(new DatabaseCorruptedMessage()));
                DispatcherHelper.RunAsync(() => { IoC.Get<IconsListViewModel>().InitIcons(); });
                // Views made before the index was read (the navbar's categories) fill themselves now.
                Messenger.Default.Send(new SystemIconsLoadedMessage());
            });
            _tasksManager = new AppTasksManager();
            // A message on the single-instance pipe brings the main window forward, whatever the
            // message carries.
            SingleInstancePipeService.MessageReceived += (_, _) => Messenger.Default.Send(new BringMainWindowToForegroundMessage());
        }

        /// <summary>
        /// Icons8Core's licence follows the signed-in account and its assets licence, which the
        /// framework's services keep, until the plan that grants it expires.
        /// </summary>
        private static void UpdateCoreLicense()
        {
            var auth = IoC.Get<IAuthService>().Auth;
            // When signed out (Auth is null) the licence is cleared. Otherwise the token fills
            // both Token and Hash. LicenseInfo is set only for an active assets licence, named
            // "Assets" and carrying that licence's expiry.
            Icons8Core.License = auth == null ? null : new License
            {
                Token = auth.Token,
                Hash = auth.Token,
                UserInfo = new UserInfo { Email = auth.Email },
                LicenseInfo = IoC.Get<ILicenseService>().AssetsLicense is { Active: true } assets
                    ? new LicenseInfo { ProductInfo = new ProductInfo { Name = "Assets" }, Expires = assets.Expires }
                    : null
            };
        }

        /// <summary>
        /// The exception handlers are attached before the main window is built, so exceptions
        /// thrown while constructing it reach them.
        /// </summary>
        public static void OnStartup(StartupEventArgs e)
        {
            SubscriptionOnAppUnhandledExceptions();
            Logger.Log("App is starting", tag: "Unknown");
            new MainWindow().Show();
        }
        
        private static void SubscriptionOnAppUnhandledExceptions()
        {
            // Covers exceptions on the UI dispatcher, faulted tasks nobody observed, and unhandled
            // exceptions on any thread.
            System.Windows.Application.Current.DispatcherUnhandledException += App_DispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
            AppDomain.CurrentDomain.UnhandledException += OnCurrentDomainUnhandledException;
        }
        
        /// <summary>
        /// Clearing IsRunning is the stop signal for a running sync. The wait blocks this thread
        /// until CompletionSource completes, and a failure there is only logged so shutdown goes
        /// on. Kill runs last, after the log flush, and ends the process at once.
        /// </summary>
        public static void OnExit(ExitEventArgs e)
        {
            Logger.Log("App is going to exit", tag: "Unknown");
            try
            {
                if (SyncManager.IsRunning)
                {
                    SyncManager.IsRunning = false;
                    SyncManager.CompletionSource.Task.Wait();
                }
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
            }
            _logFileTarget?.Flush();
            _googleAnalyticsLogTarget?.Dispose();
            Process.GetCurrentProcess().Kill();
        }

        private static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Marked observed so the runtime does not escalate it; the report is sent without
            // waiting for the send to finish.
            e.SetObserved();
            Logger.Log(e.Exception);
            MicrosoftTeams
                .Send(CreatePayload(e.Exception),
                    "https://webhook.example/IncomingWebhook/WEBHOOK_PLACEHOLDER")
                .DoNotWait();
        }
        
        /// <summary>
        /// Only thrown Exception objects are reported. This event cannot stop the process from
        /// terminating.
        /// </summary>
        private static void OnCurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            if (args.ExceptionObject is Exception exception)
            {
                MicrosoftTeams
                    .Send(CreatePayload(exception),
                        "https://webhook.example/IncomingWebhook/WEBHOOK_PLACEHOLDER")
                    .DoNotWait();
                Logger.Log(exception);
            }
        }

        private static void App_DispatcherUnhandledException(object sender,
            DispatcherUnhandledExceptionEventArgs e)
        {
            // Handled = true keeps the application running after an exception on the UI thread.
            e.Handled = true;
            if (e.Exception != null)
            {
                MicrosoftTeams
                    .Send(CreatePayload(e.Exception),
                        "https://webhook.example/IncomingWebhook/WEBHOOK_PLACEHOLDER")
                    .DoNotWait();
                Logger.Log(e.Exception);
            }
        }
        
        /// <summary>
        /// The card's title is ex.Message. Its first section holds the App, OS and Device facts,
        /// and its second holds ex.ToString() with every line indented four spaces, so "at A\nat B"
        /// becomes "    at A\n    at B".
        /// </summary>
        public static MicrosoftTeamsPayload CreatePayload(Exception ex)
        {
            var msg = new MicrosoftTeamsPayload
            {
                Title = ex.Message
            };
            var section1 = new MessageSection
            {
            };
            section1.Facts.Add(new MessageFact() {Name = "App", Value = GetAppInfo()});
            section1.Facts.Add(new MessageFact() {Name = "OS", Value = GetOsInfo()});
            section1.Facts.Add(new MessageFact() {Name = "Device", Value = GetDeviceInfo()});
            msg.Sections.Add(section1);

            msg.Summary = "Exception";
            msg.ThemeColor = ExceptionColor;

            var section2 = new MessageSection
            {
                Text = "    " + ex.ToString().Replace("\n", "\n    ")
            };
            msg.Sections.Add(section2);
            return msg;
        }

        public static string GetAppInfo()
        {
            string beta = "";
            return
                $"{"9.6.8.0"}{beta}, {(int)(DateTime.UtcNow - _launchTime).TotalSeconds}s, {Environment.WorkingSet / 1024L / 1024L}MB usage, {Environment.MachineName}/{Environment.UserName}";
        }

        public static string GetOsInfo()
        {
            try
            {
                // Uses the Windows 10 version name, or the general OS name when that is null, and
                // appends x64 or x86 by OS bitness rather than process bitness. Any exception is
                // logged and a fixed string is returned, so a report can still be built.
                return (SystemInformer.GetWindows10VersionName() ??
                        SystemInformer.GetOperationSystemName())
                       + " " + (Environment.Is64BitOperatingSystem ? "x64" : "x86");
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
                return "Failed to get Device Info";
            }
        }

        public static string GetDeviceInfo()
        {
            try
            {
                // CPU name, core count, total RAM and GPU name on one line; a failure is logged
                // and replaced by a fixed string.
                return
                    $"{SystemInformer.CPU_Name} {Environment.ProcessorCount} cores {SystemInformer.Total_RAM_Size} {SystemInformer.GPU_Name}";
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
                return "Failed to get Device Info";
            }
        }
    }
}
