/*
 * Downloads a file over HTTP into memory and returns it as a read-only stream, trying once more
 * after a short pause when a response is judged unusable. GetAsync sends a fresh request on each
 * attempt, buffers the whole body, and asks FindProblem whether the status, size or content
 * disqualify it; only a null verdict ends the loop with a result. Each rejected attempt is logged
 * with a compact summary built by the two Describe overloads, and a rejection on the last attempt
 * becomes an HttpRequestException carrying the status code.
 */
using System;
using System.Buffers;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Lunacy.Base;
using Lunacy.Logging;
using Lunacy.Services;
using Logger = Lunacy.Logging.Logger;

namespace NewElrevo.ViewModels.Assets
{
    public static class AssetFileDownload
    {
        private static readonly TimeSpan RetryDelay = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// Total tries, the first one included; the attempt counter is compared with this to choose
        /// between waiting and throwing.
        /// </summary>
        private const int Attempts = 2;
        /// <summary>
        /// Upper bound on how many leading body bytes are hex-dumped into the failure log.
        /// </summary>
        private const int LoggedBytes = 12;

        public static async Task<Stream> GetAsync(string url, CancellationToken token)
        {
            var attempt = 1;
            Stream result;
            while (true)
            {
                // A new request message is built per attempt because an HttpRequestMessage cannot
                // be sent twice. Exceptions from sending or reading are not caught here, so only
                // responses rejected by FindProblem are retried.
                using (var request = new HttpRequestMessageBuilder(HttpMethod.Get, url).Build())
                using (var response = await IoC.Get<ICommonApiClient>().GetResponse(request, token))
                {
                    var data = await response.Content.ReadAsByteArrayAsync(token);
                    var problem = FindProblem(response, data);
                    if (problem == null)
                    {
                        // The stream wraps the buffered array, so it stays readable after the
                        // break leaves the using blocks and the response is disposed.
                        result = new MemoryStream(data, false);
                        break;
                    }
                    else
                    {
                        Logger.Log($"Download of {Describe(url)} failed on attempt {attempt} of {Attempts}: {problem}; " +
                            $"{Describe(response, data)}", LogStatus.Error, "Velvotro     ", LogLevel.Error);

                        if (attempt == Attempts)
                        {
                            throw new HttpRequestException(HttpRequestError.InvalidResponse,
                                $"The server did not return the file ({problem})", null, response.StatusCode);
                        }
                        // The wait honours the token, so cancelling during the pause ends the
                        // method with an exception instead of a second request.
                        await Task.Delay(RetryDelay, token);
                    }
                }

                attempt++;
            }
            return result;
        }

        /// <summary>
        /// Returns a short reason for a bad response, or null for a usable one. The checks run in
        /// order, so a 404 with an empty body reports "status 404", and a 200 whose body looks like
        /// HTML is still rejected.
        /// </summary>
        private static string FindProblem(HttpResponseMessage response, byte[] data)
        {
            if (!response.IsSuccessStatusCode)
            {
                return $"status {(int)response.StatusCode}";
            }
            if (data.Length == 0)
            {
                return "empty body";
            }
            if (CacheableResponse.LooksLikeHtml(response.Content.Headers.ContentType?.MediaType, data))
            {
                return "an HTML page instead of the file";
            }
            return null;
        }

        private static string Describe(string url)
        {
            // Keeps only host and path, dropping scheme, port, query and fragment; a string that
            // is not an absolute URI is logged as "the file".
            return Uri.TryCreate(url, UriKind.Absolute, out var absolute) ? absolute.Host + absolute.AbsolutePath : "the file";
        }

        private static string Describe(HttpResponseMessage response, byte[] data)
        {
            // Summarises status, media type ("-" if absent), length, the first bytes as hex (a
            // 3-byte body gives 6 hex digits) and the Server and CF-RAY header values joined by
            // commas, or "-" when a header is missing.
            return $"status {(int)response.StatusCode}, type {response.Content.Headers.ContentType?.MediaType ?? "-"}, {data.Length} bytes, " +
                $"first bytes {Convert.ToHexString(data.AsSpan(0, Math.Min(LoggedBytes, data.Length)))}, " +
                $"server {string.Join(',', response.Headers.TryGetValues("Server", out var server) ? server : new[] { "-" })}, " +
                $"cf-ray {string.Join(',', response.Headers.TryGetValues("CF-RAY", out var ray) ? ray : new[] { "-" })}";
        }
    }
}
