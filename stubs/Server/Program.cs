// A stand-in for the vendor's servers (not their code): start it, then point a run at it (see README).
using Stubs.Server;

var app = StubHost.Build(args);
app.MapNetworkRoutes();
app.MapAuthRoutes();
app.MapLicenceRoutes();
app.MapBillingRoutes();
app.MapNewsRoutes();
app.MapUpdateRoutes();
app.MapReportRoutes();
app.MapCatalogueRoutes();
app.MapCollectionsRoutes();
app.MapSyncRoutes();
app.Run();
