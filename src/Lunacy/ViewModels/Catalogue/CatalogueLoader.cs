using System.Text.Json.Serialization.Metadata;
using Lunacy.DTO;

namespace Lunacy.ViewModels;

/// <summary>
/// A catalogue list fetched a portion at a time from one URL; two loaders of the same URL load the same
/// list (ToString gives it).
/// </summary>
public abstract class CatalogueLoader<T> : ILoader
{
    private Task<int> _countAll;

    protected CatalogueLoader(int portion)
    {
        Portion = portion;
    }

    public int Offset { get; private set; }

    public int Portion { get; }

    public bool IsLoadComplete { get; private set; }

    /// <summary>
    /// How many records the whole list holds, asked of the server on first use.
    /// </summary>
    public Task<int> FetchCountAllTask => _countAll ??= FetchCountAll();

    /// <summary>
    /// The list's URL, with its own query and without "offset" and "amount".
    /// </summary>
    protected abstract string ListUrl { get; }

    protected abstract JsonTypeInfo<DocsResponse<T>> TypeInfo { get; }

    public async Task<ILoaderElement[]> Fetch(CancellationToken token)
    {
        var page = await FetchPage(Offset, Portion, token);
        Offset += page.Docs.Length;
        IsLoadComplete = page.Docs.Length == 0 || Offset >= page.Total;
        OnTotal(page.Total);
        return ToElements(page.Docs);
    }

    public override string ToString() => ListUrl;

    protected virtual Task<DocsResponse<T>> FetchPage(int offset, int amount, CancellationToken token) =>
        CatalogueApi.Get($"{ListUrl}&offset={offset}&amount={amount}", TypeInfo, token);

    protected virtual async Task<int> FetchCountAll() => (await FetchPage(0, 0, CancellationToken.None)).Total;

    /// <summary>
    /// The total that a fetched portion reported.
    /// </summary>
    protected virtual void OnTotal(int total)
    {
    }

    protected abstract ILoaderElement[] ToElements(T[] docs);
}
