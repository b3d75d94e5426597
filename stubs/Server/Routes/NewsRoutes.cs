// A stand-in for the vendor's servers (not their code): the news that the programs show once, from Data/news.json.
namespace Stubs.Server;

public static class NewsRoutes
{
    private static readonly string[] Hosts = ["news-api.example", "news.example"];

    public static void MapNewsRoutes(this WebApplication app)
    {
        app.MapGet("/news/get", () => Results.File(StubHost.DataFile("news.json"), "application/json")).RequireHost(Hosts);
        app.MapGet("/news/image.png", () => Results.File(StubHost.DataFile("news.png"), "image/png")).RequireHost(Hosts);
    }
}
