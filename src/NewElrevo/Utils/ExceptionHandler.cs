/*
 * Routes unhandled exceptions from the app domain, the task scheduler and the task pipe into one
 * handler. That handler logs the exception, flushes the file log and posts a report to a webhook.
 * Subscribe wires the three sources, and flushing only happens once LogTarget is assigned. A lost
 * OpenGL context also relaunches the application executable. HandleInitCrash is a separate path
 * for startup failures: it reports the failure and then kills the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Avalonia.OpenGL;
using Lunacy.Base;
using Lunacy.Gdf.Abstract;
using Lunacy.IO;
using Lunacy.Logging;
using Lunacy.Threading;

namespace NewElrevo.Utils;

public static class ExceptionHandler
{
    public static FileLogTarget? LogTarget { get; set; }

    private static void SaveLog()
    {
        LogTarget?.Flush();
    }

    public static void Subscribe()
    {
        AppDomain.CurrentDomain.UnhandledException += Domain_UnhandledException;
        TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        TaskPipe.UnhandledException += TaskPipeOnUnhandledException;
    }

    private static void TaskPipeOnUnhandledException(object? sender, Exception e)
    {
        HandleException(e);
    }

    private static void Domain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        var ex = (Exception)e.ExceptionObject;
        if (Debugger.IsAttached)
            Debugger.Break();
        HandleException(ex);
    }

    private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
    {
        // Exceptions that other code already observed are left alone.
        if (e.Observed)
            return;

        var ex = e.Exception;

        // Two shapes of first inner exception are dropped silently: the socket error code checked
        // below, and an IOException wrapping a disposed object or socket error. These are not
        // marked observed, logged or reported.
        if (ex is AggregateException a)
        {
            if (a.InnerExceptions != null && a.InnerExceptions.Count > 0)
            {
                if (a.InnerExceptions[0] is SocketException socketException && socketException.ErrorCode == 89)
                    return;
                if (a.InnerExceptions[0] is IOException { InnerException: ObjectDisposedException or SocketException })
                    return;
            }
        }

        if (Debugger.IsAttached)
            Debugger.Break();
        // Marking the exception observed stops the runtime's unobserved-task-exception escalation
        // for it.
        e.SetObserved();
        HandleException(ex);
    }

    private static readonly MicrosoftTeamsPayloadCreator MicrosoftTeamsPayloadCreator = new();

    private static void HandleException(Exception ex)
    {
        Logger.Log(ex);
        SaveLog();

        // Restart only launches a new instance; this process keeps running, and the report below
        // is still sent.
        if (ex is OpenGlException && ex.Message.Contains("CONTEXT_LOST"))
        {
            Restart();
        }

        // Fire-and-forget: the send is not awaited, so HandleException returns before delivery
        // finishes.
        MicrosoftTeams.Send(MicrosoftTeamsPayloadCreator.Create(ex.Message, ex.ToString()),
            MicrosoftTeamsPayloadCreator.ElrevoXWebHookUrl).DoNotWait();
    }

    private static void Restart()
    {
        IoC.Get<ILaunchService>().OpenFileAsync(PathsHelper.ApplicationPath);
    }

    /// <summary>
    /// Being async void, callers cannot await it. The analytics call runs first, and the process is
    /// killed only after the awaited report send completes.
    /// </summary>
    public static async void HandleInitCrash(Exception ex)
    {
        if (Debugger.IsAttached)
            Debugger.Break();
        GoogleAnalytics.Default.Exception(ex, true);

        await MicrosoftTeams.Send(MicrosoftTeamsPayloadCreator.Create("App init Fail", ex.ToString()),
            MicrosoftTeamsPayloadCreator.ElrevoXWebHookUrl);

        Process.GetCurrentProcess().Kill();
    }
}
