/*
 * A scheduled task that, when SyncManager.IsRun() returns true, runs a SyncManager over
 * IconsApp.Repo. For the duration it raises the about view model's IsSyncInProgress flag on the
 * dispatcher, and a finally block clears the flag even if the sync throws.
 */
using Velvotro.Sync;
using Lunacy.Logging;
using Elrevo.ViewModels.OptionsPanel;
using System;
using Velvotro.Core.Extensions;
using Lunacy.Base;

namespace Elrevo.AppTasks
{
    public class RunIconsSyncTask : AppTask
    {
        public override string Name => "Run sync";

        public RunIconsSyncTask(TimeSpan waiting, TimeSpan period)
            : base(null, waiting, period)
        {
        }

        /// <summary>
        /// Being async void, this returns to AppTask's callback at the first await, so the base
        /// class's completion log and catch cover only the part before the sync is awaited.
        /// </summary>
        public override async void Execution(object parameter)
        {
            if (SyncManager.IsRun())
            {
                Logger.Log("Run", LogStatus.Starting, "Sync");

                // The flag update is queued to the dispatcher and not awaited, so the sync starts
                // without waiting for the UI to change.
                DispatcherHelper.RunAsync(() => { IoC.Get<AboutViewModel>().IsSyncInProgress = true; }).DoNotWait();

                try
                {
                    await new SyncManager(IconsApp.Repo).Run();
                }
                finally
                {
                    DispatcherHelper.RunAsync(() => { IoC.Get<AboutViewModel>().IsSyncInProgress = false; })
                        .DoNotWait();
                }
            }
        }
    }
}
