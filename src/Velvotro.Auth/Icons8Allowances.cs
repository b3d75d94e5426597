/*
 * Groups fixed name strings into three static lists. The fields can't be reassigned, but their
 * array elements remain writable.
 */
namespace Velvotro.Auth
{
    public static class Icons8Allowances
    {
        public static readonly string[] Assets =
        {
            "icon",
            "photo",
            "illustration"
        };

        public static readonly string[] AI =
        {
            "bgRemover",
            "upscaler"
        };

        public static readonly string[] PersonalCloud =
        {
            "lunacyCloud"
        };
    }
}
