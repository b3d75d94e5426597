// A stand-in for the vendor's servers (not their code): the icon, illustration and photo catalogues over Data/catalogue/.
using System.Text.Json;
using System.Xml.Linq;
using SkiaSharp;
using Svg.Skia;
using Velvotro.Icons.Common.Enums;

namespace Stubs.Server;

/// <summary>
/// Lists filter by style, category or type and by search text ("term", in the title), and page by
/// "offset" and "amount" (no amount: all; amount=0: the total alone); every list is {docs, total}.
/// PNGs are rendered from the SVGs at the asked size, single-colour icons in the asked colour; photo
/// sizes are scaled from the JPEG.
/// </summary>
public static class CatalogueRoutes
{
    private const string IconsHost = "api-icons.velvotro.com";
    private const string IllustrationsHost = "api-illustrations.example";
    private const string PhotosHost = "photos.velvotro.com";

    /// <summary>"all" is no style of its own: it lists every icon and offers the app's default sizes.</summary>
    private static readonly int[] AllExportSizes = [64, 128, 256, 512];

    private static readonly Dictionary<string, int> IllustrationWidths = new() { ["small"] = 200, ["medium"] = 400, ["large"] = 800, ["png-hd"] = 1600, ["preview"] = 400 };
    private static readonly Dictionary<string, int> PhotoWidths = new() { ["small"] = 120, ["medium"] = 240, ["large"] = 480 };

    public record Category(string Code, string Title);

    public record Icon(string Id, string Title, string Platform, string Category, string Subcategory, bool Free)
    {
        public bool IsColor => Platform.ParsePlatformCode().GetIsMultiColor() ?? false;
    }

    public record Illustration(string Id, string Title, string Style, string Category, bool Free, string[] Available);

    public record Photo(string Id, string Title, string Type, string Date, bool Free);

    private record IconsData(Category[] Categories, Icon[] Icons);

    private record IllustrationsData(Category[] Styles, Category[] Categories, Illustration[] Illustrations);

    private record PhotosData(Photo[] Photos);

    private static readonly Lazy<IconsData> Icons = new(() => Read<IconsData>("icons.json"));
    private static readonly Lazy<IllustrationsData> Illustrations = new(() => Read<IllustrationsData>("illustrations.json"));
    private static readonly Lazy<PhotosData> Photos = new(() => Read<PhotosData>("photos.json"));

    public static Icon? FindIcon(string id) => Icons.Value.Icons.FirstOrDefault(p => p.Id == id);

    public static string IconSvg(Icon icon) => File.ReadAllText(StubHost.DataFile("catalogue", "icons", icon.Id + ".svg"));

    public static void MapCatalogueRoutes(this WebApplication app)
    {
        // Icons: styles, categories (with their first icons when asked), icons, SVG and PNG.
        app.MapGet("/api/apps/v1/platforms", () =>
        {
            var styles = Icons.Value.Icons.Select(p => p.Platform).Distinct().Select(p => p.ParsePlatformCode()).OrderBy(p => p.GetPlatformOrder());
            return Results.Json(new
            {
                docs = styles.Select(p => new { code = Code(p), title = p.GetName(), exportSizes = p.GetExportSizes(), isColor = p.GetIsMultiColor() })
                    .Prepend(new { code = "all", title = IconStyleType.Any.GetName(), exportSizes = AllExportSizes, isColor = (bool?)null })
            });
        }).RequireHost(IconsHost);

        app.MapGet("/api/apps/v1/categories", (HttpRequest request, string? platform, int? icons) =>
        {
            var inStyle = IconsOf(platform, null, null).ToArray();
            var categories = Icons.Value.Categories.Where(c => inStyle.Any(p => p.Category == c.Code))
                .Select(c => new { c.Code, c.Title, icons = inStyle.Where(p => p.Category == c.Code).Take(icons ?? 0) });
            return Page(request, categories);
        }).RequireHost(IconsHost);

        app.MapGet("/api/apps/v1/icons", (HttpRequest request, string? platform, string? category, string? term) =>
            Page(request, IconsOf(platform, category, term))).RequireHost(IconsHost);

        app.MapGet("/api/apps/v1/icons/{id}.svg", (string id, bool? simplified) =>
            FindIcon(id) is { } icon ? Svg(simplified == true ? Simplify(IconSvg(icon)) : IconSvg(icon)) : Results.NotFound()).RequireHost(IconsHost);

        app.MapGet("/api/apps/v1/icons/{id}.png", (string id, int? size, string? color) =>
            FindIcon(id) is { } icon ? IconPng(IconSvg(icon), size, color) : Results.NotFound()).RequireHost(IconsHost);

        // Illustrations: styles, categories, the list, one record with its downloadable formats, the
        // download link (signed in; a paid one only once billed), and the files.
        app.MapGet("/api/apps/v1/styles", () => Results.Json(new { docs = Illustrations.Value.Styles })).RequireHost(IllustrationsHost);

        app.MapGet("/api/apps/v1/categories", () => Results.Json(new { docs = Illustrations.Value.Categories })).RequireHost(IllustrationsHost);

        app.MapGet("/api/apps/v1/illustrations", (HttpRequest request, string? style, string? category, string? term) =>
            Page(request, Illustrations.Value.Illustrations
                .Where(p => (style == null || p.Style == style) && (category == null || p.Category == category) && Matches(p.Title, term))
                .Select(p => new
                {
                    p.Id, p.Title, p.Free, p.Category,
                    styles = Illustrations.Value.Styles.Where(s => s.Code == p.Style).Select(s => s.Title),
                    urls = DataSizes.ToDictionary(s => s, s => IllustrationFile(p, s))
                }))).RequireHost(IllustrationsHost);

        app.MapGet("/api/apps/v1/illustrations/{id}", (string id) =>
            FindIllustration(id) is { } p
                ? Results.Json(new { p.Id, p.Title, downloadableResources = new { available = p.Available }, png = IllustrationFile(p, "png-hd") })
                : Results.NotFound()).RequireHost(IllustrationsHost);

        app.MapGet("/api/apps/v1/illustrations/{id}/download-url", (HttpRequest request, string id, string? media_format) =>
        {
            if (FindIllustration(id) is not { } p || !p.Available.Contains(media_format))
                return Results.NotFound();
            if (Accounts.FromBearer(request) == null)
                return Results.Unauthorized();
            if (!p.Free && !BillingRoutes.IsPaid(p.Id))
                return Results.StatusCode(403);
            // The SVGs are drawn on 400 x 300.
            return Results.Json(media_format == "svg" ? (object)new { url = $"https://{IllustrationsHost}/files/{p.Id}.svg", width = 400d, height = 300d } : IllustrationFile(p, "png-hd"));
        }).RequireHost(IllustrationsHost);

        app.MapGet("/files/{id}.svg", (string id) =>
            FindIllustration(id) is { } p ? Svg(File.ReadAllText(IllustrationSvgFile(p))) : Results.NotFound()).RequireHost(IllustrationsHost);

        app.MapGet("/files/{id}/{size}.png", (string id, string size) =>
            FindIllustration(id) is { } p && IllustrationWidths.TryGetValue(size, out var width)
                ? Results.File(Render(File.ReadAllText(IllustrationSvgFile(p)), width, null, null), "image/png")
                : Results.NotFound()).RequireHost(IllustrationsHost);

        // The free preview of an illustration.
        app.MapGet("/api/apps/v1/illustrations/{id}", (string id) =>
            FindIllustration(id) is { } p ? Results.Json(new { preview1x = IllustrationFile(p, "preview") }) : Results.NotFound()).RequireHost("api-ouch.example");

        // Photos: the list by type and order, the free preview, the hi-res link (signed in) and the files.
        app.MapGet("/api/frontend/v1/images", (HttpRequest request, string? type, string? order, string? term) =>
        {
            var photos = Photos.Value.Photos.Where(p => (type == null || p.Type == type) && Matches(p.Title, term));
            photos = order == "oldest" ? photos.OrderBy(p => p.Date) : photos.OrderByDescending(p => p.Date);
            return Page(request, photos.Select(p => new { p.Id, p.Title, p.Free, p.Type, p.Date, urls = DataSizes.ToDictionary(s => s, s => PhotoFile(p, s)) }));
        }).RequireHost(PhotosHost);

        app.MapGet("/api/frontend/v1/images/{id}", (string id) =>
            FindPhoto(id) is { } p ? Results.Json(new { preview1x = PhotoFile(p, "medium") }) : Results.NotFound()).RequireHost(PhotosHost);

        // The JPEGs are 480 x 320.
        app.MapGet("/api/v2/images/{id}/hi-res", (HttpRequest request, string id, string? token) =>
            FindPhoto(id) is not { } p ? Results.NotFound()
            : Accounts.FromToken(token) == null && Accounts.FromBearer(request) == null ? Results.Unauthorized()
            : Results.Json(new { url = $"https://{PhotosHost}/files/{p.Id}/png-hd.png", width = 480d, height = 320d })).RequireHost("api-photos.photos.example");

        app.MapGet("/files/{id}/{size}.{extension}", (string id, string size, string extension) =>
        {
            if (FindPhoto(id) is not { } p)
                return Results.NotFound();
            using var original = SKBitmap.Decode(PhotoJpegFile(p));
            if (size == "png-hd" && extension == "png")
            {
                using var full = SKImage.FromBitmap(original);
                return Results.File(Encode(full, SKEncodedImageFormat.Png), "image/png");
            }
            if (!PhotoWidths.TryGetValue(size, out var width) || extension != "png")
                return Results.NotFound();
            using var scaled = original.Resize(new SKImageInfo(width, original.Height * width / original.Width), SKFilterQuality.Medium);
            using var image = SKImage.FromBitmap(scaled);
            return Results.File(Encode(image, SKEncodedImageFormat.Png), "image/png");
        }).RequireHost(PhotosHost);
    }

    /// <summary>The named sizes of a list record's "urls".</summary>
    private static readonly string[] DataSizes = ["small", "medium", "large"];

    private static IEnumerable<Icon> IconsOf(string? platform, string? category, string? term) =>
        Icons.Value.Icons.Where(p => (platform is null or "all" || p.Platform == platform) && (category == null || p.Category == category) && Matches(p.Title, term));

    private static bool Matches(string title, string? term) => string.IsNullOrWhiteSpace(term) || title.Contains(term.Trim(), StringComparison.OrdinalIgnoreCase);

    public static IResult Page<T>(HttpRequest request, IEnumerable<T> items)
    {
        var all = items.ToArray();
        var offset = int.TryParse(request.Query["offset"], out var o) ? o : 0;
        var amount = int.TryParse(request.Query["amount"], out var a) ? a : all.Length;
        return Results.Json(new { docs = all.Skip(offset).Take(amount), total = all.Length });
    }

    private static string Code(IconStyleType style) => Icons.Value.Icons.Select(p => p.Platform).First(p => p.ParsePlatformCode() == style);

    private static Illustration? FindIllustration(string id) => Illustrations.Value.Illustrations.FirstOrDefault(p => p.Id == id);

    private static Photo? FindPhoto(string id) => Photos.Value.Photos.FirstOrDefault(p => p.Id == id);

    private static string IllustrationSvgFile(Illustration p) => StubHost.DataFile("catalogue", "illustrations", p.Id + ".svg");

    private static string PhotoJpegFile(Photo p) => StubHost.DataFile("catalogue", "photos", p.Id + ".jpg");

    /// <summary>{url, width, height} of an illustration's PNG at a named size (illustrations are 4:3).</summary>
    private static object IllustrationFile(Illustration p, string size) =>
        new { url = $"https://{IllustrationsHost}/files/{p.Id}/{size}.png", width = (double)IllustrationWidths[size], height = IllustrationWidths[size] * 0.75 };

    /// <summary>{url, width, height} of a photo's PNG at a named size (photos are 3:2); the program saves it as it comes, as .png.</summary>
    private static object PhotoFile(Photo p, string size) =>
        new { url = $"https://{PhotosHost}/files/{p.Id}/{size}.png", width = (double)PhotoWidths[size], height = PhotoWidths[size] * 2 / 3d };

    private static IResult Svg(string text) => Results.Text(text, "image/svg+xml");

    /// <summary>A square PNG of "size" pixels (default 48); "color" (RRGGBB) paints every visible pixel in that colour.</summary>
    public static IResult IconPng(string svg, int? size, string? color)
    {
        if (size is < 1 or > 2048)
            return Results.BadRequest();
        SKColor? tint = SKColor.TryParse("#" + color, out var parsed) ? parsed : null;
        return Results.File(Render(svg, size ?? 48, size ?? 48, tint), "image/png");
    }

    /// <summary>The SVG drawn into a PNG "width" wide, scaled and centred to fit "height" (none: the picture's own aspect).</summary>
    public static byte[] Render(string svgText, int width, int? height, SKColor? tint)
    {
        using var svg = new SKSvg();
        var picture = svg.FromSvg(svgText) ?? throw new InvalidDataException("Not an SVG");
        var bounds = picture.CullRect;
        var scale = height is { } h ? Math.Min(width / bounds.Width, h / bounds.Height) : width / bounds.Width;
        var info = new SKImageInfo(width, height ?? (int)Math.Round(bounds.Height * scale), SKColorType.Rgba8888, SKAlphaType.Premul);
        using var surface = SKSurface.Create(info);
        surface.Canvas.Clear(SKColors.Transparent);
        surface.Canvas.Translate((info.Width - bounds.Width * scale) / 2, (info.Height - bounds.Height * scale) / 2);
        surface.Canvas.Scale(scale);
        using var paint = new SKPaint { ColorFilter = tint is { } c ? SKColorFilter.CreateBlendMode(c, SKBlendMode.SrcIn) : null };
        surface.Canvas.DrawPicture(picture, paint);
        using var image = surface.Snapshot();
        return Encode(image, SKEncodedImageFormat.Png);
    }

    private static byte[] Encode(SKImage image, SKEncodedImageFormat format)
    {
        using var data = image.Encode(format, 90);
        return data.ToArray();
    }

    /// <summary>The "simplified" SVG: no comments, titles, descriptions, metadata or ids.</summary>
    private static string Simplify(string svg)
    {
        var document = XDocument.Parse(svg);
        document.DescendantNodes().OfType<XComment>().ToList().ForEach(p => p.Remove());
        document.Descendants().Where(p => p.Name.LocalName is "title" or "desc" or "metadata").ToList().ForEach(p => p.Remove());
        document.Descendants().Attributes("id").ToList().ForEach(p => p.Remove());
        return document.ToString(SaveOptions.DisableFormatting);
    }

    private static T Read<T>(string file) =>
        JsonSerializer.Deserialize<T>(File.ReadAllText(StubHost.DataFile("catalogue", file)), JsonSerializerOptions.Web)!;
}
