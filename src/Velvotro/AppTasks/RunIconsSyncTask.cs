/*
 * On each timer tick, runs a fresh SyncManager over IconsService.Repo, but only when
 * SyncManager.IsRun() returns true; AppTask catches and logs any exception.
 */
using System;
using Velvotro.Core;
using Velvotro.Services;
using Velvotro.Sync;

namespace Velvotro.AppTasks
{
    public class RunIconsSyncTask : AppTask
    {
        public override string Name => "Run sync";

        public RunIconsSyncTask(TimeSpan waiting, TimeSpan period) : base(null, waiting, period)
        {
        }

        public override void Execution(object parameter)
        {
            if (SyncManager.IsRun())
            {
                AppCore.Log.Debug("Run");
                new SyncManager(IconsService.Repo).Run();
            }
        }
    }
}
