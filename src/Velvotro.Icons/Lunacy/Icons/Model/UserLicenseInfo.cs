/*
 * A plain record of one user's license: user identity, product name and price held as strings,
 * purchase and expiry times, upgrade and renew flags, and a count of new icons, with no logic of
 * its own.
 */
using System;

namespace Lunacy.Icons.Model
{
    public sealed class UserLicenseInfo
    {
        public int UserId { get; set; }
        public string? UserEmail { get; set; }
        public string? UserName { get; set; }
        public string? ProductCodeName { get; set; }
        public string? ProductName { get; set; }
        public string? ProductCost { get; set; }
        public string? ProductCurrency { get; set; }
        public DateTime Purchased { get; set; }
        public DateTime Expires { get; set; }
        public bool IsUpgradeAvaliable { get; set; }
        public bool IsRenewAvaliable { get; set; }
        public int TotalNewIcons { get; set; }
    }
}
