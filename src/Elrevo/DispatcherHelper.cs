/*
 * Runs delegates on the UI thread whose dispatcher Initialize captures. Each call runs the
 * delegate inline when already on that thread; otherwise it queues the delegate with BeginInvoke,
 * and RunAsync returns the queued operation's task. Initialize must run first, on the UI thread,
 * because every other method reads _dispatcher without a null check.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Elrevo
{
    public static class DispatcherHelper
    {
        static Dispatcher _dispatcher;

        public static void Initialize()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
        }

        public static void CheckBeginInvokeOnUI(Action action)
        {
            if (action == null)
                return;
            if (_dispatcher.CheckAccess())
            {
                action();
                return;
            }
            _dispatcher.BeginInvoke(action);
        }

        public static Task RunAsync(Action action)
        {
            if (_dispatcher.CheckAccess())
            {
                action();
                return Task.CompletedTask;
            }
            return _dispatcher.BeginInvoke(action).Task;
        }

        public static Task RunAsync(Func<Task> action)
        {
            if (_dispatcher.CheckAccess())
            {
                return action();
            }
            return _dispatcher.BeginInvoke(action).Task;
        }
    }
}
