/*
 * Drives the licence service through a registration and then a failed login. Each outcome arrives
 * as a message on the shared Messenger.Default rather than as a return value. Received registers a
 * one-shot handler, triggers the request and waits for the first message of the expected type, so
 * the two steps run strictly in sequence against the stub server's licence routes.
 */
using Lunacy.Mvvm;
using Velvotro.Core;
using Velvotro.Core.Auth;
using Velvotro.Core.Enums;
using Velvotro.Core.Messages;
using Velvotro.Tests.Stubs;

namespace Velvotro.Tests.Libraries;

/// <summary>Velvotro.Core's LicenseService against the stand-in's licence server, which never grants a licence.</summary>
[Collection(StubServerCollection.Name)]
public class LicenseServiceTests(StubServerFixture server)
{
    /// <summary>
    /// Returns the first message of type T. The handler is registered before send() runs, so a
    /// message published synchronously inside send is not missed. The 20-second WaitAsync turns a
    /// server that never answers into a TimeoutException instead of a hang, and the finally block
    /// removes the handler in either case.
    /// </summary>
    private static async Task<T> Received<T>(Action send)
    {
        var received = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        var recipient = new object();
        Action<T> handler = message => received.TrySetResult(message);
        Messenger.Default.Register(recipient, handler);
        try
        {
            send();
            return await received.Task.WaitAsync(TimeSpan.FromSeconds(20));
        }
        finally
        {
            Messenger.Default.Unregister(recipient, handler);
        }
    }

    [Fact]
    public async Task SignedInAccountGetsNoLicenceAndAWrongPasswordIsRefused()
    {
        // Reading Address builds the stub server before the service makes its first HTTPS call, so
        // that call goes through the fixture's proxy.
        _ = server.Address;
        var service = new LicenseService();
        var email = $"{Guid.NewGuid():N}@example.com";

        var applied = await Received<LicenseAppliedMessage>(() => service.SendRegisterRequest("", email, "secret1"));

        Assert.Equal((email, null, false), (applied.UserLicenseInfo!.UserEmail, applied.UserLicenseInfo.ProductName, applied.Saved));
        Assert.True(Icons8Core.IsAuthentificated);
        Assert.True(Icons8Core.LicenseIsFree);
        Assert.False(service.CanUseExportType(FormatType.Svg, 64));
        Assert.False(service.CanUseExportType(FormatType.Png, 256));
        Assert.True(service.CanUseExportType(FormatType.Png, 64));

        var failed = await Received<LicenseResponceProcessingFailedMessage>(() => service.SendLoginRequest(email, "secret2"));

        Assert.StartsWith("Wrong email or password", failed.Message);
        Assert.Null(service.UserLicenseInfo);
    }
}
