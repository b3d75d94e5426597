/*
 * Keeps the current user license in memory, loads it from a JSON file in the roaming application
 * data folder, saves it there, and refreshes it from the server. Login, registration and the
 * Microsoft, GitHub, Google and Facebook sign-in flows send web requests whose replies land in
 * OnEndLicenseRequest. That callback parses the XML with ProcessLicense, checks its RSA signature,
 * stores the result in _license, writes the file and broadcasts messages when the license changed.
 * Initialize loads the saved license and starts the server refresh. The export checks read the
 * same _license field, together with the store service and static core flags.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;
using Velvotro.Core.Enums;
using Velvotro.Core.Interfaces;
using Velvotro.Core.Messages;
using Velvotro.Icons.Common.Enums;
using Velvotro.Icons.Common.Model;
using Velvotro.Auth;
using Lunacy.Logging;
using Lunacy.Mvvm;
using LogLevel = Lunacy.Logging.LogLevel;
using LogStatus = Lunacy.Logging.LogStatus;
using MsTokenResponse = Velvotro.Icons.Common.Model.MsTokenResponse;
using RestoreMicrosoftLicenseResponse = Velvotro.Icons.Common.Model.RestoreMicrosoftLicenseResponse;

namespace Velvotro.Core.Auth;

public sealed class LicenseService : ILicenseService
{
    /// <summary>
    /// Captured once when the service is constructed; LicenseActive compares expiry against this
    /// fixed moment rather than the live clock.
    /// </summary>
    private readonly DateTime Now = DateTime.Now;
    private const string LicenseFileName = "license.json";

    // Minimum png size (in pixels) that will be available in paid version
    private const int MinPngPaidSize = 128;

    // Latest known in-memory, parsed response
    private volatile License? _license;
    private IStoreService? _storeService;
    /// <summary>
    /// Resolved from the IoC container on first use and cached in _storeService afterwards.
    /// </summary>
    private IStoreService StoreService => _storeService ??= IoC.Get<IStoreService>();

    /// <summary>
    /// Null until a license is loaded or received, and again after Logout.
    /// </summary>
    public string? LicenseHash => _license?.Hash;

    public string? LicenseToken => _license?.Token;

    /// <summary>
    /// UpdateLicenseInfo needs _license to be set, and here it is called only after a saved license
    /// was found.
    /// </summary>
    public async Task Initialize()
    {
        License? savedLicense = null;
        try
        {
            // Reads and verifies the file on a thread-pool thread; any exception is logged below
            // and treated like a missing file, so nothing is sent to the server.
            savedLicense = await Task.Run(LoadLicense).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Logger.Log(ex, "License");
        }

        if (savedLicense == null)
        {
            return;
        }

        // Don't save it to file since it was loaded from file...
        _license = savedLicense;

        // But send the message so license can be applied in UI
        NotifyNewLicenseApplied(true);

        // Get latest data from server.
        UpdateLicenseInfo();
    }

    //-----------------------------------------------------------------------
    // Upgrade/Renew checker
    //-----------------------------------------------------------------------
    public void UpdateLicenseInfo()
    {
        // A license without a Hash has nothing to identify the user to the server, so no request
        // is sent.
        if (string.IsNullOrEmpty(_license!.Hash))
        {
            return;
        }

        // The response is handled in OnEndLicenseRequest
        try
        {
            var request = (HttpWebRequest)WebRequest.Create(Icons8Core.Urls.ApiInfoUrl + "?hash=" + _license.Hash);
            request.Method = "GET";
            request.Headers["caller"] = "icons8winapp";
            // BeginGetResponse returns at once and the reply is parsed on a callback thread, so
            // this method finishes before _license is updated.
            request.BeginGetResponse(OnEndLicenseRequest, request);

            Logger.Log("Sent license validation request", LogStatus.Ok, "License");
        }
        // ReSharper disable once CatchAllClause
        catch (Exception e)
        {
            Logger.Log(e, "License");
        }
    }

    //-----------------------------------------------------------------------
    // Microsoft auth
    //-----------------------------------------------------------------------
    public async Task AuthorizeWithMicrosoft()
    {
        try
        {
            // Launch runs the Microsoft sign-in and uses WindowActivate to bring the main window
            // forward; a null token is reported as a failure with the generic message.
            var accessToken = await new MicrosoftAuth().Launch(WindowActivate);

            if (accessToken == null)
            {
                AuthFailNotify();
                return;
            }

            var request = (HttpWebRequest)WebRequest.Create(Icons8Core.Urls.MsAuthUrl);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.Timeout = 5000;
            request.Headers["charset"] = "UTF-8";
            request.Headers["caller"] = "icons8winapp";
            request.Headers["Authorization"] = "Bearer " + accessToken;
            // The reply is parsed by the same callback as login, so this endpoint must answer with
            // the same XML license format.
            request.BeginGetResponse(OnEndLicenseRequest, request);
        }
        catch (Exception ex)
        {
            AuthFailNotify(ex);
        }
    }

    /// <summary>
    /// Whatever the cause, the UI gets the fixed text "No connection"; the exception, when present,
    /// only goes to the log.
    /// </summary>
    private void AuthFailNotify(Exception? ex = null)
    {
        if (ex != null)
        {
            Logger.Log(ex, "License");
        }

        // Send failure message to hide all labels
        Messenger.Default.Send(new LicenseResponceProcessingFailedMessage("No connection"));
    }

    //-----------------------------------------------------------------------
    // GitHub auth
    //-----------------------------------------------------------------------
    public async Task AuthorizeWithGitHub()
    {
        try
        {
            var code = await new GitHubAuth().Launch(WindowActivate);

            if (code == null)
            {
                AuthFailNotify();
                return;
            }

            // The authorization code from the browser flow is forwarded unchanged for the server
            // to exchange.
            await ContinueSocialAuth("https://api.pictoshop.example/api/auth/login/github/", code);
        }
        catch (Exception ex)
        {
            AuthFailNotify(ex);
        }
    }

    //-----------------------------------------------------------------------
    // Google auth
    //-----------------------------------------------------------------------
    public async Task AuthorizeWithGoogle()
    {
        try
        {
            var code = await new GoogleAuth().Launch(WindowActivate);

            if (code == null)
            {
                AuthFailNotify();
                return;
            }

            await ContinueSocialAuth("https://api.pictoshop.example/api/auth/login/google/", code);
        }
        catch (Exception ex)
        {
            AuthFailNotify(ex);
        }
    }

    //-----------------------------------------------------------------------
    // Facebook auth
    //-----------------------------------------------------------------------
    public async Task AuthorizeWithFacebook()
    {
        try
        {
            var code = await new FacebookAuth().Launch(WindowActivate);
            if (code == null)
            {
                // Unlike the GitHub and Google flows, a missing code here sends a different text
                // and does not go through AuthFailNotify.
                Messenger.Default.Send(new LicenseResponceProcessingFailedMessage("Failed to get token"));
                return;
            }

            await ContinueSocialAuth("https://api.pictoshop.example/api/auth/login/facebook/", code);
        }
        catch (Exception ex)
        {
            AuthFailNotify(ex);
        }
    }

    //-----------------------------------------------------------------------
    // Common function for continueing Google, GitHub and Facebook auth
    //-----------------------------------------------------------------------
    private async Task ContinueSocialAuth(string authUrl, string code)
    {
        // The request stream is written synchronously, so connection failures surface here as
        // exceptions and are caught by the calling Authorize method.
        var request = (HttpWebRequest)WebRequest.Create(authUrl);
        request.Method = "POST";
        request.ContentType = "application/json";
        request.Timeout = 5000;
        request.Headers["charset"] = "UTF-8";
        request.Headers["caller"] = "icons8winapp";

        // For code abc this yields the body {"code": "abc"}.
        var postData = "{\"code\": \"" + code + "\"}";
        var postBytes = Encoding.UTF8.GetBytes(postData);
        using (var stream = request.GetRequestStream())
        {
            // Write the request parameters into the request
            stream.Write(postBytes, 0, postBytes.Length);
        }

        // Replies from all three providers are handled by OnEndLicenseRequest, the same as login.
        request.BeginGetResponse(OnEndLicenseRequest, request);
    }

    //-----------------------------------------------------------------------
    // Bring main window to foreground
    //-----------------------------------------------------------------------
    private static void WindowActivate()
    {
        Messenger.Default.Send(new BringMainWindowToForegroundMessage());
    }

    //-----------------------------------------------------------------------
    // Handle web exception message (send LicenseResponceProcessingFailedMessage message)
    //-----------------------------------------------------------------------
    private void HandleWebException(WebException exception)
    {
        try
        {
            // Expects an XML body with an error element under the root; a missing body, non-XML
            // text or a missing element lands in the empty catch, and the generic message below is
            // sent instead.
            using (var stream = exception.Response.GetResponseStream())
            {
                var errorMessage = XDocument.Load(stream).Root.Element("error").Value;
                Messenger.Default.Send(new LicenseResponceProcessingFailedMessage(errorMessage));
                // Returning here skips both the log entry and the generic message.
                return;
            }
        }
        // ReSharper disable once EmptyGeneralCatchClause
        catch
        {
            // Ignore errors and skip to default message
        }

        Logger.Log(exception, "License");
        Messenger.Default.Send(
            new LicenseResponceProcessingFailedMessage("No internet connection"));
    }

    /// <summary>
    /// Blocks until the server answers or the 60-second timeout expires. Only a WebException is
    /// caught: it is reported through HandleWebException and returned as a response with HasLicense
    /// and Success false. Other exceptions reach the caller.
    /// </summary>
    public RestoreMicrosoftLicenseResponse RestoreMicrosoftLicense(string token, string microsoftStoreID)
    {
        try
        {
            var request =
                (HttpWebRequest)WebRequest.Create("https://payments.pictoshop.example/siteApi/payments/microsoft/restoreLicense");
            request.Method = "POST";
            request.Timeout = 60000;
            request.ContentType = "application/json";
            request.Headers["charset"] = "UTF-8";
            request.Headers["Authorization"] = "Bearer " + token;

            // Disposing the writer flushes and closes the request stream, which has to happen
            // before GetResponse sends the request.
            using (var writer = new StreamWriter(request.GetRequestStream()))
            {
                var data = JsonSerializer.Serialize(new RestoreMicrosoftLicenseRequest()
                    { MicrosoftStoreID = microsoftStoreID });
                writer.Write(data);
            }

            using (var reader = new StreamReader(request.GetResponse().GetResponseStream()))
            {
                var responce = JsonSerializer.Deserialize<RestoreMicrosoftLicenseResponse>(reader.ReadToEnd());
                return responce;
            }
        }
        catch (WebException exception)
        {
            HandleWebException(exception);
            return new RestoreMicrosoftLicenseResponse()
                { HasLicense = false, Success = false, Error = exception.Message };
        }
    }

    /// <summary>
    /// Returns the purchase token from the JSON reply, or null after a WebException has been
    /// reported through HandleWebException.
    /// </summary>
    public string? ReceiveMicrosoftToken(string token)
    {
        try
        {
            var request =
                (HttpWebRequest)WebRequest.Create("https://payments.pictoshop.example/siteApi/payments/microsoft/getToken");
            request.Method = "GET";
            request.Timeout = 60000;
            request.ContentType = "application/x-www-form-urlencoded";
            request.Headers["charset"] = "UTF-8";
            request.Headers["Authorization"] = "Bearer " + token;

            using (var reader = new StreamReader(request.GetResponse().GetResponseStream()))
            {
                var responce = JsonSerializer.Deserialize<MsTokenResponse>(reader.ReadToEnd());
                return responce.PurchaseToken;
            }
        }
        catch (WebException exception)
        {
            HandleWebException(exception);
            return null;
        }
    }

    //-----------------------------------------------------------------------
    // Register
    //-----------------------------------------------------------------------
    public void SendRegisterRequest(string name, string email, string password)
    {
        try
        {
            // Registration waits synchronously for the server, then continues straight into a
            // login with the same credentials, whose reply is handled asynchronously.
            var request = (HttpWebRequest)WebRequest.Create(Icons8Core.Urls.ApiRegisterUrl);
            request.Method = "POST";
            request.Timeout = 10000;
            request.ContentType = "application/x-www-form-urlencoded";
            request.Headers["charset"] = "UTF-8";
            request.Headers["caller"] = "icons8winapp";

            using (var postStream = request.GetRequestStream())
            {
                var postData = "email=" + Uri.EscapeDataString(email) + "&password=" + Uri.EscapeDataString(password);
                var postBytes = Encoding.UTF8.GetBytes(postData);
                // Write the request parameters into the request
                postStream.Write(postBytes, 0, postBytes.Length);
            }

            // The response is read only for its status: an error status throws WebException, which
            // skips the login below.
            request.GetResponse();

            SendLoginRequest(email, password);

            Logger.Log("Sent registration request", LogStatus.Ok, "License");
        }
        catch (WebException ex)
        {
            HandleWebException(ex);
        }
    }

    //-----------------------------------------------------------------------
    // Login
    //-----------------------------------------------------------------------
    public void SendLoginRequest(string email, string password)
    {
        // Only failures while opening or writing the request are caught here and shown as "No
        // internet connection"; server replies, including error replies, arrive in
        // OnEndLicenseRequest.
        try
        {
            var request = (HttpWebRequest)WebRequest.Create(Icons8Core.Urls.ApiLoginUrl);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.Timeout = 5000;
            request.Headers["charset"] = "UTF-8";
            request.Headers["caller"] = "icons8winapp";

            using (var postStream = request.GetRequestStream())
            {
                var postData = "email=" + Uri.EscapeDataString(email) + "&password=" + Uri.EscapeDataString(password);
                var postBytes = Encoding.UTF8.GetBytes(postData);
                // Write the request parameters into the request
                postStream.Write(postBytes, 0, postBytes.Length);
            }

            request.BeginGetResponse(OnEndLicenseRequest, request);

            Logger.Log("Sent login request", LogStatus.Ok, "License");
        }
        catch (Exception ex)
        {
            Logger.Log(ex, "License");
            Messenger.Default.Send(
                new LicenseResponceProcessingFailedMessage("No internet connection"));
        }
    }

    /// <summary>
    /// A WebException keeps the previous license. An error reply from the server (the
    /// AggregateException from ProcessLicense) or any other failure clears it. So an unreachable
    /// server does not sign the user out, but a rejected or unreadable reply does.
    /// </summary>
    private void OnEndLicenseRequest(IAsyncResult asyncResult)
    {
        // Save previous license for comparison
        var previousLicense = _license;

        try
        {
            using (var response = ((HttpWebRequest)asyncResult.AsyncState).EndGetResponse(asyncResult))
            using (var stream = response.GetResponseStream())
            {
                if (stream == null)
                {
                    // Empty response received
                    throw new Exception("Failed to send license request: responce is empty");
                }

                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    var responceText = reader.ReadToEnd();

                    // Save license and parse it
                    _license = ProcessLicense(responceText);
                    // The file is written only after ProcessLicense succeeded, including the
                    // signature check, so a failed reply never overwrites the saved copy; a write
                    // error lands in the last catch and clears the license.
                    SaveLicense(_license);
                    Logger.Log("Processed license response", LogStatus.Ok, "License");
                }
            }
        }
        catch (WebException exception)
        {
            Logger.Log(exception, "License");
            Messenger.Default.Send(new LicenseResponceProcessingFailedMessage(exception.Message));
        }
        catch (AggregateException exception)
        {
            _license = null;
            Logger.Log(exception, "License");
            Messenger.Default.Send(new LicenseResponceProcessingFailedMessage(exception.Message));
        }
        catch (Exception exception)
        {
            _license = null;
            Logger.Log(exception, "License");
            Messenger.Default.Send(new LicenseResponceProcessingFailedMessage());
        }

        // Notify UI if license changed
        if ((previousLicense == null && _license != null)
            || (previousLicense != null && _license == null)
            || (previousLicense != null && _license != null
                && JsonSerializer.Serialize(previousLicense) != JsonSerializer.Serialize(_license)))
        {
            // The license counts as changed when it appears, disappears or its JSON form differs,
            // for example a renewal that only moves the expiry; an identical refresh sends no
            // messages.
            NotifyNewLicenseApplied();
            // Each change also starts a purchase restore on a thread-pool thread, using a store
            // service resolved directly from the container.
            Task.Run(() => IoC.Get<IStoreService>().RestorePurchasesIfNeeded());
        }

        // to let the legacy code that needs it work
        Icons8Core.License = _license;
    }

    /// <summary>
    /// Starts from an object whose nested parts all exist, so later reads of nested properties work
    /// when optional nodes are absent. A profile node is required and the license node is optional.
    /// An error node becomes an AggregateException carrying the error text, while a missing
    /// profile, an unparsable date or a bad signature throw plain exceptions.
    /// </summary>
    private static License ProcessLicense(string data)
    {
        var license = new License
        {
            UserInfo = new UserInfo(),
            LicenseInfo = new LicenseInfo
            {
                ProductInfo = new ProductInfo(),
                UpgradeInfo = new UpgradeInfo
                {
                    NewIcons = new NewIcons
                    {
                        NewIconsByPlatforms = new System.Collections.Generic.List<NewIconsByPlatform>()
                    }
                }
            }
        };

        var doc = XDocument.Parse(data);
        if (doc.Root == null)
        {
            throw new Exception("Failed to process login responce: wrong responce content");
        }

        // Error?
        var errorNode = doc.Root.XPathSelectElement("//velvotro/error");
        if (errorNode != null)
        {
            var innerException = new Exception("Failed to process login responce. Code: '" + GetAttrValue(errorNode, "code") + "', Message: '" + errorNode.Value + "'");
            throw new AggregateException(errorNode.Value, innerException);
        }

        var userProfile = doc.Root.XPathSelectElement("//velvotro/result/profile");
        var userLicense = doc.Root.XPathSelectElement("//velvotro/result/licenses/license");

        // Necessary node: User
        if (userProfile == null)
        {
            throw new Exception("Failed to process login responce: wrong responce content");
        }

        // Token and login come from direct children of result; when login is missing or empty, the
        // hash attribute of result/info is used instead.
        license.Token = GetNodeValue(doc.Root.XPathSelectElement("//velvotro/result"), "authToken");
        license.Hash = GetNodeValue(doc.Root.XPathSelectElement("//velvotro/result"), "login");
        if (string.IsNullOrEmpty(license.Hash))
        {
            license.Hash = GetAttrValue(doc.Root.XPathSelectElement("//velvotro/result/info"), "hash");
        }

        // A missing or non-numeric id leaves UserInfo.Id at its default.
        if (int.TryParse(GetNodeValue(userProfile, "id"), out var id))
        {
            license.UserInfo.Id = id;
        }

        license.UserInfo.Name = GetNodeValue(userProfile, "name");
        license.UserInfo.Email = GetNodeValue(userProfile, "email");

        // Optional node: License
        if (userLicense == null)
        {
            // Without a license node the result has no signature and no features, which
            // LoadLicense later accepts because FeaturesStr is empty.
            return license;
        }

        license.LicenseInfo.Name = GetAttrValue(userLicense, "name");
        license.LicenseInfo.Email = GetNodeValue(userLicense, "email");
        license.LicenseInfo.ProductInfo.CodeName = GetNodeValue(userLicense, "product");
        license.LicenseInfo.ProductInfo.Name = GetAttrValue(userLicense.XPathSelectElement("product"), "name");
        license.LicenseInfo.ProductInfo.Cost = GetAttrValue(userLicense.XPathSelectElement("product"), "cost");
        license.LicenseInfo.ProductInfo.Currency = GetAttrValue(userLicense.XPathSelectElement("product"), "currency");
        license.LicenseInfo.PurchasedStr = GetNodeValue(userLicense, "purchased");
        // DateTime.Parse uses the current culture and throws on text it cannot read, which rejects
        // the whole reply.
        license.LicenseInfo.Purchased = string.IsNullOrEmpty(license.LicenseInfo.PurchasedStr)
            ? DateTime.MinValue
            : DateTime.Parse(license.LicenseInfo.PurchasedStr);
        license.LicenseInfo.ExpiresStr = GetNodeValue(userLicense, "expiry");
        license.LicenseInfo.Expires = string.IsNullOrEmpty(license.LicenseInfo.ExpiresStr)
            ? DateTime.MinValue
            : DateTime.Parse(license.LicenseInfo.ExpiresStr);

        // FeaturesStr joins the raw nolink, vector and updates values in that order. With values
        // 1, 0 and 1 it becomes 101 and only NoLink and Updates are set. A missing value adds
        // nothing, which shortens the string. The string is part of the signed text.
        string featuresStr = string.Empty;

        string featureNoLinkValue = GetNodeValue(userLicense, "//features/nolink");
        featuresStr += featureNoLinkValue;
        if (featureNoLinkValue == "1")
        {
            license.LicenseInfo.Features |= LicenseFeature.NoLink;
        }

        string featureVectorValue = GetNodeValue(userLicense, "//features/vector");
        featuresStr += featureVectorValue;
        if (featureVectorValue == "1")
        {
            license.LicenseInfo.Features |= LicenseFeature.VectorFormats;
        }

        string featureUpdatesValue = GetNodeValue(userLicense, "//features/updates");
        featuresStr += featureUpdatesValue;
        if (featureUpdatesValue == "1")
        {
            license.LicenseInfo.Features |= LicenseFeature.Updates;
        }

        license.LicenseInfo.FeaturesStr = featuresStr;
        license.LicenseInfo.DownloadCode = GetNodeValue(userLicense, "download-code");
        license.LicenseInfo.Signature = GetNodeValue(userLicense, "signature");

        // A missing or non-numeric total leaves TotalIcons at its default; per-platform counts
        // that fail to parse are stored as 0.
        if (int.TryParse(GetAttrValue(userLicense.XPathSelectElement("//upgrade/new-icons"), "total"), out var total))
        {
            license.LicenseInfo.UpgradeInfo.NewIcons.TotalIcons = total;
        }

        foreach (var node in userLicense.XPathSelectElements("//upgrade/new-icons/platform"))
        {
            var name = GetAttrValue(node, "name");
            var icons = int.TryParse(node.Value, out var i) ? i : 0;
            license.LicenseInfo.UpgradeInfo.NewIcons.NewIconsByPlatforms.Add(new NewIconsByPlatform { Platform = name, TotalIcons = icons });
        }

        // The flag is true only for the attribute value 1; UserLicenseInfo also requires the
        // matching URL to be non-empty.
        license.LicenseInfo.UpgradeInfo.IsUpgradeAvaliable =
            GetAttrValue(userLicense.XPathSelectElement("//upgrade/upgrade"), "available") == "1";
        license.LicenseInfo.UpgradeInfo.UpgradeUrl =
            GetAttrValue(userLicense.XPathSelectElement("//upgrade/upgrade"), "url");
        license.LicenseInfo.UpgradeInfo.IsRenewAvaliable =
            GetAttrValue(userLicense.XPathSelectElement("//upgrade/renew"), "available") == "1";
        license.LicenseInfo.UpgradeInfo.RenewUrl = GetAttrValue(userLicense.XPathSelectElement("//upgrade/renew"), "url");

        // Runs after every signed field has been read, because the signed text combines Email,
        // DownloadCode, FeaturesStr and ExpiresStr.
        if (!CheckSignature(license.LicenseInfo))
        {
            throw new Exception("Failed to process login responce: wrong signature");
        }

        // Publishes the parsed license to the static core property before the caller stores it in
        // _license.
        Icons8Core.License = license;

        return license;
    }

    /// <summary>
    /// Returns null when the element or the match is missing; the name is evaluated as an XPath
    /// expression relative to the element.
    /// </summary>
    private static string? GetNodeValue(XNode? element, string elementName)
    {
        return element?.XPathSelectElement(elementName)?.Value;
    }

    private static string? GetAttrValue(XElement? element, string attrName)
    {
        return element?.Attribute(attrName)?.Value;
    }

    /// <summary>
    /// Verifies an RSA signature with SHA-1 over the UTF-8 bytes of four fields joined without
    /// separators, using the embedded PEM public key read through BouncyCastle. A null field adds
    /// nothing to the text. A missing or non-Base64 Signature throws instead of returning false.
    /// </summary>
    private static bool CheckSignature(LicenseInfo licenseInfo)
    {
        const string publicKey
            = "-----BEGIN PUBLIC KEY-----\r\n" +
              "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAqjridmxmD7t92igu8fl/\r\n" +
              "rioESJBuUPb38N4obMxs0e5oDkGHUxsJVYXNTjztZV5DlJrQHhGxLF5uiKdmxFwY\r\n" +
              "CmQsAs191Rpy+iZiiKfheKGBOBfKcfRfv9rbLiOzZwneX2c6/zZfAe49RlIM0yUK\r\n" +
              "zWQaegz8zL5A3Qlbuf6l+P3HSseLtjH9TldYoJE5ULKawdzD03ut0BQSzVXtrlDw\r\n" +
              "SLvHXMLdKY/jMQdIdwbMcE2qwHLetI4zx9aHfPGmjqWasPOVqCIi37b9o2A0GKf0\r\n" +
              "u0YxSH/MG5PViTEfs+Cs2a+Kk1qmPGsZi//SqQ1+jKutwDJQnCl9o89WAMd9wo1N\r\n" +
              "8QIDAQAB\r\n" +
              "-----END PUBLIC KEY-----";

        var data = licenseInfo.Email
                   + licenseInfo.DownloadCode
                   + licenseInfo.FeaturesStr
                   + licenseInfo.ExpiresStr;

        var dataBytes = Encoding.UTF8.GetBytes(data);

        var sigBytes = Convert.FromBase64String(licenseInfo.Signature);

        using var ms = new MemoryStream(Encoding.UTF8.GetBytes(publicKey));
        using var sr = new StreamReader(ms);
        var rsaParameters = (Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters)new Org.BouncyCastle.OpenSsl.PemReader(
            sr).ReadObject();

        var sig = Org.BouncyCastle.Security.SignerUtilities.GetSigner("SHA-1withRSA");
        sig.Init(false, rsaParameters);
        sig.BlockUpdate(dataBytes, 0, dataBytes.Length);
        return sig.VerifySignature(sigBytes);
    }

    /// <summary>
    /// Returns null when the file is missing, has no LicenseInfo or fails the signature check; JSON
    /// errors and an invalid Signature throw and are logged by Initialize.
    /// </summary>
    private static async Task<License?> LoadLicense()
    {
        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                "Elrevo",
                                "Data",
                                LicenseFileName);
        if (!File.Exists(path))
        {
            return null;
        }

        await using var fs = File.OpenRead(path);
        var result = await JsonSerializer.DeserializeAsync<License>(fs);

        if (result?.LicenseInfo == null)
        {
            return null;
        }

        // no license info in the body --- no need to check the signature,
        // but no features can be granted without a signed license either
        if (string.IsNullOrEmpty(result.LicenseInfo.FeaturesStr))
        {
            // Any features stored in the file are dropped, so an unsigned license grants nothing.
            result.LicenseInfo.Features = default;
            Icons8Core.License = result;
            return result;
        }

        if (!CheckSignature(result.LicenseInfo))
        {
            return null;
        }

        // Features and expiry date are derived from the signed values
        ApplySignedValues(result.LicenseInfo);

        Icons8Core.License = result;
        return result;
    }

    /// <summary>
    /// The expiry date and feature flags stored in the JSON are not used as they are: both are
    /// rebuilt from ExpiresStr and FeaturesStr, which the signature covers.
    /// </summary>
    private static void ApplySignedValues(LicenseInfo licenseInfo)
    {
        licenseInfo.Expires = string.IsNullOrEmpty(licenseInfo.ExpiresStr)
            ? DateTime.MinValue
            : DateTime.Parse(licenseInfo.ExpiresStr);

        var featuresStr = licenseInfo.FeaturesStr ?? string.Empty;
        // Anything other than exactly three characters grants no features; 101 sets NoLink and
        // Updates, and 011 sets VectorFormats and Updates.
        if (featuresStr.Length != 3)
        {
            licenseInfo.Features = default;
            return;
        }

        licenseInfo.Features = default;
        if (featuresStr[0] == '1')
        {
            licenseInfo.Features |= LicenseFeature.NoLink;
        }

        if (featuresStr[1] == '1')
        {
            licenseInfo.Features |= LicenseFeature.VectorFormats;
        }

        if (featuresStr[2] == '1')
        {
            licenseInfo.Features |= LicenseFeature.Updates;
        }
    }

    /// <summary>
    /// Writes license.json in the same folder LoadLicense reads, creating the folder first; IO
    /// errors propagate to OnEndLicenseRequest, which then clears the license.
    /// </summary>
    private static void SaveLicense(License license)
    {
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Elrevo",
                                  "Data");
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }

        var json = JsonSerializer.Serialize(license);
        var licensePath = Path.Combine(folder, LicenseFileName);
        File.WriteAllText(licensePath, json);

        Logger.Log($"Saved license. File: '{licensePath}'", LogStatus.Ok, "License");
        Icons8Core.License = license;
    }

    /// <summary>
    /// Initialize passes true because the license came from the file; the server callback and
    /// Logout pass false. A license without a product name, or no license at all, is announced as
    /// disabled.
    /// </summary>
    private void NotifyNewLicenseApplied(bool saved = false)
    {
        var userLicense = UserLicenseInfo;
        Messenger.Default.Send(new LicenseAppliedMessage(userLicense, saved));
        // in case of changed license - notify UI
        if (userLicense?.ProductName == null)
        {
            Messenger.Default.Send(new LicenseDisabledMessage());
        }
        else
        {
            Messenger.Default.Send(new LicenseEnabledMessage());
        }
    }

    //-----------------------------------------------------------------------
    // Logout
    //-----------------------------------------------------------------------
    public void Logout()
    {
        // The in-memory license is cleared first, so the user is signed out even if deleting the
        // file fails.
        _license = null;

        try
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Elrevo",
                                      "Data");
            var licensePath = Path.Combine(folder, LicenseFileName);
            if (!File.Exists(licensePath))
            {
                return;
            }

            File.Delete(licensePath);
            Logger.Log("Deleted license file", LogStatus.Ok, "License");
        }
        // ReSharper disable once CatchAllClause
        catch (Exception e)
        {
            Logger.Log(e, "License");
        }

        // in case of changed license - notify UI
        Icons8Core.License = null;
        NotifyNewLicenseApplied();
    }

    /// <summary>
    /// For example, 2 and 64 are free, while 3 through 8 and 128 and above need a license.
    /// </summary>
    public bool IsFreeSize(int size)
    {
        // Free png sizes: below 3 and from 9 up to MinPngPaidSize (exclusive)
        return size < 3 || size > 8 && size < MinPngPaidSize;
    }

    /// <summary>
    /// Check if current license allows exporting icons in desired format.
    /// </summary>
    /// <param name="exportType">Export type</param>
    /// <param name="size">Icon size</param>
    /// <returns></returns>
    public bool CanUseExportType(FormatType exportType, int size)
    {
        // An active UWP license from the static core allows every format and size.
        if (Icons8Core.IsUwpLicenseActive)
        {
            return true;
        }

        switch (exportType)
        {
            case FormatType.Png:
            case FormatType.Ico:
                // Raster formats are allowed at free sizes, or at any size with the NoLink
                // feature; expiry is not checked here.
                return IsFreeSize(size) || _license is { LicenseInfo: { } licenseInfo } &&
                    licenseInfo.Features.HasFlag(LicenseFeature.NoLink);
            case FormatType.Svg:
            case FormatType.Eps:
            case FormatType.Pdf:
            case FormatType.Xaml:
                // Vector formats need the VectorFormats feature; any other format type is refused
                // unless the UWP license is active.
                return _license is { LicenseInfo: { } vectorLicenseInfo } &&
                    vectorLicenseInfo.Features.HasFlag(LicenseFeature.VectorFormats);
            default:
                return false;
        }
    }

    /// <summary>
    /// Checks run in order and the first that passes allows the export: sample icon; free size or
    /// active license for PNG and ICO; UWP license; active license; free category; then a purchase
    /// of this icon id in an active store.
    /// </summary>
    public bool IsIconExportable(Icon icon, FormatType exportType, int size)
    {
        // if it's a sample - any licensing checks are bypassed
        if (icon.Platform == IconStyleType.Sample)
        {
            return true;
        }

        switch (exportType)
        {
            case FormatType.Png:
            case FormatType.Ico:
                if (IsFreeSize(size) || LicenseActive)
                {
                    return true;
                }
                break;
        }

        if (Icons8Core.IsUwpLicenseActive)
        {
            return true;
        }

        if (LicenseActive)
        {
            return true;
        }

        if (Icons8Core.IsFreeCategory(icon.Category))
        {
            return true;
        }

        if (StoreService.IsActive && StoreService.PurchasedIconsList.Count > 0
                                  && StoreService.PurchasedIconsList.Any(x => x == icon.Id))
        {
            return true;
        }

        return false;
    }


    /// <summary>
    /// Requires the VectorFormats feature and an expiry at or after Now; a missing expiry parses to
    /// DateTime.MinValue and is never active.
    /// </summary>
    private bool LicenseActive => _license is { LicenseInfo: { } licenseInfo }
                                  && licenseInfo.Features.HasFlag(LicenseFeature.VectorFormats)
                                  && licenseInfo.Expires >= Now;

    /// <summary>
    /// Builds a fresh snapshot on each read, or returns null without a license; upgrade and renew
    /// are offered only when both the flag and its URL are present.
    /// </summary>
    public Lunacy.Icons.Model.UserLicenseInfo? UserLicenseInfo
    {
        get
        {
            if (_license == null)
            {
                return null;
            }

            return new Lunacy.Icons.Model.UserLicenseInfo
            {
                UserId = _license.UserInfo.Id,
                UserEmail = _license.UserInfo.Email,
                UserName = _license.UserInfo.Name,
                ProductCodeName = _license.LicenseInfo.ProductInfo.CodeName,
                ProductName = _license.LicenseInfo.ProductInfo.Name,
                ProductCost = _license.LicenseInfo.ProductInfo.Cost,
                ProductCurrency = _license.LicenseInfo.ProductInfo.Currency,

                Expires = _license.LicenseInfo.Expires,
                Purchased = _license.LicenseInfo.Purchased,

                IsUpgradeAvaliable = _license.LicenseInfo.UpgradeInfo.IsUpgradeAvaliable
                                     && !string.IsNullOrEmpty(_license.LicenseInfo.UpgradeInfo.UpgradeUrl),

                IsRenewAvaliable = _license.LicenseInfo.UpgradeInfo.IsRenewAvaliable
                                   && !string.IsNullOrEmpty(_license.LicenseInfo.UpgradeInfo.RenewUrl),

                TotalNewIcons = _license.LicenseInfo.UpgradeInfo.NewIcons.TotalIcons
            };
        }
    }
}
