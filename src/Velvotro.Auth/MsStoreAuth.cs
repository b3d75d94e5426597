/*
 * Calls the payments backend about Microsoft Store purchases. One method asks the server to
 * restore a license by store ID. The other fetches a purchase token using a bearer token. Both log
 * any exception and return a failure value, so callers get a result instead of an exception.
 */
using Lunacy.Logging;
using System.Net.Http.Headers;
using System.Net.Http.Json;

namespace Velvotro.Auth;

public class MsStoreAuth
{
    public async Task<RestoreMicrosoftLicenseResponse> RestoreMicrosoftLicense(string token, string microsoftStoreID)
    {
        try
        {
            using HttpClient client = new();
            using var response = await client.PostAsJsonAsync($"https://api-icons.velvotro.com/siteApi/payments/microsoft/restoreLicense", new { microsoftStoreID });

            // The status code is not checked, so whatever JSON body the server returns is
            // deserialized as the result.
            return await response.Content.ReadFromJsonAsync<RestoreMicrosoftLicenseResponse>();
        }
        catch(Exception exception)
        {
            Logger.Log(exception);
            // Builds a failed result from two false flags and the exception message.
            return new RestoreMicrosoftLicenseResponse(false, false, exception.Message);
        } 
    }

    public async Task<string?> ReceiveMicrosoftToken(string token)
    {
        try
        {
            using HttpClient client = new();

            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            // GetFromJsonAsync throws on a non-success status, which the catch turns into null. A
            // null body also yields null.
            return (await client.GetFromJsonAsync<MsTokenResponse>($"https://api-icons.velvotro.com/siteApi/payments/microsoft/getToken"))?.PurchaseToken;
        }
        catch (Exception exception)
        {
            Logger.Log(exception);
            return null;
        }
    }
}
