/*
 * JSON transfer objects for System.Text.Json. The JsonPropertyName attributes fix the camelCase
 * wire names, so renaming a C# property leaves the JSON unchanged.
 */
using System.Text.Json.Serialization;

namespace Velvotro.Icons.Common.Model
{
    public class MsTokenResponse
    {
        [JsonPropertyName("purchaseToken")]
        public string PurchaseToken { get; set; }

        [JsonPropertyName("collectionsToken")]
        public string CollectionsToken { get; set; }

        [JsonPropertyName("success")]
        public bool Success { get; set; }
    }

    public class RestoreMicrosoftLicenseRequest
    {
        /// <summary>
        /// The JSON name is "microsoftStoreId", while the property is spelled with "ID".
        /// </summary>
        [JsonPropertyName("microsoftStoreId")]
        public string MicrosoftStoreID { get; set; }
    }

    public class RestoreMicrosoftLicenseResponse
    {
        [JsonPropertyName("hasLicense")]
        public bool HasLicense { get; set; }

        [JsonPropertyName("success")]
        public bool Success { get; set; }

        [JsonPropertyName("error")]
        public string? Error { get; set; }
    }
}
