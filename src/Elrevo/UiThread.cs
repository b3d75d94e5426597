/*
 * Adapts the static DispatcherHelper to IDispatcherHelper so the container can hand it out, as
 * Ctor does to ObservableObject.
 */
using System;
using System.Threading.Tasks;
using Lunacy.Mvvm;

namespace Elrevo
{
    public class UiThread : IDispatcherHelper
    {
        public void Run(Action action) => DispatcherHelper.CheckBeginInvokeOnUI(action);
        public Task RunAsync(Action action) => DispatcherHelper.RunAsync(action);
        public Task RunAsync(Func<Task> action) => DispatcherHelper.RunAsync(action);
    }
}
