/*
 * Checks the messenger's delivery by message type, and the commands made by ViewModelBase.Make:
 * CanExecute tracking, parameter passing, and reporting of failed async work through
 * TaskPipe.UnhandledException.
 */
using Lunacy.Mvvm;
using Lunacy.Threading;

namespace Velvotro.Tests.Lunacy;

public class MvvmTests
{
    public record struct OpenPage(int Index);

    public record ClosePage(string Name);

    [Fact]
    public void MessengerDeliversByTypeUntilUnregistered()
    {
        var messenger = new Messenger();
        var pages = new List<int>();
        var closed = new List<string>();
        Action<OpenPage> onOpen = m => pages.Add(m.Index);
        // The handler is held in a variable so that the same delegate can be passed to Unregister.
        messenger.Register(this, onOpen);
        messenger.Register<ClosePage>(this, m => closed.Add(m.Name));

        messenger.Send(new OpenPage(1));
        messenger.Send(new ClosePage("icons"));
        messenger.Unregister(this, onOpen);
        // Only the OpenPage handler was removed, so this page is dropped while ClosePage delivery
        // is unaffected.
        messenger.Send(new OpenPage(2));

        Assert.Equal([1], pages);
        Assert.Equal(["icons"], closed);
    }

    [Fact]
    public void MadeCommandRunsAndTellsWhenItsCanExecuteChanges()
    {
        var allowed = false;
        var runs = 0;
        var command = ViewModelBase.Make(() => runs++, () => allowed);
        var changes = 0;
        command.CanExecuteChanged += (_, _) => changes++;

        Assert.False(command.CanExecute(null));
        // This first raise, with CanExecute still false, fires nothing. Only the raise after
        // allowed flips fires CanExecuteChanged, so changes ends at 1.
        command.TryRaiseCanExecuteChanged();
        allowed = true;
        command.TryRaiseCanExecuteChanged();
        Assert.True(command.CanExecute(null));
        command.Execute(null);

        Assert.Equal(1, changes);
        Assert.Equal(1, runs);
    }

    [Fact]
    public void MadeCommandsPassTheParameterAndReportAsyncFailures()
    {
        var sizes = new List<int>();
        ViewModelBase.Make<int>(sizes.Add).Execute(64);
        // A parameter that is not an int reaches the action as 0, as the final assert shows,
        // instead of throwing.
        ViewModelBase.Make<int>(sizes.Add).Execute("not a size");

        Exception? reported = null;
        EventHandler<Exception> onFailure = (_, e) => reported = e;
        TaskPipe.UnhandledException += onFailure;
        // The handler is attached only around this call. The faulted task's exception arrives
        // through the event, and Execute itself does not throw.
        ViewModelBase.Make(() => Task.FromException(new IOException("disk full"))).Execute(null);
        TaskPipe.UnhandledException -= onFailure;

        Assert.Equal([64, 0], sizes);
        Assert.Equal("disk full", reported?.Message);
    }
}
