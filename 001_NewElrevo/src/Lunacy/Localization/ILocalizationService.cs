namespace Lunacy.Localization;

/// <summary>
/// The program's texts in the user's language, by key.
/// </summary>
public interface ILocalizationService
{
    string GetString(LocalizationKey key);
}

public enum LocalizationKey
{
    AlreadyCheckingUpdates,
    AlreadyDownloadingUpdate,
    CantDownloadInstaller,
    ElrevoHasLatestVersion
}
