namespace Lunacy.Base;

public static class EnumerableExtensions
{
    /// <summary>
    /// Lazy; only the element type changes to non-nullable.
    /// </summary>
    public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T?> source) where T : class => source.Where(x => x is not null)!;
}
