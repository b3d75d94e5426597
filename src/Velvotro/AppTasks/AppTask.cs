/*
 * Runs a subclass's work on a thread-pool timer that the constructor starts; each tick calls
 * Execution with the constructor's parameter and logs the start, the duration or the caught
 * exception.
 */
using Velvotro.Core;
using System;
using System.Diagnostics;
using System.Threading;

namespace Velvotro.AppTasks
{
    public abstract class AppTask
    {
        private Timer _timer;

        public AppTask(object parameter, TimeSpan waiting, TimeSpan period)
        {
            // Durations are passed as whole milliseconds; InfiniteTimeSpan converts to -1, so that
            // period runs the task only once.
            _timer = new Timer(Callback, parameter, (int)waiting.TotalMilliseconds, (int)period.TotalMilliseconds);
        }

        private void Callback(object parameter)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                AppCore.Log.Debug("Started task " + Name);
                Execution(parameter);
                AppCore.Log.Debug($"Task [{Name}] completed after {stopwatch.Elapsed}");
            }
            catch (Exception ex)
            {
                AppCore.Log.Error(ex, "Failed to execution a task " + Name);
            }
        }

        public abstract string Name { get; }

        public abstract void Execution(object parameter);
    }
}
