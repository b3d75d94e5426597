// A stand-in for the vendor's servers (not their code): the icon collections of each signed-in account, in memory.
using System.Collections.Concurrent;

namespace Stubs.Server;

/// <summary>
/// The collections API that Elrevo's SyncService and NewElrevo's collections client call, under
/// /siteApi/icons/collections, for the account of the Bearer token (401 without one). A collection holds
/// catalogue icons (added by id) and the account's own SVGs (added by text, ids "u…"); the icons of an
/// account's collections are downloaded as SVG or as PNG at a size and colour from /siteApi/icons/user-icons/.
/// The default and downloaded collections are neither renamed nor deleted.
/// </summary>
public static class CollectionsRoutes
{
    private const string Host = "www.vendor.example";
    private const string Api = "/siteApi/icons/collections";

    /// <summary>How many of its newest icons a collection carries in the list unless "iconsAmount" says.</summary>
    private const int PreviewIcons = 7;

    public record IconRequest(string? Name, string? Id, string? Svg);

    public record CreateRequest(string? Name, string? Description, bool IsDefault, bool IsDownloaded, IconRequest[]? Icons);

    /// <summary>A new name (none: kept); for an icon also a place, 1 the first (0: kept).</summary>
    public record UpdateRequest(string? Name, int Position);

    private sealed class Collection
    {
        public required string Id;
        public required string Name;
        public string Description = "";
        public bool IsDefault, IsDownloaded, IsShared;
        public long UpdatedAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        public readonly List<Entry> Icons = [];
    }

    /// <summary>An icon of a collection: a catalogue icon, or the account's own SVG.</summary>
    private sealed class Entry
    {
        public required string Id;
        public required string Name;
        public string? Svg;
        public CatalogueRoutes.Icon? Icon;
    }

    private static readonly ConcurrentDictionary<string, List<Collection>> ByAccount = new();
    private static int _lastId;

    public static void MapCollectionsRoutes(this WebApplication app)
    {
        app.MapGet(Api, (HttpRequest request, string? search, bool? svg, bool? userSvgs, int? iconsAmount, bool? formats, bool? shared) =>
            Signed(request, collections =>
            {
                var found = collections.Where(p => (string.IsNullOrEmpty(search) || p.Name.Contains(search, StringComparison.OrdinalIgnoreCase)) && (shared != true || p.IsShared));
                return CatalogueRoutes.Page(request, found.Select(p => Doc(p, p.Icons.TakeLast(iconsAmount is > 0 ? iconsAmount.Value : PreviewIcons), svg, userSvgs, formats)).ToArray());
            })).RequireHost(Host);

        app.MapPut(Api, (HttpRequest request, CreateRequest body) => Signed(request, collections =>
        {
            if (string.IsNullOrWhiteSpace(body.Name))
                return Results.BadRequest();
            var collection = new Collection
            {
                Id = $"c{Interlocked.Increment(ref _lastId)}", Name = body.Name, Description = body.Description ?? "",
                IsDefault = body.IsDefault, IsDownloaded = body.IsDownloaded
            };
            Add(collection, body.Icons ?? []);
            collections.Insert(0, collection);
            return Results.Json(Doc(collection, collection.Icons, false, false, true));
        })).RequireHost(Host);

        app.MapGet(Api + "/{id}", (HttpRequest request, string id, bool? svg, bool? userSvgs, bool? icons, bool? formats) =>
            InCollection(request, id, collection => Results.Json(Doc(collection, icons == false ? null : collection.Icons, svg, userSvgs, formats)))).RequireHost(Host);

        app.MapPost(Api + "/{id}", (HttpRequest request, string id, UpdateRequest body) => InCollection(request, id, collection =>
        {
            if (collection.IsDefault || collection.IsDownloaded || string.IsNullOrWhiteSpace(body.Name))
                return Results.StatusCode(403);
            collection.Name = body.Name;
            return Done(collection);
        })).RequireHost(Host);

        app.MapDelete(Api + "/{id}", (HttpRequest request, string id) => Signed(request, collections =>
        {
            if (collections.FirstOrDefault(p => p.Id == id) is not { } collection)
                return Results.NotFound();
            if (collection.IsDefault || collection.IsDownloaded)
                return Results.StatusCode(403);
            collections.Remove(collection);
            return Results.Json(new { success = true });
        })).RequireHost(Host);

        app.MapPost(Api + "/share/{id}", (HttpRequest request, string id) => InCollection(request, id, collection =>
        {
            collection.IsShared = true;
            return Done(collection);
        })).RequireHost(Host);

        app.MapPut(Api + "/{id}/icons", (HttpRequest request, string id, IconRequest[] body) => InCollection(request, id, collection =>
        {
            var added = Add(collection, body);
            collection.UpdatedAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            return Results.Json(new { icons = added.Select(p => Info(p, false, false, true)) });
        })).RequireHost(Host);

        app.MapPost(Api + "/{id}/icons/{iconId}", (HttpRequest request, string id, string iconId, UpdateRequest body) => InCollection(request, id, collection =>
        {
            if (collection.Icons.FirstOrDefault(p => p.Id == iconId) is not { } entry)
                return Results.NotFound();
            if (!string.IsNullOrWhiteSpace(body.Name))
                entry.Name = body.Name;
            if (body.Position > 0)
            {
                collection.Icons.Remove(entry);
                collection.Icons.Insert(Math.Min(body.Position - 1, collection.Icons.Count), entry);
            }
            return Done(collection);
        })).RequireHost(Host);

        app.MapDelete(Api + "/{id}/icons/{iconId}", (HttpRequest request, string id, string iconId) => InCollection(request, id, collection =>
            collection.Icons.RemoveAll(p => p.Id == iconId) > 0 ? Done(collection) : Results.NotFound())).RequireHost(Host);

        app.MapGet("/siteApi/icons/user-icons/{iconId}.svg", (HttpRequest request, string iconId) =>
            OwnIcon(request, iconId, svg => Results.Text(svg, "image/svg+xml"))).RequireHost(Host);

        app.MapGet("/siteApi/icons/user-icons/{iconId}.png", (HttpRequest request, string iconId, int? size, string? color) =>
            OwnIcon(request, iconId, svg => CatalogueRoutes.IconPng(svg, size, color))).RequireHost(Host);
    }

    /// <summary>The account's collections, locked while the answer is made; 401 for no account.</summary>
    private static IResult Signed(HttpRequest request, Func<List<Collection>, IResult> answer)
    {
        if (Accounts.FromBearer(request) is not { } account)
            return Results.Unauthorized();
        var collections = ByAccount.GetOrAdd(account.Id, _ => []);
        lock (collections)
            return answer(collections);
    }

    private static IResult InCollection(HttpRequest request, string id, Func<Collection, IResult> answer) =>
        Signed(request, collections => collections.FirstOrDefault(p => p.Id == id) is { } collection ? answer(collection) : Results.NotFound());

    /// <summary>The SVG of an icon in one of the account's collections.</summary>
    private static IResult OwnIcon(HttpRequest request, string iconId, Func<string, IResult> answer) =>
        Signed(request, collections => collections.SelectMany(p => p.Icons).FirstOrDefault(p => p.Id == iconId) is { } entry
            ? answer(entry.Svg ?? CatalogueRoutes.IconSvg(entry.Icon!))
            : Results.NotFound());

    private static IResult Done(Collection collection)
    {
        collection.UpdatedAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        return Results.Json(new { success = true });
    }

    /// <summary>Adds the catalogue icons named by id that it does not hold yet, and each SVG given as text.</summary>
    private static List<Entry> Add(Collection collection, IconRequest[] icons)
    {
        var added = new List<Entry>();
        foreach (var request in icons)
        {
            Entry? entry = null;
            if (!string.IsNullOrEmpty(request.Svg))
                entry = new Entry { Id = $"u{Interlocked.Increment(ref _lastId)}", Name = request.Name ?? "icon", Svg = request.Svg };
            else if (CatalogueRoutes.FindIcon(request.Id ?? "") is { } icon && collection.Icons.All(p => p.Id != icon.Id))
                entry = new Entry { Id = icon.Id, Name = request.Name ?? icon.Title, Icon = icon };
            if (entry == null)
                continue;
            collection.Icons.Add(entry);
            added.Add(entry);
        }
        return added;
    }

    private static object Doc(Collection p, IEnumerable<Entry>? icons, bool? svg, bool? userSvgs, bool? formats) => new
    {
        p.Id, p.Name, p.Description, iconsTotal = p.Icons.Count, p.IsDefault, p.IsDownloaded, p.IsShared, p.UpdatedAt,
        icons = icons?.Select(e => Info(e, svg == true, userSvgs == true, formats == true)).ToArray()
    };

    private static object Info(Entry e, bool svg, bool userSvgs, bool formats) => new
    {
        e.Id, e.Name, isUserSource = e.Svg != null, isFree = e.Icon?.Free ?? true, isColor = e.Icon?.IsColor, platform = e.Icon?.Platform,
        url = $"https://{Host}/siteApi/icons/user-icons/{e.Id}.svg",
        formats = formats ? new[] { "svg", "png" } : null,
        svg = e.Svg != null ? userSvgs ? e.Svg : null : svg ? CatalogueRoutes.IconSvg(e.Icon!) : null
    };
}
