using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Stubs.Server;

namespace Velvotro.Tests.Stubs;

/// <summary>
/// Starts the stand-in for the vendor's servers (stubs/Server) once per test process, in this process on a
/// free loopback port, and routes the process's HTTP and HTTPS through it as a run does: the code under
/// test keeps its own vendor URLs.
///
/// Use: put <c>[Collection(StubServerCollection.Name)]</c> on the test class; take a
/// <c>StubServerFixture</c> in its constructor when the test needs <see cref="Address"/>, the stand-in's own
/// port, e.g. for its test-only routes (POST /_stub/purchases, GET /_stub/reports). Another collection may
/// list <c>ICollectionFixture&lt;StubServerFixture&gt;</c> too: all share one stand-in and one CA.
///
/// .NET takes the proxy from <see cref="HttpClient.DefaultProxy"/>, set here, and reads SSL_CERT_FILE once,
/// at the first TLS handshake of the process: no test may make an HTTPS call before the fixture is built.
/// Child processes inherit HTTPS_PROXY, HTTP_PROXY, NO_PROXY and SSL_CERT_FILE.
/// </summary>
public sealed class StubServerFixture
{
    private static readonly Lazy<Uri> Started = new(Start);

    /// <summary>http://127.0.0.1:PORT/, which requests reach directly.</summary>
    public Uri Address => Started.Value;

    public StubServerFixture() => _ = Started.Value;

    // OpenSSL reads SSL_CERT_FILE from the process's C environment, which Environment.SetEnvironmentVariable leaves alone.
    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    private static Uri Start()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var address = new Uri($"http://127.0.0.1:{port}/");
        var caFile = Path.Combine(Path.GetTempPath(), $"stubs-ca-{Environment.ProcessId}.pem");
        Environment.SetEnvironmentVariable("SSL_CERT_FILE", caFile);
        if (OperatingSystem.IsLinux())
            setenv("SSL_CERT_FILE", caFile, 1);
        Environment.SetEnvironmentVariable("HTTPS_PROXY", address.ToString());
        Environment.SetEnvironmentVariable("HTTP_PROXY", address.ToString());
        Environment.SetEnvironmentVariable("NO_PROXY", "localhost,127.0.0.1");
        HttpClient.DefaultProxy = new WebProxy(address, BypassOnLocal: true);
        AppDomain.CurrentDomain.ProcessExit += (_, _) => File.Delete(caFile);

        // The stand-in's own entry point, so that every route its Program maps is there.
        new Thread(() => typeof(StubHost).Assembly.EntryPoint!.Invoke(null, [new[] { "--port", port.ToString(), "--ca", caFile }]))
            { IsBackground = true }.Start();
        for (var tries = 0; ; tries++)
        {
            try
            {
                using var probe = new TcpClient();
                probe.Connect(IPAddress.Loopback, port);
                return address;
            }
            catch (SocketException) when (tries < 300)
            {
                Thread.Sleep(100);
            }
        }
    }
}

[CollectionDefinition(Name)]
public sealed class StubServerCollection : ICollectionFixture<StubServerFixture>
{
    public const string Name = "Stand-in servers";
}
