/*
 * Builds the fixed set of scheduled tasks at construction. The only task is an icon sync that
 * first runs five minutes after creation and then every twelve hours.
 */
using System;

namespace Elrevo.AppTasks
{
    public class AppTasksManager
    {
        public AppTask[] Tasks { get; }

        public AppTasksManager()
        {
            var syncScheduleMinutes = 5;

            Tasks = new AppTask[]
            {
                new RunIconsSyncTask
                    (TimeSpan.FromMinutes(syncScheduleMinutes), TimeSpan.FromHours(12))
            };
        }
    }
}
