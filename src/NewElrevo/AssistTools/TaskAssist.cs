/*
 * Extension methods that wrap awaited tasks. One pair shows a loading toast while the task runs.
 * The other pair catches any exception, passes it to ExceptionHandle and lets the caller continue.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Lunacy.Base;
using Lunacy.Logging;
using Lunacy.Notifications;

namespace NewElrevo.AssistTools;

public static class TaskAssist
{
    public static async Task<T> WithLoadingToast<T>(this Task<T> task, string message)
    {
        using var tokenSource = new CancellationTokenSource();

        // The toast receives the token before the await, and the token is cancelled once the task
        // completes.
        IoC.Get<IToastService>().Show(new LoadingToast(message, tokenSource.Token));

        var t = await task;

        tokenSource.Cancel();

        return t;
    }

    public static async Task WithLoadingToast(this Task task, string message)
    {
        using var tokenSource = new CancellationTokenSource();

        IoC.Get<IToastService>().Show(new LoadingToast(message, tokenSource.Token));
        await task;
        tokenSource.Cancel();
    }

    public static async Task<T> WithExceptionHandle<T>(this Task<T> task)
    {
        try
        {
            return await task;
        }
        catch (Exception e)
        {
            ExceptionHandle(e);
            // A failed task yields default(T), for example null for reference types or 0 for int,
            // so callers must check the result.
            return default;
        }
    }

    public static async Task WithExceptionHandle(this Task task)
    {
        try
        {
            await task;
        }
        catch (Exception e)
        {
            ExceptionHandle(e);
        }
    }

    private static void ExceptionHandle(Exception ex)
    {
        switch (ex)
        {
            // A 404 response, or a cancellation whose token was actually requested, is ignored
            // quietly; every other exception is logged.
            case HttpRequestException { StatusCode: HttpStatusCode.NotFound }:
            case TaskCanceledException { CancellationToken.IsCancellationRequested: true }:
                break;
            default:
                Logger.Log(ex);
                break;
        }
    }
}
