/*
 * Runs a subclass's Execution on a recurring thread-pool timer. The constructor starts the timer
 * with a first delay and a repeat period. Each tick logs the start, calls Execution with the
 * parameter given to the constructor, and then logs either the elapsed time or any exception that
 * Execution throws synchronously.
 */
using Lunacy.Logging;
using System;
using System.Diagnostics;
using System.Threading;

namespace Elrevo.AppTasks
{
    public abstract class AppTask
    {
        /// <summary>
        /// Kept in a field so the timer stays referenced for as long as the task object lives.
        /// </summary>
        private Timer _timer;

        public abstract string Name { get; }
        public abstract void Execution(object parameter);

        public AppTask(object parameter, TimeSpan waiting, TimeSpan period)
        {
            // Delays are converted to whole milliseconds, e.g. five minutes gives 300000 and
            // twelve hours gives 43200000. The timer starts counting as soon as this base
            // constructor runs, before the subclass constructor body.
            _timer = new Timer(Callback, parameter, (int)waiting.TotalMilliseconds, (int)period.TotalMilliseconds);
        }

        private void Callback(object parameter)
        {
            var stopwatch = Stopwatch.StartNew();

            try
            {
                Logger.Log("Started task " + Name, LogStatus.Starting);
                Execution(parameter);
                Logger.Log("Task [" + Name + "] completed after " + stopwatch.Elapsed, LogStatus.Success);
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }
    }
}
