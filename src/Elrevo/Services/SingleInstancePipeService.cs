/*
 * Enforces a single running instance with a named mutex and signals the first instance through a
 * named pipe. CheckSingleInstance is called once at startup. The instance that owns the mutex
 * starts listening, and any later instance writes one line to the pipe and then exits the process.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace Elrevo.Services;

public static class SingleInstancePipeService
{
    private const string PipeName    = "ElrevoSingleInstancePipe";
    private const string MutexName   = "ElrevoSingleInstance";

    /// <summary>
    /// Held in a static field so the mutex handle stays alive for the whole life of the process.
    /// </summary>
    private static Mutex? _elrevoMutex;
    public static event EventHandler<string?> MessageReceived;

    
    public static void CheckSingleInstance()
    {
        _elrevoMutex = new Mutex(true, MutexName, out bool createdNew);
        if (createdNew)
        {
            Listen();
            return;
        }

        SendArgs();
        // Exits with code 0 even if sending failed, because SendArgs swallows every error.
        Environment.Exit(0);
    }

    private static void SendArgs()
    {
        try
        {
            using var pipeClient = new NamedPipeClientStream(PipeName);
            pipeClient.Connect();
            using var sw   = new StreamWriter(pipeClient);
            sw.WriteLine("Hello");
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// Runs as async void, so control returns to CheckSingleInstance at the first await. Each pass
    /// creates a new server stream, accepts one client, reads one line and raises MessageReceived
    /// with a null sender. Any exception ends the loop silently.
    /// </summary>
    private static async void Listen()
    {
        try
        {
            while (true)
            {
                using var pipeServer = new NamedPipeServerStream(PipeName);
                using var sr = new StreamReader(pipeServer);

                await pipeServer.WaitForConnectionAsync();
                string? text = await sr.ReadLineAsync();
                MessageReceived?.Invoke(null, text);
            }
        }
        catch
        {
            // ignored
        }
    }
}
