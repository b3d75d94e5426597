/*
 * Groups web addresses for help, support, forum, app, profile data, privacy policy and license
 * pages.
 */
namespace NewElrevo.ViewModels;

public static class ElrevoUrls
{
    /// <summary>
    /// Because these are const, their values are compiled into every calling assembly, so changing
    /// one means rebuilding those callers.
    /// </summary>
    public const string FaqUrl = "https://help.vendor.example/en/collections/design-software-apps-ai";
    public const string SupportUrl = "https://vendor.example/contact";
    public const string WinForumUrl = "https://community.vendor.example/c/windows/6";
    public const string AppUrl = "https://vendor.example/app/windows";
    public const string Icons8ProfileDataUrl = "https://vendor.example/profile/summary/userdata";
    public const string PrivacyPolicyUrl = "https://vendor.example/privacy-policy";
    public const string LicenseUrl = "https://vendor.example/license";
}
