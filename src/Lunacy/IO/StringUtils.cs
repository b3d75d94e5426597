namespace Lunacy.IO;

public static class StringUtils
{
    private static readonly string[] Units = ["B", "KB", "MB", "GB", "TB"];

    /// <summary>
    /// A byte count in the largest unit that keeps it at 1 or more, e.g. 1536 gives "1.5 KB".
    /// </summary>
    public static string GetBytesReadable(long bytes)
    {
        double value = bytes;
        var unit = 0;
        while (Math.Abs(value) >= 1024 && unit < Units.Length - 1)
        {
            value /= 1024;
            unit++;
        }

        return $"{value:0.#} {Units[unit]}";
    }
}
