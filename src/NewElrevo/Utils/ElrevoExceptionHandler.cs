using System;
using System.Threading.Tasks;
using Lunacy.Base;
using Lunacy.CI.DTO;
using Lunacy.Events;
using Lunacy.Gdf;
using Lunacy.Gdf.Abstract;
using Lunacy.IO;
using Lunacy.Logging;
using Lunacy.Threading;

namespace NewElrevo.Utils;

public static class ElrevoExceptionHandler
{
    public static FileLogTarget LogTarget { get; set; }

    public static void Subscribe()
    {
        AppDomain.CurrentDomain.UnhandledException += Domain_UnhandledException;
        TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        TaskPipe.UnhandledException += TaskPipeOnUnhandledException;
    }

    private static void TaskPipeOnUnhandledException(object sender, Exception e)
    {
        HandleException(e);
    }

    private static void Domain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        var ex = (Exception)e.ExceptionObject;
#if DEBUG
        System.Diagnostics.Debugger.Break();
#endif
        HandleException(ex);
    }

    private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
    {
        if (e.Observed) 
            return; // The task has observed the exception during a synchronous wait

        Exception ex = e.Exception;

        if (ex is AggregateException ae)
        {
            // WebSocket and HttpListenerRequest bugs:
            // https://github.com/dotnet/runtime/issues/27985
            // https://github.com/dotnet/corefx/issues/26034#issuecomment-410126367

            if (ae.InnerExceptions != null && ae.InnerExceptions.Count > 0)
            {
                if (ae.InnerExceptions[0] is System.Net.Sockets.SocketException { ErrorCode: 89 })
                    return;

                if (ae.InnerExceptions[0] is System.IO.IOException {InnerException: ObjectDisposedException or System.Net.Sockets.SocketException})
                    return;
            }
        }
#if DEBUG
        System.Diagnostics.Debugger.Break();
#endif
        e.SetObserved();
        HandleException(ex);
    }
        
    private static void HandleException(Exception ex)
    {
        // fixes glew_context is empty issue on windows 10 with nvidia cards #52712
        // will restart whole application :(
        Logger.Log(ex);
        LogTarget?.Flush();
        if (ex is Avalonia.OpenGL.OpenGlException && ex.Message.Contains("CONTEXT_LOST"))
        {
            Restart();
        }
            
        MsTeamsWebHook.Send("https://webhook.example/YOUR_BUG_REPORT_WEBHOOK_URL", 
            ex.Message, ex.ToString(), GetDeviceInfo());
    }
    
    private static void Restart()
    {
        IoC.Get<ILaunchService>().OpenFileAsync(PathsHelper.ApplicationPath);
    }

    public static void HandleInitCrash(Exception ex)
    {
#if DEBUG
        System.Diagnostics.Debugger.Break();
#endif
        BasicAnalytics.Default.Exception(ex);
        MsTeamsWebHook.Send("https://webhook.example/YOUR_BUG_REPORT_WEBHOOK_URL", 
            "App init Fail", ex.ToString(), GetDeviceInfo());
        
        (Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.Shutdown(0);
    }

    private static (string, string)[] GetDeviceInfo()
    {
        var info = new System.Collections.Generic.List<(string, string)>();
        info.Add(("App",
            $"{IoC.Get<IAppUpdateService>().AppVersion} ({IoC.Get<IEnvironmentService>().AppVariant}), {(int)(DateTime.UtcNow - Core.LaunchTime).TotalSeconds}s, {StringUtils.GetBytesReadable(System.Environment.WorkingSet)} usage, {System.Environment.MachineName}/{System.Environment.UserName}"));
        info.Add(("OS",
            $"{IoC.Get<IEnvironmentService>().OsName} {System.Runtime.InteropServices.RuntimeInformation.OSArchitecture}: {System.Runtime.InteropServices.RuntimeInformation.OSDescription}"));
        info.Add(("Device", $"{System.Environment.ProcessorCount} cores"));
        return info.ToArray();
    }
}
