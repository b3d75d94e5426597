/*
 * Data classes for a license. A License bundles a token, a hash, user details and license details.
 * The string and typed forms of dates and features (ExpiresStr/Expires, FeaturesStr/Features) are
 * separate properties, and nothing here keeps them in step. UpgradeInfo and NewIcons carry upgrade
 * and renewal flags and links, plus new-icon counts per platform.
 */
using System.Collections.Generic;

namespace Velvotro.Icons.Common.Model
{
    public sealed class License
    {
        public string Token { get; set; }
        public string Hash { get; set; }
        public UserInfo UserInfo { get; set; }
        public LicenseInfo LicenseInfo { get; set; }
    }

    public sealed class UserInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }

    /// <summary>
    /// Bit flags that combine: NoLink | Updates is 1 + 4 = 5. A byte leaves room for eight flags.
    /// </summary>
    [System.Flags]
    public enum LicenseFeature : byte
    {
        None = 0,
        NoLink = 1 << 0,
        Vector = 1 << 1,
        Updates = 1 << 2,
        /// <summary>
        /// An alias with the same bit as Vector, so setting either one sets both.
        /// </summary>
        VectorFormats = Vector
    }

    public sealed class LicenseInfo
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public ProductInfo ProductInfo { get; set; }
        public string ExpiresStr { get; set; }
        public System.DateTime Expires { get; set; }
        public string PurchasedStr { get; set; }
        public System.DateTime Purchased { get; set; }
        public string FeaturesStr { get; set; }
        public LicenseFeature Features { get; set; }

        public UpgradeInfo UpgradeInfo { get; set; }
        public string DownloadCode { get; set; }
        public string Signature { get; set; }
    }

    public sealed class ProductInfo
    {
        public string CodeName { get; set; }
        public string Name { get; set; }
        public string Cost { get; set; }
        public string Currency { get; set; }
    }

    public sealed class UpgradeInfo
    {
        public NewIcons NewIcons { get; set; }
        public bool IsUpgradeAvaliable { get; set; }
        public string UpgradeUrl { get; set; }
        public bool IsRenewAvaliable { get; set; }
        public string RenewUrl { get; set; }
    }

    public sealed class NewIcons
    {
        public int TotalIcons { get; set; }
        public ICollection<NewIconsByPlatform> NewIconsByPlatforms { get; set; }
    }

    public sealed class NewIconsByPlatform
    {
        /// <summary>
        /// A platform string, not an IconStyleType.
        /// </summary>
        public string Platform { get; set; }
        public int TotalIcons { get; set; }
    }
}
