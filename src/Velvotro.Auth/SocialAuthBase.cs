/*
 * Provides the loopback HTTP endpoint that social sign-in flows use to catch the browser's
 * redirect. A single static listener is shared by all instances. StartHttpListener replaces it,
 * and WaitForRequest waits up to one minute for one request and returns its query string. The
 * response writer or the timeout handler then stops the listener and clears the field. ExtractCode
 * turns the query string into a code or null.
 */
using Lunacy.Logging;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace Velvotro.Auth;

public abstract class SocialAuthBase
{
    private const string clientRedirectUri = "http://localhost:27096/";

    /// <summary>
    /// Page served to the browser: it asks the user to return to the app, tries to close the
    /// window, and refreshes elsewhere after ten seconds.
    /// </summary>
    private const string responseString = "\r\n<html>\r\n    <head><meta http-equiv='refresh' content='10;url=https://www.google.com'></head>\r\n    <body>Please return to the app.<script type='text/javascript'>window.close()</script></body>\r\n</html>";

    /// <summary>
    /// Static, so starting a flow on any subclass stops a listener that an earlier flow is still
    /// using.
    /// </summary>
    private static HttpListener? _http;

    protected void StartHttpListener()
    {
        // The old listener is stopped first so two listeners do not hold the same prefix.
        _http?.Stop();
        _http?.Close();
        _http = new HttpListener();
        _http.Prefixes.Add(clientRedirectUri);
        Logger.Log("Listening..", LogStatus.Info, "SocialAuth");
        _http.Start();
    }

    protected async Task<NameValueCollection?> WaitForRequest()
    {
        var oauthResponseWaitTask = _http.GetContextAsync();

        // The delay does not cancel GetContextAsync, so the request can still arrive after the
        // timeout.
        await Task.WhenAny(oauthResponseWaitTask, Task.Delay(TimeSpan.FromMinutes(1)));

        if (!oauthResponseWaitTask.IsCompleted)
        {
            // Not awaited: the pending request is left to tear the listener down whenever it
            // completes or faults.
            StillHandleResponse(oauthResponseWaitTask, _http);

            throw new TimeoutException();
        }

        var context = oauthResponseWaitTask.Result;
        var queryString = context.Request.QueryString;

        // Runs without being awaited; the query string was captured before the response is
        // disposed.
        WriteResponse(context);

        return queryString;
    }

    private static async void StillHandleResponse(Task oauthResponseWaitTask, HttpListener http)
    {
        try
        {
            await oauthResponseWaitTask;
            http?.Stop();
            http?.Close();
            // Clears the field only if no newer listener has replaced this one since.
            if (_http == http)
            {
                _http = null;
            }
        }
        catch { }
    }

    private static async void WriteResponse(HttpListenerContext context)
    {
        try
        {
            using (var response = context.Response)
            {
                var buffer = Encoding.UTF8.GetBytes(responseString);
                response.ContentLength64 = buffer.Length;

                await using var responseOutput = response.OutputStream;
                await responseOutput.WriteAsync(buffer);
            }

            // After the page is sent, the code waits one second and then stops whatever listener
            // the shared field holds at that moment.
            await Task.Delay(1000);

            _http?.Stop();
            _http?.Close();
            _http = null;

            Console.WriteLine("HTTP server stopped.");
        }
        catch (Exception exception)
        {
            Logger.Log(exception);
        }
    }

    protected string? ExtractCode(NameValueCollection queryString)
    {
        // Error is checked first, so a query holding both error and code yields null. A code such
        // as "a%2Fb" is returned as "a/b".
        if (queryString.Get("error") != null)
        {
            Logger.Log($"OAuth authorization error: {queryString.Get("error")}.", LogStatus.Error, "SocialAuth");
            return null;
        }

        if (queryString.Get("code") == null)
        {
            Logger.Log($"Malformed authorization response. " + queryString, LogStatus.Error, "SocialAuth");
            return null;
        }

        var code = queryString.Get("code");
        Logger.Log("Authorization code received.", LogStatus.Success, "SocialAuth");

        return Uri.UnescapeDataString(code);
    }
}
