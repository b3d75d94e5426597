/*
 * Export format and size choices, held as strings in a positional record.
 */
namespace NewElrevo.Settings;

public record ExportSettings(string IconFormat, string IllustrationFormat, string IllustrationSizeIndex, string PhotoSizeIndex, string IconSize)
{
    /// <summary>
    /// One shared instance, with every setting left null.
    /// </summary>
    public static ExportSettings Default { get; } = new ExportSettings(null, null, null, null, null);
}
