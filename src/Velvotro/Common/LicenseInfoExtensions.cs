/*
 * Null-tolerant license checks: null info means not signed in, and null info or a null ProductName
 * means the free license.
 */
using Lunacy.Icons.Model;

namespace Velvotro.Common
{
    public static class LicenseInfoExtensions
    {
        public static bool IsAuthentificated(this UserLicenseInfo userLicenseInfo)
        {
            return userLicenseInfo != null;
        }

        public static bool IsFreeLicense(this UserLicenseInfo userLicenseInfo)
        {
            return userLicenseInfo?.ProductName == null;
        }

        public static bool IsPaidLicense(this UserLicenseInfo userLicenseInfo)
        {
            // So null info is never a paid license.
            return !userLicenseInfo.IsFreeLicense();
        }
    }
}
