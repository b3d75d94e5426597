/*
 * Builds and starts the scheduled tasks: file cleanup once after 30 seconds, and icon sync after
 * five minutes, then every 12 hours.
 */
using System;

namespace Velvotro.AppTasks
{
    public class AppTasksManager
    {
        public AppTask[] Tasks { get; }

        public AppTasksManager()
        {
            double synMins = 5;
            Tasks = new AppTask[]{
                new DeleteUnusedFilesTask(TimeSpan.FromSeconds(30)),
                new RunIconsSyncTask(TimeSpan.FromMinutes(synMins), TimeSpan.FromHours(12)),
            };
        }
    }
}
